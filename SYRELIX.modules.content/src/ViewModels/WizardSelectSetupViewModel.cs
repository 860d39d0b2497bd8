/*
 * Holds bindable display state for a wizard page where a calibration setup is picked: border brush
 * names and thicknesses for two choices, two hardware flags, and a command run when a setup is
 * chosen. Each setter stores its value and raises a change notification, and the view model holds
 * no selection logic of its own.
 */
using System.Windows.Input;
using SYRELIX.infrastructure;


namespace SYRELIX.modules.content.ViewModels
{
    class WizardSelectSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Brushes and thicknesses are kept as strings, and both choices start with the same "Gray"
        /// and "1", so neither looks highlighted until new values are assigned.
        /// </summary>
        private string _rotatedByMotorBrush = "Gray";
        private string _rotatedByHandBrush = "Gray";
        private string _rotatedByMotorThickness = "1";
        private string _rotatedByHandThickness = "1";
        /// <summary>
        /// These two flags are separate fields that both default to false; setting one never
        /// updates the other, so whoever sets them decides whether they stay opposite.
        /// </summary>
        private bool _isNotRAA2P2551 ;
        private bool _isRAA2P2551 ;
        public string RotatedByMotorBrush
        {
            get
            {
                return _rotatedByMotorBrush;
            }

            set
            {
                _rotatedByMotorBrush = value;
                RaisePropertyChanged(() => this.RotatedByMotorBrush);
            }
        }
        public string RotatedByHandBrush
        {
            get
            {
                return _rotatedByHandBrush;
            }

            set
            {
                _rotatedByHandBrush = value;
                RaisePropertyChanged(() => this.RotatedByHandBrush);
            }
        }
        public string RotatedByMotorThickness
        {
            get
            {
                return _rotatedByMotorThickness;
            }

            set
            {
                _rotatedByMotorThickness = value;
                RaisePropertyChanged(() => this.RotatedByMotorThickness);
            }
        }
        public string RotatedByHandThickness
        {
            get
            {
                return _rotatedByHandThickness;
            }

            set
            {
                _rotatedByHandThickness = value;
                RaisePropertyChanged(() => this.RotatedByHandThickness);
            }
        }
        public bool IsNotRAA2P2551
        {
            get{
                return _isNotRAA2P2551;
            }
            set
            {
                _isNotRAA2P2551 = value;
                RaisePropertyChanged(() => this.IsNotRAA2P2551);                
            }
        }
        public bool IsRAA2P2551
        {
            get
            {
                return _isRAA2P2551;
            }
            set
            {
                _isRAA2P2551 = value;
                RaisePropertyChanged(() => this.IsRAA2P2551);
            }
        }


        private ICommand _calibrationSetupChosenCommand;
        public ICommand CalibrationSetupChosenCommand
        {
            get
            {
                return _calibrationSetupChosenCommand;
            }

            // Assigned from outside; the notification lets a view that bound before the assignment
            // pick up the command.
            set
            {
                _calibrationSetupChosenCommand = value;
                RaisePropertyChanged(() => CalibrationSetupChosenCommand);
            }
        }



        
    }
}
