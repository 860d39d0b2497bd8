/*
 * Exposes the menu banner's commands, check marks, enable flags and labels as bindable properties.
 * Each property has a private field; its setter writes the field and then calls
 * RaisePropertyChanged with a lambda naming that property. No setter validates its input or
 * compares it with the old value, so every assignment raises a notification, even one that repeats
 * the current value. The class decides nothing about connection, password or load state. It only
 * holds whatever was last assigned, and its commands stay null until something outside assigns
 * them.
 */
using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the menu commands and states of the menu banner: the tools, device and help menus, the
    /// two check items and the labels naming the loaded description file and the connected board.
    /// </summary>
    public class MenuBannerViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// Every command field starts null, and only its property setter ever fills it. The class
        /// never creates a command, so a menu item can only act once a command object has been
        /// assigned to its property.
        /// </summary>
        private ICommand _saveMemoryDumpCommand;
        private ICommand _loadMemoryDumpCommand;
        private ICommand _aboutCommand;
        private ICommand _enterPasswordCommand;
        private ICommand _writeMemoryCommand;
        private ICommand _identifyDeviceCommand;
        private ICommand _enableVCOMCommand;
        private ICommand _resetOnWriteCommand;
        private ICommand _enableAutoSWRWriteCommand;
        private ICommand _commSettings;
        private ICommand _showLicenseInformationCommand;
        private ICommand _showContactSupportCommand;
        private ICommand _exitCommand;
        private ICommand _openErrorLogfileCommand;
        private ICommand _openCommunicationLogfileCommand;
        private ICommand _openCalibrationLogfileCommand;
        private ICommand _openLogfileFolderCommand;
        /// <summary>
        /// The two check marks are plain bools with no link to ResetOnWriteCommand or
        /// EnableAutoSWRWriteCommand. Running one of those commands does not flip its mark here, so
        /// the code that runs it must also set the matching IsChecked property.
        /// </summary>
        private bool _resetOnWriteIsChecked;
        private bool _enableAutoSWRWriteIsChecked;
        /// <summary>
        /// These flags start false, so before any assignment the banner reads as: no device
        /// selected, password entry not disabled, password not accepted, not connected and nothing
        /// loaded.
        /// </summary>
        private bool _hasSelectedDevice;
        private bool _enterPasswordDisabled;
        private bool _passwordAccepted;
        private bool _isConnected;
        private bool _isLoaded;
        /// <summary>
        /// Both labels start as empty strings rather than null, so a bound text shows nothing
        /// before the first assignment. Assigning null later is still possible, since the setters
        /// do not check.
        /// </summary>
        private string _topLabel = "";
        private string _bottomLabel = "";
        /// <summary>
        /// These strings are bound to Visibility and converted by member name, so only names such
        /// as "Visible", "Hidden" or "Collapsed" take effect. Starting at "Collapsed" keeps the
        /// password and firmware update items hidden until something sets them otherwise.
        /// </summary>
        private string _enterPasswordVisibility = "Collapsed";
        private string _writeMemoryVisibility = "Collapsed";
        #endregion fields

        #region properties
        public ICommand SaveMemoryDumpCommand
        {
            get { return _saveMemoryDumpCommand; }
            set
            {
                _saveMemoryDumpCommand = value;
                // The field is written before RaisePropertyChanged is called, so anything the
                // notification triggers that reads the property already gets the new command.
                // Every setter in this class keeps this order.
                RaisePropertyChanged(() => SaveMemoryDumpCommand);
            }
        }

        public ICommand LoadMemoryDumpCommand
        {
            get { return _loadMemoryDumpCommand; }
            set
            {
                _loadMemoryDumpCommand = value;
                RaisePropertyChanged(() => LoadMemoryDumpCommand);
            }
        }

        public ICommand AboutCommand
        {
            get { return _aboutCommand; }
            set
            {
                _aboutCommand = value;
                RaisePropertyChanged(() => AboutCommand);
            }
        }

        public ICommand EnterPasswordCommand
        {
            get { return _enterPasswordCommand; }
            set
            {
                _enterPasswordCommand = value;
                RaisePropertyChanged(() => EnterPasswordCommand);
            }
        }

        public ICommand WriteMemoryCommand
        {
            get { return _writeMemoryCommand; }
            set
            {
                _writeMemoryCommand = value;
                RaisePropertyChanged(() => WriteMemoryCommand);
            }
        }

        public ICommand IdentifyDeviceCommand
        {
            get { return _identifyDeviceCommand; }
            set
            {
                _identifyDeviceCommand = value;
                RaisePropertyChanged(() => IdentifyDeviceCommand);
            }
        }

        /// <summary>
        /// Bound to its menu item; the presenter gives it no action.
        /// </summary>
        public ICommand EnableVCOMCommand
        {
            get { return _enableVCOMCommand; }
            set
            {
                _enableVCOMCommand = value;
                RaisePropertyChanged(() => EnableVCOMCommand);
            }
        }

        public ICommand ResetOnWriteCommand
        {
            get { return _resetOnWriteCommand; }
            set
            {
                _resetOnWriteCommand = value;
                RaisePropertyChanged(() => ResetOnWriteCommand);
            }
        }

        public ICommand EnableAutoSWRWriteCommand
        {
            get { return _enableAutoSWRWriteCommand; }
            set
            {
                _enableAutoSWRWriteCommand = value;
                RaisePropertyChanged(() => EnableAutoSWRWriteCommand);
            }
        }

        /// <summary>
        /// Opens the communication settings window.
        /// </summary>
        public ICommand CommSettings
        {
            // Unlike the other commands, this property has no Command suffix. Any binding path has
            // to use the name CommSettings exactly.
            get { return _commSettings; }
            set
            {
                _commSettings = value;
                RaisePropertyChanged(() => CommSettings);
            }
        }

        public ICommand ShowLicenseInformationCommand
        {
            get { return _showLicenseInformationCommand; }
            set
            {
                _showLicenseInformationCommand = value;
                RaisePropertyChanged(() => ShowLicenseInformationCommand);
            }
        }

        public ICommand ShowContactSupportCommand
        {
            get { return _showContactSupportCommand; }
            set
            {
                _showContactSupportCommand = value;
                RaisePropertyChanged(() => ShowContactSupportCommand);
            }
        }

        public ICommand ExitCommand
        {
            get { return _exitCommand; }
            set
            {
                _exitCommand = value;
                RaisePropertyChanged(() => ExitCommand);
            }
        }

        public ICommand OpenErrorLogfileCommand
        {
            get { return _openErrorLogfileCommand; }
            set
            {
                _openErrorLogfileCommand = value;
                RaisePropertyChanged(() => OpenErrorLogfileCommand);
            }
        }

        public ICommand OpenCommunicationLogfileCommand
        {
            get { return _openCommunicationLogfileCommand; }
            set
            {
                _openCommunicationLogfileCommand = value;
                RaisePropertyChanged(() => OpenCommunicationLogfileCommand);
            }
        }

        public ICommand OpenCalibrationLogfileCommand
        {
            get { return _openCalibrationLogfileCommand; }
            set
            {
                _openCalibrationLogfileCommand = value;
                RaisePropertyChanged(() => OpenCalibrationLogfileCommand);
            }
        }

        public ICommand OpenLogfileFolderCommand
        {
            get { return _openLogfileFolderCommand; }
            set
            {
                _openLogfileFolderCommand = value;
                RaisePropertyChanged(() => OpenLogfileFolderCommand);
            }
        }

        /// <summary>
        /// Check state of the reset-on-write menu item; the presenter toggles it and saves it.
        /// </summary>
        public bool ResetOnWriteIsChecked
        {
            get { return _resetOnWriteIsChecked; }
            set
            {
                _resetOnWriteIsChecked = value;
                RaisePropertyChanged(() => ResetOnWriteIsChecked);
            }
        }

        /// <summary>
        /// Check state of the automatic SWR write menu item; the presenter toggles it and saves it.
        /// </summary>
        public bool EnableAutoSWRWriteIsChecked
        {
            get { return _enableAutoSWRWriteIsChecked; }
            set
            {
                _enableAutoSWRWriteIsChecked = value;
                RaisePropertyChanged(() => EnableAutoSWRWriteIsChecked);
            }
        }

        /// <summary>
        /// True while a comboard is selected, which enables identifying its device.
        /// </summary>
        public bool HasSelectedDevice
        {
            get { return _hasSelectedDevice; }
            set
            {
                _hasSelectedDevice = value;
                RaisePropertyChanged(() => HasSelectedDevice);
            }
        }

        /// <summary>
        /// True while the communication is busy, which disables the password entry.
        /// </summary>
        public bool EnterPasswordDisabled
        {
            get { return _enterPasswordDisabled; }
            set
            {
                _enterPasswordDisabled = value;
                RaisePropertyChanged(() => EnterPasswordDisabled);
            }
        }

        /// <summary>
        /// Nothing here ties PasswordAccepted to EnterPasswordDisabled or EnterPasswordVisibility.
        /// Each is changed only by its own assignment, so keeping them consistent is up to the
        /// caller.
        /// </summary>
        public bool PasswordAccepted
        {
            get { return _passwordAccepted; }
            set
            {
                _passwordAccepted = value;
                RaisePropertyChanged(() => PasswordAccepted);
            }
        }

        /// <summary>
        /// IsConnected and IsLoaded are independent. This class does not keep them exclusive, so
        /// both can read true if both are assigned true.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        /// <summary>
        /// True after a memory dump was loaded without a connection.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                _isLoaded = value;
                RaisePropertyChanged(() => IsLoaded);
            }
        }

        /// <summary>
        /// Name of the loaded description file while connected.
        /// </summary>
        public string TopLabel
        {
            // Returns exactly what was last assigned, which may be null. Only the starting value
            // is known to be a string.
            get { return _topLabel; }
            set
            {
                _topLabel = value;
                RaisePropertyChanged(() => TopLabel);
            }
        }

        /// <summary>
        /// Names the connected comboard.
        /// </summary>
        public string BottomLabel
        {
            // This setter does not react when IsConnected changes. The label keeps naming the last
            // board assigned until it is set again.
            get { return _bottomLabel; }
            set
            {
                _bottomLabel = value;
                RaisePropertyChanged(() => BottomLabel);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the password menu item.
        /// </summary>
        public string EnterPasswordVisibility
        {
            get { return _enterPasswordVisibility; }
            set
            {
                _enterPasswordVisibility = value;
                RaisePropertyChanged(() => EnterPasswordVisibility);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the firmware update menu item.
        /// </summary>
        public string WriteMemoryVisibility
        {
            // Like EnterPasswordVisibility, this only holds a name. Assigning text that is not a
            // Visibility member name leaves the binding unable to convert it, and the menu item's
            // visibility then does not follow this property.
            get { return _writeMemoryVisibility; }
            set
            {
                _writeMemoryVisibility = value;
                RaisePropertyChanged(() => WriteMemoryVisibility);
            }
        }
        #endregion properties
    }
}
