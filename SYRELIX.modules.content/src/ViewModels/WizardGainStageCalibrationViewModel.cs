/*
 * Holds the bindable state of a gain stage calibration wizard page and computes nothing itself.
 * Each setter stores its value and raises a change notification, and the calibration work runs
 * through a command assigned from outside. The start and stop button flags share one field, so
 * they are always opposites, and either setter notifies both.
 */
using System.Windows.Input;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    public class WizardGainStageCalibrationViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts at 1 rather than 0, but the setter accepts any uint, 0 included, without
        /// checking.
        /// </summary>
        private uint _Periods = 1;
        /// <summary>
        /// Sole backing field for both button flags; true at start, so the start control shows and
        /// the stop control stays hidden until a setter flips it.
        /// </summary>
        private bool _StartCalibrationVisibility = true;

        public bool StartCalibrationVisibility
        {
            get {return _StartCalibrationVisibility;}
            // Both notifications are needed because this field also decides what
            // StopCalibrationVisibility returns.
            set
            {
                _StartCalibrationVisibility = value;
                RaisePropertyChanged(() => this.StartCalibrationVisibility);
                RaisePropertyChanged(() => this.StopCalibrationVisibility);
            }
        }
        public bool StopCalibrationVisibility
        {
            get { return !_StartCalibrationVisibility; }
            // Stores the inverse, so setting this to true makes StartCalibrationVisibility false;
            // notifying both keeps the two bound controls in step.
            set
            {
                _StartCalibrationVisibility = !value;
                RaisePropertyChanged(() => this.StartCalibrationVisibility);
                RaisePropertyChanged(() => this.StopCalibrationVisibility);
            }
        }

        public uint Periods
        {
            get { return _Periods; }
            set
            {
                _Periods = value;
                RaisePropertyChanged(()=> this.Periods);
            }
        }

        private double _SinVpkpk;
        public double SinVpkpk
        {
            get
            {
                return _SinVpkpk;
            }
            set
            {
                _SinVpkpk = value;
                RaisePropertyChanged(() => this.SinVpkpk);
            }
        }
        private double _CosVpkpk;
        public double CosVpkpk
        {
            get
            {
                return _CosVpkpk;
            }
            set
            {
                _CosVpkpk = value;
                RaisePropertyChanged(() => this.CosVpkpk);
            }
        }

        private double _MasterGain;
        public double MasterGain
        {
            get
            {
                return _MasterGain;
            }
            set
            {
                _MasterGain = value;
                RaisePropertyChanged(() => this.MasterGain);
            }
        }

        double _PointsPerPeriod;
        public double PointsPerPeriod
        {
            get
            {
                return _PointsPerPeriod;
            }
            set
            {
                _PointsPerPeriod = value;
                RaisePropertyChanged(() => this.PointsPerPeriod);
            }
        }
        private double _OptimalVpkpk;
        public double OptimalVpkpk
        {
            get
            {
                return _OptimalVpkpk;
            }
            set
            {
                _OptimalVpkpk = value;
                RaisePropertyChanged(() => this.OptimalVpkpk);
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so a bound text element shows nothing until
        /// the first status is set.
        /// </summary>
        private string _CurrentAction = "";
        public string CurrentAction
        {
            get
            {
                return _CurrentAction;
            }

            set
            {
                _CurrentAction = value;
                RaisePropertyChanged(() => this.CurrentAction);
            }
        }


        private ICommand _CalibrationCommand;
        public ICommand CalibrationCommand
        {
            get
            {
                return _CalibrationCommand;
            }

            // The command instance comes from whoever assigns this property; the notification lets
            // a view that bound earlier pick up the new command.
            set
            {
                _CalibrationCommand = value;
                RaisePropertyChanged(() => CalibrationCommand);
            }
        }
    }
}
