/*
 * Holds the bindable state of a multi-step calibration wizard: the current step, the chosen setup,
 * the proceed-button caption, the caption, visibility and enabled state of each step button, an
 * embedded view object and three command slots. Two integers, SelectedCalibrationIndex and
 * SetupChosen, drive the rest: the proceed caption is looked up by step index, and the five
 * step-button Enabled values are computed from both on every read. Because of that, each of those
 * two setters re-raises change notifications for every dependent property. No command or view is
 * created here; they arrive through the public setters.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using SYRELIX.infrastructure;
using CommonServiceLocator;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.ViewModels
{
    public class CalibrationWizard2550ViewModel : ViewModelBase
    {
        // Private Variables:
        private static readonly string[] ProceedButtonContentOptions = new[] { "Start with\nSelect Setup", "Proceed with\nTX Current Setup", "Proceed with\nGain Stage Calibration", "Proceed with\nOffset Compensation", "Proceed with\nMismatch Compensation", "Finish Calibration" };
        /// <summary>
        /// Starts on the step-0 caption, matching the default index of zero.
        /// </summary>
        private string _proceedButtonText = ProceedButtonContentOptions[0];
        /// <summary>
        /// With the default of 3, every step button except Select Setup reports disabled. Until a
        /// different setup is assigned, only that button can be pressed.
        /// </summary>
        private int _setupChosen = 3;
        private string _ipsVersion = "";
        private uint _average = 4;
        private string _selectSetupButtonContent;
        private string _tXCurrentSetupButtonContent;
        private string _gainStageCalibrationButtonContent;
        private string _offsetCompensationButtonContent;
        private string _mismatchCompensationButtonContent;
        private bool _selectSetupButtonVisibility;
        private bool _tXCurrentSetupButtonVisibility;
        private bool _gainStageCalibrationButtonVisibility;
        private bool _offsetCompensationButtonVisibility;
        private bool _mismatchCompensationButtonVisibility;
        private bool _calibrationViewVisibility;
        private bool _mismatchCompensationButtonEnabled;
        private bool _offsetCompensationButtonEnabled;
        private bool _gainStageCalibrationButtonEnabled;
        private bool _proceedButtonEnabled;
        private object _calibrationViewControl;
        private int _selectedCalibrationIndex;
        private uint _maxSamplerate;

        private List<string> _samplerates = new List<string>();
        /// <summary>
        /// Public field rather than a property. When true it forces
        /// GainStageCalibrationButtonEnabled to false, but changing it raises no notification. A
        /// bound control updates only when SelectedCalibrationIndex, SetupChosen or the Gain setter
        /// next raises one.
        /// </summary>
        public bool AgcOnToGainEnable = false;
        #region Input commands
        private ICommand _wizardButtonPressCommand;
        private ICommand _writeCalibrationCommand;
        private ICommand _calibrationSetupChosenCommand;

        #endregion Input commands

        #region Properties
        #region Various
        public int SelectedCalibrationIndex 
        { 
            get => _selectedCalibrationIndex;
            // Sets the current step and refreshes everything derived from it. The caption goes
            // straight into the backing field, bypassing ProceedButtonText's setter, and is
            // announced afterwards along with all five step-button Enabled values.
            // ProceedButtonEnabled is re-announced even though this setter leaves it unchanged. A
            // value outside 0 to 5 makes the array lookup throw IndexOutOfRangeException.
            set
            {
                _selectedCalibrationIndex = value;
                _proceedButtonText = ProceedButtonContentOptions[_selectedCalibrationIndex];
                RaisePropertyChanged(() => SelectedCalibrationIndex);
                RaisePropertyChanged(() => SelectSetupButtonEnabled);
                RaisePropertyChanged(() => TXCurrentSetupButtonEnabled);
                RaisePropertyChanged(() => GainStageCalibrationButtonEnabled);
                RaisePropertyChanged(() => OffsetCompensationButtonEnabled);
                RaisePropertyChanged(() => MismatchCompensationButtonEnabled);
                RaisePropertyChanged(() => ProceedButtonText);
                RaisePropertyChanged(() => ProceedButtonEnabled);
            }
        }
        /// <summary>
        /// Stored flag set from outside; unlike the step-button Enabled values, it is not derived
        /// from the step or the setup.
        /// </summary>
        public bool ProceedButtonEnabled
        {
            get => _proceedButtonEnabled;
            set { _proceedButtonEnabled = value; RaisePropertyChanged(() => ProceedButtonEnabled); }
        }
        public uint MaxSamplerate { get => _maxSamplerate;
            set { _maxSamplerate = value; RaisePropertyChanged(() => MaxSamplerate);}
        }
        public int SetupChosen 
        { 
            get => _setupChosen; 
            // The step index is not changed here, but its notification is raised again. All five
            // Enabled values are re-announced because each getter reads _setupChosen.
            // ProceedButtonText is also re-announced, though its text depends only on the step
            // index.
            set {
                _setupChosen = value;
                RaisePropertyChanged(() => SetupChosen);
                RaisePropertyChanged(() => SelectedCalibrationIndex);
                RaisePropertyChanged(() => SelectSetupButtonEnabled);
                RaisePropertyChanged(() => TXCurrentSetupButtonEnabled);
                RaisePropertyChanged(() => GainStageCalibrationButtonEnabled);
                RaisePropertyChanged(() => OffsetCompensationButtonEnabled);
                RaisePropertyChanged(() => MismatchCompensationButtonEnabled);
                RaisePropertyChanged(() => ProceedButtonText);
            } 
        }

        /// <summary>
        /// Only replacing the whole list notifies the view. Adding to the existing List raises
        /// nothing, since it is not an observable collection.
        /// </summary>
        public List<string> Samplerates
        {
            get => _samplerates;
            set { _samplerates = value; RaisePropertyChanged(() => Samplerates); }
        }
        public string IpsVersion
        {
            get => _ipsVersion; 
            set{ _ipsVersion = value; RaisePropertyChanged(() => IpsVersion); }
        }
        /// <summary>
        /// Starts at 4; the setter stores any uint without range checking.
        /// </summary>
        public uint Average
        {
            get => _average;
            set { _average = value; RaisePropertyChanged(() => Average); }
        }
        public string ProceedButtonText 
        { 
            get => _proceedButtonText;
            set { _proceedButtonText = value; RaisePropertyChanged(() => ProceedButtonText);}
        }
        public string SelectSetupButtonContent
        {
            get => _selectSetupButtonContent;
            set { _selectSetupButtonContent = value; RaisePropertyChanged(() => SelectSetupButtonContent); }
        }
        public string TXCurrentSetupButtonContent
        {
            get => _tXCurrentSetupButtonContent;
            set { _tXCurrentSetupButtonContent = value; RaisePropertyChanged(() => TXCurrentSetupButtonContent); }
        }
        public string GainStageCalibrationButtonContent
        {
            get => _gainStageCalibrationButtonContent;
            set { _gainStageCalibrationButtonContent = value; RaisePropertyChanged(() => GainStageCalibrationButtonContent); }
        }
        public string OffsetCompensationButtonContent
        {
            get => _offsetCompensationButtonContent;
            set { _offsetCompensationButtonContent = value; RaisePropertyChanged(() => OffsetCompensationButtonContent); }
        }
        public string MismatchCompensationButtonContent
        {
            get => _mismatchCompensationButtonContent;
            set { _mismatchCompensationButtonContent = value; RaisePropertyChanged(() => MismatchCompensationButtonContent); }
        }
        #endregion Various

        #region Button Visibility
        public bool SelectSetupButtonVisibility
        {
            get => _selectSetupButtonVisibility;
            set { _selectSetupButtonVisibility = value; RaisePropertyChanged(() => SelectSetupButtonVisibility); }
        }
        public bool TXCurrentSetupButtonVisibility
        {
            get => _tXCurrentSetupButtonVisibility;
            set { _tXCurrentSetupButtonVisibility = value; RaisePropertyChanged(() => TXCurrentSetupButtonVisibility); }
        }
        public bool GainStageCalibrationButtonVisibility
        {
            get => _gainStageCalibrationButtonVisibility;
            set { _gainStageCalibrationButtonVisibility = value; RaisePropertyChanged(() => GainStageCalibrationButtonVisibility); }
        }
        public bool OffsetCompensationButtonVisibility
        {
            get => _offsetCompensationButtonVisibility;
            set { _offsetCompensationButtonVisibility = value; RaisePropertyChanged(() => OffsetCompensationButtonVisibility); }
        }
        public bool MismatchCompensationButtonVisibility
        {
            get => _mismatchCompensationButtonVisibility;
            set { _mismatchCompensationButtonVisibility = value; RaisePropertyChanged(() => MismatchCompensationButtonVisibility); }
        }
        #endregion Button Visibility

        #region Button Enables
        /// <summary>
        /// Each step button is disabled while the index equals its own position: Select Setup 1, TX
        /// Current Setup 2, Gain Stage 3, Offset 4, Mismatch 5. Select Setup is the only one that
        /// ignores the chosen setup.
        /// </summary>
        public bool SelectSetupButtonEnabled
        {
            get => _selectedCalibrationIndex != 1;
        }
        public bool TXCurrentSetupButtonEnabled
        {
            // Example: with SetupChosen 3 this is false at every step. With SetupChosen 1 it is
            // false at index 2 and true at index 3.
            get => _setupChosen != 3 && _selectedCalibrationIndex != 2;
        }
        public bool GainStageCalibrationButtonEnabled
        {
            get
            {
                // The flag is checked first, so it overrides both the setup and the step
                // conditions.
                if (AgcOnToGainEnable)
                {
                    return false;
                }
                return _setupChosen != 3 && _selectedCalibrationIndex != 3;
            }
            // Assigning raises a notification, so bindings re-read the value the getter computes.
            set { _gainStageCalibrationButtonEnabled = value; RaisePropertyChanged(() => GainStageCalibrationButtonEnabled); }
        }
        public bool OffsetCompensationButtonEnabled
        {
            get => _setupChosen != 3 && _selectedCalibrationIndex != 4;
            set { _offsetCompensationButtonEnabled = value; RaisePropertyChanged(() => OffsetCompensationButtonEnabled); }
        }
        public bool MismatchCompensationButtonEnabled
        {
            // Mismatch is the only step that is also disabled for setup 0. Examples: setup 0 with
            // index 2 gives false, setup 1 with index 2 gives true, and setup 1 with index 5 gives
            // false.
            get => SetupChosen != 0 && SetupChosen != 3 && _selectedCalibrationIndex != 5;
            set { _mismatchCompensationButtonEnabled = value; RaisePropertyChanged(() => MismatchCompensationButtonEnabled); }
        }
        #endregion Button Enables

        #region Embedded Views
        /// <summary>
        /// Typed as object so a view can bind any embedded content; nothing in this class assigns
        /// it.
        /// </summary>
        public object CalibrationViewControl
        {
            get => _calibrationViewControl;
            set { _calibrationViewControl = value; RaisePropertyChanged(() => CalibrationViewControl);}
        }
        
        #endregion Embedded Views

        

        #region Commands
        /// <summary>
        /// Like the other two command properties, this is a plain slot with change notification.
        /// The behaviour comes from whoever assigns the command, and bindings see a replacement
        /// only through this setter.
        /// </summary>
        public ICommand WizardButtonPressCommand
        {
            get => _wizardButtonPressCommand;
            set 
            { 
                _wizardButtonPressCommand = value;
                RaisePropertyChanged(() => WizardButtonPressCommand); 
            }
        }
        public ICommand CalibrationSetupChosenCommand
        {
            get => _calibrationSetupChosenCommand;
            set
            {
                _calibrationSetupChosenCommand = value;
                RaisePropertyChanged(() => CalibrationSetupChosenCommand);
            }
        }
        public ICommand WriteCalibrationCommand
        {
            get => _writeCalibrationCommand;
            set
            {
                _writeCalibrationCommand = value;
                RaisePropertyChanged(() => WriteCalibrationCommand);
            }
        }
        #endregion Commands


        /// <summary>
        /// Bound flag for showing the embedded calibration view; it is stored independently of the
        /// step index and the setup.
        /// </summary>
        public bool CalibrationViewVisibility
        {
            get
            {
                return _calibrationViewVisibility;
            }
            set
            {
                _calibrationViewVisibility = value;
                RaisePropertyChanged(() => CalibrationViewVisibility);
            }
        }
        #endregion Properties
    }
}
