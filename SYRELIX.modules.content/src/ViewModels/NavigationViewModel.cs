/*
 * Holds the bindable state for a navigation bar: six replaceable commands that switch views, a
 * checked and enabled flag for each button, and connection and load flags from which view
 * visibility is derived. Setting a button's checked flag also sets its enabled flag to the
 * opposite, so the button for the current view can't be pressed again. Setting IsConnected or
 * IsLoaded raises change notifications for the read-only properties computed from those fields, so
 * bindings to them refresh even though they have no setters.
 */
using SYRELIX.infrastructure;
using CommonServiceLocator;
using Unity;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    public class NavigationViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// Command backing fields start null until assigned through their properties.
        /// </summary>
        private ICommand _changeToMainViewCommand;
        private ICommand _changeToConfigureNavigationViewCommand; 
        private ICommand _changeToCommandConsoleViewCommand;
        private ICommand _changeToMemoryEditViewCommand;
        private ICommand _changeToCalibrationViewCommand;
        private ICommand _changeToReferenceEncoderViewCommand;

        /// <summary>
        /// Each button has a checked/enabled pair. Enabled starts true, and once the checked
        /// property's setter has run it holds the inverse of checked.
        /// </summary>
        private bool _configureNavigationButtonChecked;
        private bool _configureNavigationButtonEnabled = true;

        private bool _commandConsoleButtonChecked;
        private bool _commandConsoleButtonEnabled = true;
        
        private bool _memoryEditButtonChecked;
        private bool _memoryEditButtonEnabled = true;
        
        private bool _mainButtonChecked;
        private bool _mainButtonEnabled = true;

        private bool _calibrationButtonChecked;
        private bool _calibrationButtonEnabled = true;

        private bool _referenceEncoderButtonChecked;
        private bool _referenceEncoderButtonEnabled = true;

        /// <summary>
        /// These connection and load fields feed the derived properties further down.
        /// _isNotConnected starts true to match _isConnected starting false, and afterwards only
        /// the IsConnected setter changes it.
        /// </summary>
        private bool _commandConsoleIsVisible;
        private bool _isConnected;
        private bool _isNotConnected = true;
        private bool _isLoaded;

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string _startupText = "";

        /// <summary>
        /// When true, this suppresses the main view even while connected; see MainViewVisibility.
        /// </summary>
        private bool _hideMainView;

        #endregion fields
        #region properties
        /// <summary>
        /// Each command setter raises its own change notification, so a view already bound to the
        /// old command switches to the new instance.
        /// </summary>
        public ICommand ChangeToMainViewCommand
        {
            get { return _changeToMainViewCommand; }
            set
            {
                _changeToMainViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToMainViewCommand);
            }
        }
        public ICommand ChangeToConfigureNavigationViewCommand
        {
            get { return _changeToConfigureNavigationViewCommand; }
            set
            {
                _changeToConfigureNavigationViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToConfigureNavigationViewCommand);
            }
        }
        public ICommand ChangeToCommandConsoleViewCommand
        {
            get { return _changeToCommandConsoleViewCommand; }
            set
            {
                _changeToCommandConsoleViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToCommandConsoleViewCommand);
            }
        }
        public ICommand ChangeToMemoryEditViewCommand
        {
            get { return _changeToMemoryEditViewCommand; }
            set
            {
                _changeToMemoryEditViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToMemoryEditViewCommand);
            }
        }

        public ICommand ChangeToCalibrationViewCommand
        {
            get { return _changeToCalibrationViewCommand; }
            set
            {
                _changeToCalibrationViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToCalibrationViewCommand);
            }
        }

        public ICommand ChangeToReferenceEncoderViewCommand
        {
            get { return _changeToReferenceEncoderViewCommand; }
            set
            {
                _changeToReferenceEncoderViewCommand = value;
                RaisePropertyChanged(() => this.ChangeToReferenceEncoderViewCommand);
            }
        }

        /// <summary>
        /// Assigning true disables this button and assigning false re-enables it; the Enabled
        /// change is raised before the Checked change. Assigning the same value again still raises
        /// both notifications.
        /// </summary>
        public bool ConfigureNavigationButtonChecked 
        {
            get { return _configureNavigationButtonChecked; }
            set
            {
                _configureNavigationButtonChecked = value;
                ConfigureNavigationButtonEnabled = (!_configureNavigationButtonChecked);
                RaisePropertyChanged(() => this.ConfigureNavigationButtonChecked);
            }
        }
        public bool CommandConsoleButtonChecked
        {
            get { return _commandConsoleButtonChecked; }
            set
            {
                _commandConsoleButtonChecked = value;
                CommandConsoleButtonEnabled = (!_commandConsoleButtonChecked);
                RaisePropertyChanged(() => this.CommandConsoleButtonChecked);
            }
        }
        public bool MemoryEditButtonChecked
        {
            get { return _memoryEditButtonChecked; }
            set
            {
                _memoryEditButtonChecked = value;
                MemoryEditButtonEnabled = (!_memoryEditButtonChecked);
                RaisePropertyChanged(() => this.MemoryEditButtonChecked);
            }
        }

        public bool CalibrationButtonChecked
        {
            get { return _calibrationButtonChecked; }
            set
            {
                _calibrationButtonChecked = value;
                CalibrationButtonEnabled = (!_calibrationButtonChecked);
                RaisePropertyChanged(() => this.CalibrationButtonChecked);
            }
        }

        public bool ReferenceEncoderButtonChecked
        {
            get { return _referenceEncoderButtonChecked; }
            set
            {
                _referenceEncoderButtonChecked = value;
                ReferenceEncoderButtonEnabled = (!_referenceEncoderButtonChecked);
                RaisePropertyChanged(() => this.ReferenceEncoderButtonChecked);
            }
        }

        public bool MainButtonChecked
        {
            get { return _mainButtonChecked; }
            set
            {
                _mainButtonChecked = value;
                MainButtonEnabled = (!_mainButtonChecked);
                RaisePropertyChanged(() => this.MainButtonChecked);
            }
        }


        /// <summary>
        /// Enabled can be set directly, but the next assignment to ConfigureNavigationButtonChecked
        /// overwrites it with the inverse of checked.
        /// </summary>
        public bool ConfigureNavigationButtonEnabled
        {
            get { return _configureNavigationButtonEnabled; }
            set
            {
                _configureNavigationButtonEnabled = value;
                RaisePropertyChanged(() => this.ConfigureNavigationButtonEnabled);
            }
        }
        public bool CommandConsoleButtonEnabled
        {
            get { return _commandConsoleButtonEnabled; }
            set
            {
                _commandConsoleButtonEnabled = value;
                RaisePropertyChanged(() => this.CommandConsoleButtonEnabled);
            }
        }
        public bool MemoryEditButtonEnabled
        {
            get { return _memoryEditButtonEnabled; }
            set
            {
                _memoryEditButtonEnabled = value;
                RaisePropertyChanged(() => this.MemoryEditButtonEnabled);
            }
        }

        public bool CalibrationButtonEnabled
        {
            get { return _calibrationButtonEnabled; }
            set
            {
                _calibrationButtonEnabled = value;
                RaisePropertyChanged(() => this.CalibrationButtonEnabled);
            }
        }

        public bool MainButtonEnabled
        {
            get { return _mainButtonEnabled; }
            set
            {
                _mainButtonEnabled = value;
                RaisePropertyChanged(() => this.MainButtonEnabled);
            }
        }

        public bool ReferenceEncoderButtonEnabled
        {
            get { return _referenceEncoderButtonEnabled; }
            set
            {
                _referenceEncoderButtonEnabled = value;
                RaisePropertyChanged(() => this.ReferenceEncoderButtonEnabled);
            }
        }

        public bool CommandConsoleIsVisible
        {
            get { return _commandConsoleIsVisible; }
            set
            {
                _commandConsoleIsVisible = value;
                RaisePropertyChanged(() => this.CommandConsoleIsVisible);
            }
        }
        /// <summary>
        /// The setter raises a notification for MainViewVisibility, the property computed from this
        /// flag, and none for HideMainView.
        /// </summary>
        public bool HideMainView
        {
            get { return _hideMainView; }
            set
            {
                _hideMainView = value;
                RaisePropertyChanged(() => this.MainViewVisibility);
            }
        }

        /// <summary>
        /// This keeps _isNotConnected as the inverse of the new value, then notifies every derived
        /// property so each bound element re-reads it.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                _isNotConnected = !_isConnected;
                RaisePropertyChanged(() => this.IsConnected);
                RaisePropertyChanged(() => this.IsConnectedOrLoaded);
                RaisePropertyChanged(() => this.ReferenceEncoderVisible);
                RaisePropertyChanged(() => this.IsNotConnected);
                RaisePropertyChanged(() => this.MainViewVisibility);
            }
        }
        /// <summary>
        /// This is computed on each read and is true only when connected and not hidden. For
        /// example, connected true and hidden false gives true, and setting HideMainView to true
        /// then gives false without touching the connection. The non-short-circuit &amp; gives the
        /// same result as &amp;&amp; for bools.
        /// </summary>
        public bool MainViewVisibility
        {
            get { return (_isConnected & !_hideMainView); }
        }

        /// <summary>
        /// This is read-only, and its value changes only through the IsConnected setter, which also
        /// raises its notification.
        /// </summary>
        public bool IsNotConnected
        {
            get { return _isNotConnected; }
        }

        /// <summary>
        /// True when either flag is set; for example, loaded but not connected gives true. Only
        /// when both are false is the result false.
        /// </summary>
        public bool IsConnectedOrLoaded
        {
            get { return (_isConnected || _isLoaded); }
        }

        /// <summary>
        /// Returns false whatever the connection and load state, even though the IsConnected and
        /// IsLoaded setters raise notifications for it.
        /// </summary>
        public bool ReferenceEncoderVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Raises notifications for IsConnected and the derived properties. Of these, only
        /// IsConnectedOrLoaded reads _isLoaded, so the others re-read values that have not changed.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                RaisePropertyChanged(() => this.IsLoaded);
                RaisePropertyChanged(() => this.IsConnected);
                RaisePropertyChanged(() => this.IsConnectedOrLoaded);
                RaisePropertyChanged(() => this.MainViewVisibility);
                RaisePropertyChanged(() => this.ReferenceEncoderVisible);
            }
        }

        public string StartupText
        {
            get { return _startupText; }
            set
            {
                _startupText = value;
                RaisePropertyChanged(() => this.StartupText);
            }
        }
        #endregion properties

    }
}
