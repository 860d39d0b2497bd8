/*
 * Holds the bindable state of one gain stage calibration step and computes nothing itself. Every
 * value, including the command behind the start button, is written from outside, and each setter
 * stores the value and raises a change notice so a bound view redraws. Start and Stop visibility
 * are one stored flag read two ways, and LastKnownAgcControlIndex reads the same field as
 * AgcControlIndex. Apart from the shared Start and Stop flag, no setter changes another property's
 * value, so the AGC indexes, voltage target and visibility flags move independently.
 */
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using SYRELIX.infrastructure;
using CommonServiceLocator;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// State of the gain stage step: measured peak-to-peak voltages, master gain and the AGC
    /// choices shown to the user.
    /// </summary>
    public class WizardGainStageCalibration2550ViewModel : ViewModelBase
    {
        #region Properties
        #region private
        /// <summary>
        /// Used as the custom voltage target, in the same unit as the Vpkpk readings; it starts at
        /// 1.0.
        /// </summary>
        private double _UserSelectedVoltageTarget = 1.0;
        /// <summary>
        /// Number of signal periods to sample; it starts at 1 so a measurement covers at least one
        /// period.
        /// </summary>
        private uint _Periods = 1;
        /// <summary>
        /// Starts empty, so the status text shows nothing until a caller writes a message.
        /// </summary>
        private string _CurrentAction = "";
        /// <summary>
        /// All four visibility flags start true, so everything bound to them is shown until a
        /// caller hides it.
        /// </summary>
        private bool _StartCalibrationVisibility = true;
        private bool _agcVoltageTargetVisibility = true;
        private bool _customVoltageTargetVisibility = true;
        private bool _masterGainAndStatusVisibility = true;
        /// <summary>
        /// The measured and derived numbers all start at 0.0 and stay there until written from
        /// outside, so the view shows zeros before a first result arrives.
        /// </summary>
        private double _SinVpkpk = 0.0;
        private double _CosVpkpk = 0.0;
        private double _MasterGain = 0.0;
        private double _PointsPerPeriod = 0.0;
        private double _OptimalVpkpk = 0.0;
        /// <summary>
        /// Both AGC indexes start at 0, which selects the first entry of a selector bound to them.
        /// </summary>
        private int _agcControlIndex = 0;
        private int _agcModeControlIndex = 0;
        #endregion private
        #region public

        /// <summary>
        /// One flag for everything the view binds to it, so those controls can only be shown or
        /// hidden together.
        /// </summary>
        public bool MasterGainAndStatusVisibility
        {
            get
            {
                return _masterGainAndStatusVisibility;
            }
            set
            {
                _masterGainAndStatusVisibility = value;
                RaisePropertyChanged(() => MasterGainAndStatusVisibility);
            }
        }

        public double UserSelectedVoltageTarget
        {
            get
            {
                return _UserSelectedVoltageTarget;
            }
            set
            {
                // Stored as given with no range check; zero or negative targets are kept
                // unchanged.
                _UserSelectedVoltageTarget = value;
                RaisePropertyChanged(() => UserSelectedVoltageTarget);
            }
        }
        public bool StartCalibrationVisibility
        {
            get
            {
                return _StartCalibrationVisibility;
            }
            set
            {
                _StartCalibrationVisibility = value;
                RaisePropertyChanged(() => StartCalibrationVisibility);
                RaisePropertyChanged(() => StopCalibrationVisibility);
            }
        }
        /// <summary>
        /// Always the inverse of StartCalibrationVisibility and shares its field. The Start setter
        /// also raises this property's notice, so a bound Start and Stop pair stay in step when
        /// calibration starts or stops.
        /// </summary>
        public bool StopCalibrationVisibility
        {
            get
            {
                return !_StartCalibrationVisibility;
            }
            set
            {
                _StartCalibrationVisibility = !value;
                RaisePropertyChanged(() => StopCalibrationVisibility);
            }
        }
        /// <summary>
        /// The setter accepts any uint, 0 included; only the initial value of 1 guarantees at least
        /// one period.
        /// </summary>
        public uint Periods
        {
            get
            {
                return _Periods;
            }
            set
            {
                _Periods = value;
                RaisePropertyChanged(() => Periods);
            }
        }
        /// <summary>
        /// Sine and cosine readings are set one at a time, each with its own notice, so between the
        /// two assignments the view can show a new sine value beside the old cosine one.
        /// </summary>
        public double SinVpkpk
        {
            get
            {
                return _SinVpkpk;
            }
            set
            {
                _SinVpkpk = value;
                RaisePropertyChanged(() => SinVpkpk);
            }
        }
        public double CosVpkpk
        {
            get
            {
                return _CosVpkpk;
            }
            set
            {
                _CosVpkpk = value;
                RaisePropertyChanged(() => CosVpkpk);
            }
        }
        public double MasterGain
        {
            get
            {
                return _MasterGain;
            }
            set
            {
                _MasterGain = value;
                RaisePropertyChanged(() => MasterGain);
            }
        }
        /// <summary>
        /// Held as a double, so a non-integer number of samples per period is stored without
        /// rounding.
        /// </summary>
        public double PointsPerPeriod
        {
            get
            {
                return _PointsPerPeriod;
            }
            set
            {
                _PointsPerPeriod = value;
                RaisePropertyChanged(() => PointsPerPeriod);
            }
        }
        public double OptimalVpkpk
        {
            get
            {
                return _OptimalVpkpk;
            }
            set
            {
                _OptimalVpkpk = value;
                RaisePropertyChanged(() => OptimalVpkpk);
            }
        }
        /// <summary>
        /// Setting this raises no notice for LastKnownAgcControlIndex, so a binding to that alias
        /// keeps showing its old value until it reads again.
        /// </summary>
        public int AgcControlIndex
        {
            get
            {
                return _agcControlIndex;
            }
            set
            {
                _agcControlIndex = value;
                RaisePropertyChanged(() => AgcControlIndex);
            }
        }
        /// <summary>
        /// Independent of AgcControlIndex: changing either index leaves the other and every
        /// visibility flag untouched.
        /// </summary>
        public int AgcModeControlIndex
        {
            get
            {
                return _agcModeControlIndex;
            }
            set
            {
                _agcModeControlIndex = value;
                RaisePropertyChanged(() => AgcModeControlIndex);
            }
        }
        /// <summary>
        /// Read-only alias of AgcControlIndex that holds no state of its own and raises no change
        /// notice of its own.
        /// </summary>
        public int LastKnownAgcControlIndex
        {
            get => _agcControlIndex;
        }
        

        /// <summary>
        /// Free text; the setter raises a notice even when the same text is written again.
        /// </summary>
        public string CurrentAction
        {
            get => _CurrentAction;
            set { _CurrentAction = value; RaisePropertyChanged(() => CurrentAction); }
        }
        public bool AgcVoltageTargetVisibility
        {
            get
            {
                return _agcVoltageTargetVisibility;
            }
            set
            {
                _agcVoltageTargetVisibility = value;
                RaisePropertyChanged(() => AgcVoltageTargetVisibility);
            }
        }

        public bool CustomVoltageTargetVisibility
        {
            get
            {
                return _customVoltageTargetVisibility;
            }
            set
            {
                _customVoltageTargetVisibility = value;
                RaisePropertyChanged(() => CustomVoltageTargetVisibility);
            }
        }

        #endregion public

        #region Commands
        /// <summary>
        /// Null until assigned from outside, so a bound control has no command to run until then;
        /// the setter's notice lets a late assignment reach the view.
        /// </summary>
        private ICommand _CalibrationCommand;
        public ICommand CalibrationCommand
        {
            get => _CalibrationCommand;
            set
            {
                _CalibrationCommand = value;
                RaisePropertyChanged(() => CalibrationCommand);
            }
        }
        #endregion Commands

        #endregion Properties
    }
}
