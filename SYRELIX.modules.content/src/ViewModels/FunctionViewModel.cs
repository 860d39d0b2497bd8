/*
 * Holds the bindable state of the connection panel as plain properties: command slots, flags that
 * show, hide or enable controls, the chosen interface, module and supply, and the rows for memory
 * types and status register fields. Each setter only stores its value and then raises the change
 * notification. It does not compare with the old value and does not touch any other property, so
 * the code that fills this model must keep related properties consistent. Commands, the interface
 * list and both collections start null until assigned; the field defaults below give the starting
 * look of a disconnected panel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the connection panel: connect, disconnect and identify, the interface, module and supply
    /// choices, and one row per memory type with its read and write commands.
    /// </summary>
    public class FunctionViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// The six command slots start null, so a button bound to one has nothing to run until a
        /// command object is assigned through its property.
        /// </summary>
        private ICommand _connectToDeviceCommand;
        private ICommand _disconnectFromDeviceCommand;
        private ICommand _identifyDeviceCommand;
        private ICommand _readICStatusCommand;
        private ICommand _copySWRToEEPROMCommand;
        private ICommand _resetICCommand;
        private bool _isDebug;
        /// <summary>
        /// These four show-or-hide flags are plain true or false values, unlike the string
        /// visibility states further down, and all of them start false.
        /// </summary>
        private bool _commTypeVisibility;
        private bool _vddSelectVisibility;
        private bool _vddSelectIsEnabled;
        private bool _isI2CAnalogChecked;
        private bool _isI2C4WireChecked;
        private bool _powerBothDevices;
        private bool _powerBothDevicesVisibility;
        private bool _fourWireVisibility;
        /// <summary>
        /// EnableButtons, CanExecuteCommands and ConnectButtonEnabled also start false, so the
        /// controls bound to them stay disabled until the code that fills this model turns them on.
        /// </summary>
        private bool _enableButtons;
        private bool _canExecuteCommands;
        private bool _connectButtonEnabled;
        /// <summary>
        /// IsConnected and IsDisconnected are two separate fields that start as false and true.
        /// Nothing here keeps them opposite, so whoever changes one must also set the other. For
        /// example, after a connect both setters run and leave true and false.
        /// </summary>
        private bool _isConnected;
        private bool _isDisconnected = true;
        private bool _moduleSelectEnabled = true;
        /// <summary>
        /// The three indexes start at 0, which means the first module, the first entry of CommTypes
        /// and supply index 0.
        /// </summary>
        private int _selectedModuleIndex;
        private int _selectedCommType;
        private int _selectedVddIndex;
        /// <summary>
        /// Starts at 0, which means no task has paused the monitoring.
        /// </summary>
        private int _monitoringDisabler;
        /// <summary>
        /// At start only the connect button is shown, while disconnect, identify, the module choice
        /// and the analog I2C choice are collapsed. Each string must name a Visibility value, such
        /// as Visible or Collapsed.
        /// </summary>
        private string _connectVisibilityState = "Visible";
        private string _disconnectVisibilityState = "Collapsed";
        private string _identifyDeviceVisibilityState = "Collapsed";
        private string _moduleSelectVisibilityState = "Collapsed";
        private string _i2CanalogVisibility = "Collapsed";
        /// <summary>
        /// Starts null, so SelectedCommType points into no list until one is assigned.
        /// </summary>
        private List<string> _commTypes;
        private ObservableCollection<MemoryTypeViewModel> _memoryType;
        private ObservableCollection<StatusRegisterFieldsViewModel> _statusRegister;
        #endregion fields

        #region properties
        public ICommand ConnectToDeviceCommand
        {
            get { return _connectToDeviceCommand; }
            set
            {
                _connectToDeviceCommand = value;
                // The notification is raised after the field is stored, so a handler that reads
                // the property back sees the new command.
                RaisePropertyChanged(() => ConnectToDeviceCommand);
            }
        }

        public ICommand DisconnectFromDeviceCommand
        {
            get { return _disconnectFromDeviceCommand; }
            set
            {
                _disconnectFromDeviceCommand = value;
                RaisePropertyChanged(() => DisconnectFromDeviceCommand);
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

        public ICommand ReadICStatusCommand
        {
            get { return _readICStatusCommand; }
            set
            {
                _readICStatusCommand = value;
                RaisePropertyChanged(() => ReadICStatusCommand);
            }
        }

        public ICommand CopySWRToEEPROMCommand
        {
            get { return _copySWRToEEPROMCommand; }
            set
            {
                _copySWRToEEPROMCommand = value;
                RaisePropertyChanged(() => CopySWRToEEPROMCommand);
            }
        }

        public ICommand ResetICCommand
        {
            get { return _resetICCommand; }
            set
            {
                _resetICCommand = value;
                RaisePropertyChanged(() => ResetICCommand);
            }
        }

        /// <summary>
        /// True in the debug GUI mode, which shows the debug controls.
        /// </summary>
        public bool IsDebug
        {
            get { return _isDebug; }
            set
            {
                _isDebug = value;
                RaisePropertyChanged(() => IsDebug);
            }
        }

        public bool CommTypeVisibility
        {
            get { return _commTypeVisibility; }
            set
            {
                _commTypeVisibility = value;
                RaisePropertyChanged(() => CommTypeVisibility);
            }
        }

        public bool VddSelectVisibility
        {
            get { return _vddSelectVisibility; }
            set
            {
                _vddSelectVisibility = value;
                RaisePropertyChanged(() => VddSelectVisibility);
            }
        }

        public bool VddSelectIsEnabled
        {
            get { return _vddSelectIsEnabled; }
            set
            {
                _vddSelectIsEnabled = value;
                RaisePropertyChanged(() => VddSelectIsEnabled);
            }
        }

        /// <summary>
        /// True to talk I2C over the sensor's output pins.
        /// </summary>
        public bool IsI2CAnalogChecked
        {
            get { return _isI2CAnalogChecked; }
            set
            {
                _isI2CAnalogChecked = value;
                RaisePropertyChanged(() => IsI2CAnalogChecked);
            }
        }

        /// <summary>
        /// True for the 4-wire mode, in which every change is programmed into the NVM.
        /// </summary>
        public bool IsI2C4WireChecked
        {
            get { return _isI2C4WireChecked; }
            set
            {
                // IsI2C4WireChecked and IsI2CAnalogChecked are stored separately, so setting one
                // leaves the other unchanged.
                _isI2C4WireChecked = value;
                RaisePropertyChanged(() => IsI2C4WireChecked);
            }
        }

        /// <summary>
        /// True to power both modules of a dual comboard.
        /// </summary>
        public bool PowerBothDevices
        {
            get { return _powerBothDevices; }
            set
            {
                // Stored apart from PowerBothDevicesVisibility, so hiding the choice keeps its
                // last value.
                _powerBothDevices = value;
                RaisePropertyChanged(() => PowerBothDevices);
            }
        }

        public bool PowerBothDevicesVisibility
        {
            get { return _powerBothDevicesVisibility; }
            set
            {
                _powerBothDevicesVisibility = value;
                RaisePropertyChanged(() => PowerBothDevicesVisibility);
            }
        }

        public bool FourWireVisibility
        {
            get { return _fourWireVisibility; }
            set
            {
                _fourWireVisibility = value;
                RaisePropertyChanged(() => FourWireVisibility);
            }
        }

        /// <summary>
        /// False while the communication is busy.
        /// </summary>
        public bool EnableButtons
        {
            get { return _enableButtons; }
            set
            {
                _enableButtons = value;
                RaisePropertyChanged(() => EnableButtons);
            }
        }

        public bool CanExecuteCommands
        {
            get { return _canExecuteCommands; }
            set
            {
                _canExecuteCommands = value;
                RaisePropertyChanged(() => CanExecuteCommands);
            }
        }

        public bool ConnectButtonEnabled
        {
            get { return _connectButtonEnabled; }
            set
            {
                _connectButtonEnabled = value;
                RaisePropertyChanged(() => ConnectButtonEnabled);
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        public bool IsDisconnected
        {
            get { return _isDisconnected; }
            set
            {
                _isDisconnected = value;
                RaisePropertyChanged(() => IsDisconnected);
            }
        }

        public bool ModuleSelectEnabled
        {
            get { return _moduleSelectEnabled; }
            set
            {
                _moduleSelectEnabled = value;
                RaisePropertyChanged(() => ModuleSelectEnabled);
            }
        }

        /// <summary>
        /// Module of a dual comboard: 0 or 1.
        /// </summary>
        public int SelectedModuleIndex
        {
            get { return _selectedModuleIndex; }
            set
            {
                // The setter stores any int. Nothing here limits the index to the two modules.
                _selectedModuleIndex = value;
                RaisePropertyChanged(() => SelectedModuleIndex);
            }
        }

        /// <summary>
        /// Index into CommTypes.
        /// </summary>
        public int SelectedCommType
        {
            get { return _selectedCommType; }
            set
            {
                // Nothing here checks the index against CommTypes, and assigning a new list does
                // not reset it. If the new list is shorter, for example one entry while the index
                // is 2, the index points past its end until it is set again.
                _selectedCommType = value;
                RaisePropertyChanged(() => SelectedCommType);
            }
        }

        /// <summary>
        /// Supply of the sensor, as the index the communication layer takes.
        /// </summary>
        public int SelectedVddIndex
        {
            get { return _selectedVddIndex; }
            set
            {
                _selectedVddIndex = value;
                RaisePropertyChanged(() => SelectedVddIndex);
            }
        }

        /// <summary>
        /// Count of the tasks that have paused the background monitoring.
        /// </summary>
        public int MonitoringDisabler
        {
            get { return _monitoringDisabler; }
            set
            {
                // The count is stored as given, with no limit, so each pause must be matched by
                // one resume. For example, two tasks raise it from 0 to 2. After one of them
                // finishes it is 1, and the monitoring stays paused until the other task brings it
                // back to 0.
                _monitoringDisabler = value;
                RaisePropertyChanged(() => MonitoringDisabler);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the connect button.
        /// </summary>
        public string ConnectVisibilityState
        {
            get { return _connectVisibilityState; }
            set
            {
                // The new text reaches the view only through the notification raised next. A value
                // that is not a Visibility name cannot be turned into a visibility there.
                _connectVisibilityState = value;
                RaisePropertyChanged(() => ConnectVisibilityState);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the disconnect button.
        /// </summary>
        public string DisconnectVisibilityState
        {
            get { return _disconnectVisibilityState; }
            set
            {
                _disconnectVisibilityState = value;
                RaisePropertyChanged(() => DisconnectVisibilityState);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the identify button.
        /// </summary>
        public string IdentifyDeviceVisibilityState
        {
            get { return _identifyDeviceVisibilityState; }
            set
            {
                _identifyDeviceVisibilityState = value;
                RaisePropertyChanged(() => IdentifyDeviceVisibilityState);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the module choice.
        /// </summary>
        public string ModuleSelectVisibilityState
        {
            get { return _moduleSelectVisibilityState; }
            set
            {
                _moduleSelectVisibilityState = value;
                RaisePropertyChanged(() => ModuleSelectVisibilityState);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the analog I2C choice.
        /// </summary>
        public string I2CanalogVisibility
        {
            get { return _i2CanalogVisibility; }
            set
            {
                _i2CanalogVisibility = value;
                RaisePropertyChanged(() => I2CanalogVisibility);
            }
        }

        /// <summary>
        /// Interfaces the selected device offers, such as "I2C", "SPI" or "cJTAG".
        /// </summary>
        public List<string> CommTypes
        {
            get { return _commTypes; }
            set
            {
                // List<string> raises no change events, so items added to the current list do not
                // reach the view. To refresh the choice, assign a new list through this setter.
                _commTypes = value;
                RaisePropertyChanged(() => CommTypes);
            }
        }

        /// <summary>
        /// One row per memory type of the loaded description file.
        /// </summary>
        public ObservableCollection<MemoryTypeViewModel> MemoryType
        {
            get { return _memoryType; }
            set
            {
                // An ObservableCollection reports its own added and removed rows, so filling the
                // current collection updates the view row by row. Setting a new collection here
                // replaces all the rows at once.
                _memoryType = value;
                RaisePropertyChanged(() => MemoryType);
            }
        }

        public ObservableCollection<StatusRegisterFieldsViewModel> StatusRegister
        {
            get { return _statusRegister; }
            set
            {
                // Works the same way as MemoryType. Because it starts null, the view shows no
                // status fields until a collection is assigned.
                _statusRegister = value;
                RaisePropertyChanged(() => StatusRegister);
            }
        }
        #endregion properties
    }
}
