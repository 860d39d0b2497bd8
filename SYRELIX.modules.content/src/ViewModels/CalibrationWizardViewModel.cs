/*
 * Holds the bindable state of a calibration wizard with four steps: TX current setup, gain stage
 * calibration, offset compensation and mismatch compensation. SelectedCalibrationIndex drives the
 * wizard. Setting it picks the proceed-button caption from a fixed five-entry table and
 * re-announces the four step-button enabled flags, which are worked out from the index on each
 * read. The commands, the hosted view content, its visibility and the samplerate, version and
 * averaging values are only stored and announced, and the class never assigns them itself.
 */
using SYRELIX.domain.CollectionPatterns;
using SYRELIX.infrastructure;
using SYRELIX.services;
using SYRELIX.services.Properties;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;


namespace SYRELIX.modules.content.ViewModels
{
    public class CalibrationWizardViewModel: ViewModelBase
    {
        private ICommand _wizardButtonPressCommand;
        private ICommand _writeCalibrationCommand;
        /// <summary>
        /// Public field without change notification. While it is true,
        /// GainStageCalibrationButtonEnabled reads false. Bound views only pick up a change here
        /// the next time SelectedCalibrationIndex is set, because that setter is what raises the
        /// flag's notification.
        /// </summary>
        public  bool AgcOnToGainEnable = false;
        /// <summary>
        /// Starts at entry 0, matching the initial index of 0, so the caption and the index agree
        /// before any set.
        /// </summary>
        private string _proceedButtonText = ProceedButtonContentOptions[0];
        private bool _calibrationViewVisibility = false;
        private object _calibrationViewControl;
        private int _selectedCalibrationIndex = 0;
        private string _ipsVersion = "";
        private uint _average = 4;

        #region Button Content Collections

        /// <summary>
        /// Indexed directly by SelectedCalibrationIndex, so valid indices are 0 to 4. Entry n is
        /// the caption shown while step n is selected, and it names the step that comes next.
        /// </summary>
        private static readonly string[] ProceedButtonContentOptions = 
        { 
            "Start with\nTX Current Setup", 
            "Proceed with\nGain Stage Calibration",
            "Proceed with\nOffset Compensation",
            "Proceed with\nMismatch Compensation",
            "Finish Calibration"
        };

        #endregion


        #region Public Properties
        List<string> _samplerates = new List<string>();
        private uint _maxSamplerate;
        public int SelectedCalibrationIndex {
            get { return _selectedCalibrationIndex; }
          
            // There is no range or equality check, so every set re-raises all notifications. An
            // index outside 0–4 throws IndexOutOfRangeException at the table lookup, after the
            // field has already been changed.
            set { 
                _selectedCalibrationIndex = value;
                _proceedButtonText = ProceedButtonContentOptions[_selectedCalibrationIndex];
                RaisePropertyChanged(() => SelectedCalibrationIndex);
                // The enabled flags and the caption have no setters of their own, so they are
                // announced here whenever the index they derive from changes.
                RaisePropertyChanged(() => TXCurrentSetupButtonEnabled);
                RaisePropertyChanged(() => GainStageCalibrationButtonEnabled);
                RaisePropertyChanged(() => OffsetCompensationButtonEnabled);
                RaisePropertyChanged(() => MismatchCompensationButtonEnabled);
                RaisePropertyChanged(() => ProceedButtonText);
            }
        }

        public uint MaxSamplerate
        {
            get { return _maxSamplerate; }
         
            set
            {
                _maxSamplerate = value;
                RaisePropertyChanged(() => MaxSamplerate);
            }
        }

        public List<string> Samplerates
        {
            get { return _samplerates; }

            set
            {
                _samplerates = value;
                RaisePropertyChanged(() => Samplerates);
            }
        }

        public string IpsVersion
        {
            get { return _ipsVersion; }

            set
            {
                _ipsVersion = value;
                RaisePropertyChanged(() => IpsVersion);
            }
        }

        public uint Average
        {
            get { return _average; }

            set
            {
                _average = value;
                RaisePropertyChanged(() => Average);
            }
        }
        #endregion

        #region Readonly Propertyies
        public string ProceedButtonText
        {
            get { return _proceedButtonText; }
        }
        /// <summary>
        /// Each step button is disabled only while the index equals its step number (1 to 4), and
        /// at index 0 all four are enabled. For example, index 2 disables only the gain stage
        /// button and shows "Proceed with Offset Compensation".
        /// </summary>
        public bool TXCurrentSetupButtonEnabled
        {
            get { return !(_selectedCalibrationIndex == 1); }
        }
        public bool GainStageCalibrationButtonEnabled
        {
            // The AGC flag is checked first: while it is set, this button stays disabled at every
            // index.
            get { if (AgcOnToGainEnable)
                    return false;
                else
                  return !(_selectedCalibrationIndex == 2);
            }
        }
        public bool OffsetCompensationButtonEnabled
        {
            get { return !(_selectedCalibrationIndex == 3); }
        }
        public bool MismatchCompensationButtonEnabled
        {
            get { return !(_selectedCalibrationIndex == 4); }
        }
        #endregion

        #region Commands Properties

        /// <summary>
        /// Holds whatever content is assigned. Neither it nor CalibrationViewVisibility is changed
        /// anywhere in this class.
        /// </summary>
        public object CalibrationViewControl
        {
            get { return _calibrationViewControl; }
            set {                
                _calibrationViewControl = value;
                RaisePropertyChanged(() => CalibrationViewControl);
              }
        }

        public ICommand WizardButtonPressCommand
        {
            get { return _wizardButtonPressCommand; }
            set
            {
                _wizardButtonPressCommand = value;
                RaisePropertyChanged(() => WizardButtonPressCommand);
            }
        }

        public ICommand WriteCalibrationCommand
        {
            get { return _writeCalibrationCommand; }
            set
            {
                _writeCalibrationCommand = value;
                RaisePropertyChanged(() => WriteCalibrationCommand);
            }
        }

        public bool CalibrationViewVisibility
        {
            get { return _calibrationViewVisibility; }
            set
            {
                _calibrationViewVisibility = value;
                RaisePropertyChanged(() => CalibrationViewVisibility);
            }
        }
        #endregion

    }
}
