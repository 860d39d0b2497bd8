/*
 * Holds the state that the device panel and the diagnostics panel bind to: the USB comboard list
 * and the chosen board, four commands, enable and visibility flags, and 36 lamp brushes. The class
 * has no logic of its own; other code writes its properties, and each setter stores the value and
 * then raises PropertyChanged through a property lambda, so the bound view refreshes. No setter
 * compares the new value with the old one, so writing the same value again still raises the event.
 * Only the device list, the list-enable flag and the measurement flag start with non-default
 * values; commands, the selected device and every lamp start null.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the list of comboards found on USB, the selected one, the buttons of the device panel and
    /// the lamps of the diagnostics panel.
    /// </summary>
    public class ActiveDeviceViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// The four command fields stay null until assigned, so until then a control bound to one
        /// of them has nothing to run.
        /// </summary>
        private ICommand _refreshCommand;
        private ICommand _calibrationWizardCommand;
        private ICommand _resetDiagnosticsCommand;
        private ICommand _refreshDiagnosticsCommand;
        /// <summary>
        /// Created empty here, so the list binding never sees null before the first enumeration
        /// fills it.
        /// </summary>
        private ObservableCollection<DeviceViewModel> _activeDevices = new ObservableCollection<DeviceViewModel>();
        /// <summary>
        /// Null until a board is chosen; nothing here clears it when ActiveDevices is replaced, so
        /// it can point at a board no longer in the list.
        /// </summary>
        private DeviceViewModel _selectedDevice;
        /// <summary>
        /// Starts true so a board can be picked before any connection exists.
        /// </summary>
        private bool _enableListOfDevices = true;
        /// <summary>
        /// The three visibility flags and the monitoring flag start false, so the wizard button and
        /// the diagnostics parts stay hidden or off until they are set.
        /// </summary>
        private bool _calibrationWizardButtonVisible;
        private bool _diagnosticVisibility;
        private bool _refreshDiagnosticVisibility;
        private bool _diagMonitoringEnable;
        private bool _measurementNotRunning = true;
        /// <summary>
        /// Lamp fields, named by register and bit: register 1 bits 0 to 10, register 2 bits 0 to 10
        /// and register 3 bits 0 to 4, which is 27 lamps, all null until first set.
        /// </summary>
        private SolidColorBrush _interruptState1_0;
        private SolidColorBrush _interruptState1_1;
        private SolidColorBrush _interruptState1_2;
        private SolidColorBrush _interruptState1_3;
        private SolidColorBrush _interruptState1_4;
        private SolidColorBrush _interruptState1_5;
        private SolidColorBrush _interruptState1_6;
        private SolidColorBrush _interruptState1_7;
        private SolidColorBrush _interruptState1_8;
        private SolidColorBrush _interruptState1_9;
        private SolidColorBrush _interruptState1_10;
        private SolidColorBrush _interruptState2_0;
        private SolidColorBrush _interruptState2_1;
        private SolidColorBrush _interruptState2_2;
        private SolidColorBrush _interruptState2_3;
        private SolidColorBrush _interruptState2_4;
        private SolidColorBrush _interruptState2_5;
        private SolidColorBrush _interruptState2_6;
        private SolidColorBrush _interruptState2_7;
        private SolidColorBrush _interruptState2_8;
        private SolidColorBrush _interruptState2_9;
        private SolidColorBrush _interruptState2_10;
        private SolidColorBrush _interruptState3_0;
        private SolidColorBrush _interruptState3_1;
        private SolidColorBrush _interruptState3_2;
        private SolidColorBrush _interruptState3_3;
        private SolidColorBrush _interruptState3_4;
        /// <summary>
        /// DBIST status lamps for bits 0 to 8, nine in all, bringing the lamp total to 36.
        /// </summary>
        private SolidColorBrush _dBISTsts_0;
        private SolidColorBrush _dBISTsts_1;
        private SolidColorBrush _dBISTsts_2;
        private SolidColorBrush _dBISTsts_3;
        private SolidColorBrush _dBISTsts_4;
        private SolidColorBrush _dBISTsts_5;
        private SolidColorBrush _dBISTsts_6;
        private SolidColorBrush _dBISTsts_7;
        private SolidColorBrush _dBISTsts_8;
        #endregion fields

        #region properties
        /// <summary>
        /// Enumerates the comboards again; its parameter names what started the refresh.
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return _refreshCommand; }
            // Notifies on assignment, so a view bound before the command is assigned still picks
            // it up.
            set
            {
                _refreshCommand = value;
                RaisePropertyChanged(() => RefreshCommand);
            }
        }

        /// <summary>
        /// Opens the calibration wizard of the connected sensor.
        /// </summary>
        public ICommand CalibrationWizardCommand
        {
            get { return _calibrationWizardCommand; }
            set
            {
                _calibrationWizardCommand = value;
                RaisePropertyChanged(() => CalibrationWizardCommand);
            }
        }

        /// <summary>
        /// Clears the diagnostic flags of the sensor.
        /// </summary>
        public ICommand ResetDiagnosticsCommand
        {
            get { return _resetDiagnosticsCommand; }
            set
            {
                _resetDiagnosticsCommand = value;
                RaisePropertyChanged(() => ResetDiagnosticsCommand);
            }
        }

        /// <summary>
        /// Reads the diagnostic registers once.
        /// </summary>
        public ICommand RefreshDiagnosticsCommand
        {
            get { return _refreshDiagnosticsCommand; }
            set
            {
                _refreshDiagnosticsCommand = value;
                RaisePropertyChanged(() => RefreshDiagnosticsCommand);
            }
        }

        /// <summary>
        /// The comboards found on USB.
        /// </summary>
        public ObservableCollection<DeviceViewModel> ActiveDevices
        {
            get { return _activeDevices; }
            // Replacing the whole collection raises PropertyChanged here, while Add, Remove and
            // Clear on the existing instance are reported by the collection itself; code holding
            // the old instance no longer sees what the view shows. In WPF, changes to a bound
            // collection have to be made on the UI thread.
            set
            {
                _activeDevices = value;
                RaisePropertyChanged(() => ActiveDevices);
            }
        }

        /// <summary>
        /// The comboard chosen in the list; the presenter hands its device to the communication service.
        /// </summary>
        public DeviceViewModel SelectedDevice
        {
            get { return _selectedDevice; }
            // Takes any value, including null or a board that is not in ActiveDevices; no
            // membership check is made.
            set
            {
                _selectedDevice = value;
                RaisePropertyChanged(() => SelectedDevice);
            }
        }

        /// <summary>
        /// False while a connection is being made or held, so the board cannot be changed.
        /// </summary>
        public bool EnableListOfDevices
        {
            get { return _enableListOfDevices; }
            // Only stores the flag and notifies; the list itself is not touched, so a selection
            // made earlier survives disabling and re-enabling.
            set
            {
                _enableListOfDevices = value;
                RaisePropertyChanged(() => EnableListOfDevices);
            }
        }

        /// <summary>
        /// Shows the button of CalibrationWizardCommand; it is only a flag, so the command can
        /// still run if invoked another way while the button is hidden.
        /// </summary>
        public bool CalibrationWizardButtonVisible
        {
            get { return _calibrationWizardButtonVisible; }
            set
            {
                _calibrationWizardButtonVisible = value;
                RaisePropertyChanged(() => CalibrationWizardButtonVisible);
            }
        }

        /// <summary>
        /// Shows the diagnostics panel; hiding it leaves the lamp brushes as they are, so they
        /// reappear with their last colours.
        /// </summary>
        public bool DiagnosticVisibility
        {
            get { return _diagnosticVisibility; }
            set
            {
                _diagnosticVisibility = value;
                RaisePropertyChanged(() => DiagnosticVisibility);
            }
        }

        /// <summary>
        /// Shows the button of RefreshDiagnosticsCommand, independently of DiagnosticVisibility.
        /// </summary>
        public bool RefreshDiagnosticVisibility
        {
            get { return _refreshDiagnosticVisibility; }
            set
            {
                _refreshDiagnosticVisibility = value;
                RaisePropertyChanged(() => RefreshDiagnosticVisibility);
            }
        }

        /// <summary>
        /// True while the background monitoring of the diagnostic registers is enabled.
        /// </summary>
        public bool DiagMonitoringEnable
        {
            get { return _diagMonitoringEnable; }
            // Storing true or false here only records the state and notifies the view; starting or
            // stopping the monitoring itself happens in code that reads or sets this flag.
            set
            {
                _diagMonitoringEnable = value;
                RaisePropertyChanged(() => DiagMonitoringEnable);
            }
        }

        /// <summary>
        /// True while no output measurement runs; it starts true because it is read before the first
        /// measurement state arrives.
        /// </summary>
        public bool MeasurementNotRunning
        {
            get { return _measurementNotRunning; }
            set
            {
                _measurementNotRunning = value;
                RaisePropertyChanged(() => MeasurementNotRunning);
            }
        }

        /// <summary>
        /// The lamps of the diagnostics panel: one per bit of the interrupt status registers 1 to 3 and
        /// of the DBIST status register. Each holds the brush instance it is given, because the
        /// presenter compares the lamps with its own brushes by reference.
        /// </summary>
        public SolidColorBrush InterruptState1_0
        {
            get { return _interruptState1_0; }
            // Every lamp setter works the same way: store the brush as given, then notify. A null
            // brush paints nothing, so a lamp set to null looks empty rather than keeping its
            // colour. In WPF, a brush that is not frozen can only be used on the thread that
            // created it, so brushes set from another thread have to be frozen or built on the UI
            // thread.
            set
            {
                _interruptState1_0 = value;
                RaisePropertyChanged(() => InterruptState1_0);
            }
        }

        public SolidColorBrush InterruptState1_1
        {
            get { return _interruptState1_1; }
            set
            {
                _interruptState1_1 = value;
                RaisePropertyChanged(() => InterruptState1_1);
            }
        }

        public SolidColorBrush InterruptState1_2
        {
            get { return _interruptState1_2; }
            set
            {
                _interruptState1_2 = value;
                RaisePropertyChanged(() => InterruptState1_2);
            }
        }

        public SolidColorBrush InterruptState1_3
        {
            get { return _interruptState1_3; }
            set
            {
                _interruptState1_3 = value;
                RaisePropertyChanged(() => InterruptState1_3);
            }
        }

        public SolidColorBrush InterruptState1_4
        {
            get { return _interruptState1_4; }
            set
            {
                _interruptState1_4 = value;
                RaisePropertyChanged(() => InterruptState1_4);
            }
        }

        public SolidColorBrush InterruptState1_5
        {
            get { return _interruptState1_5; }
            set
            {
                _interruptState1_5 = value;
                RaisePropertyChanged(() => InterruptState1_5);
            }
        }

        public SolidColorBrush InterruptState1_6
        {
            get { return _interruptState1_6; }
            set
            {
                _interruptState1_6 = value;
                RaisePropertyChanged(() => InterruptState1_6);
            }
        }

        public SolidColorBrush InterruptState1_7
        {
            get { return _interruptState1_7; }
            set
            {
                _interruptState1_7 = value;
                RaisePropertyChanged(() => InterruptState1_7);
            }
        }

        public SolidColorBrush InterruptState1_8
        {
            get { return _interruptState1_8; }
            set
            {
                _interruptState1_8 = value;
                RaisePropertyChanged(() => InterruptState1_8);
            }
        }

        public SolidColorBrush InterruptState1_9
        {
            get { return _interruptState1_9; }
            set
            {
                _interruptState1_9 = value;
                RaisePropertyChanged(() => InterruptState1_9);
            }
        }

        /// <summary>
        /// Bit 10 is the highest lamp of register 1, which therefore has 11 lamps, for bits 0 to
        /// 10.
        /// </summary>
        public SolidColorBrush InterruptState1_10
        {
            get { return _interruptState1_10; }
            set
            {
                _interruptState1_10 = value;
                RaisePropertyChanged(() => InterruptState1_10);
            }
        }

        /// <summary>
        /// Register 2 has the same layout as register 1: bits 0 to 10, eleven lamps.
        /// </summary>
        public SolidColorBrush InterruptState2_0
        {
            get { return _interruptState2_0; }
            set
            {
                _interruptState2_0 = value;
                RaisePropertyChanged(() => InterruptState2_0);
            }
        }

        public SolidColorBrush InterruptState2_1
        {
            get { return _interruptState2_1; }
            set
            {
                _interruptState2_1 = value;
                RaisePropertyChanged(() => InterruptState2_1);
            }
        }

        public SolidColorBrush InterruptState2_2
        {
            get { return _interruptState2_2; }
            set
            {
                _interruptState2_2 = value;
                RaisePropertyChanged(() => InterruptState2_2);
            }
        }

        public SolidColorBrush InterruptState2_3
        {
            get { return _interruptState2_3; }
            set
            {
                _interruptState2_3 = value;
                RaisePropertyChanged(() => InterruptState2_3);
            }
        }

        public SolidColorBrush InterruptState2_4
        {
            get { return _interruptState2_4; }
            set
            {
                _interruptState2_4 = value;
                RaisePropertyChanged(() => InterruptState2_4);
            }
        }

        public SolidColorBrush InterruptState2_5
        {
            get { return _interruptState2_5; }
            set
            {
                _interruptState2_5 = value;
                RaisePropertyChanged(() => InterruptState2_5);
            }
        }

        public SolidColorBrush InterruptState2_6
        {
            get { return _interruptState2_6; }
            set
            {
                _interruptState2_6 = value;
                RaisePropertyChanged(() => InterruptState2_6);
            }
        }

        public SolidColorBrush InterruptState2_7
        {
            get { return _interruptState2_7; }
            set
            {
                _interruptState2_7 = value;
                RaisePropertyChanged(() => InterruptState2_7);
            }
        }

        public SolidColorBrush InterruptState2_8
        {
            get { return _interruptState2_8; }
            set
            {
                _interruptState2_8 = value;
                RaisePropertyChanged(() => InterruptState2_8);
            }
        }

        public SolidColorBrush InterruptState2_9
        {
            get { return _interruptState2_9; }
            set
            {
                _interruptState2_9 = value;
                RaisePropertyChanged(() => InterruptState2_9);
            }
        }

        /// <summary>
        /// Last lamp of register 2; for example bit 10 of register 2 maps to this property and
        /// nothing beyond it exists for that register.
        /// </summary>
        public SolidColorBrush InterruptState2_10
        {
            get { return _interruptState2_10; }
            set
            {
                _interruptState2_10 = value;
                RaisePropertyChanged(() => InterruptState2_10);
            }
        }

        /// <summary>
        /// Register 3 has only five lamps, bits 0 to 4, so a bit above 4 of that register has no
        /// property here.
        /// </summary>
        public SolidColorBrush InterruptState3_0
        {
            get { return _interruptState3_0; }
            set
            {
                _interruptState3_0 = value;
                RaisePropertyChanged(() => InterruptState3_0);
            }
        }

        public SolidColorBrush InterruptState3_1
        {
            get { return _interruptState3_1; }
            set
            {
                _interruptState3_1 = value;
                RaisePropertyChanged(() => InterruptState3_1);
            }
        }

        public SolidColorBrush InterruptState3_2
        {
            get { return _interruptState3_2; }
            set
            {
                _interruptState3_2 = value;
                RaisePropertyChanged(() => InterruptState3_2);
            }
        }

        public SolidColorBrush InterruptState3_3
        {
            get { return _interruptState3_3; }
            set
            {
                _interruptState3_3 = value;
                RaisePropertyChanged(() => InterruptState3_3);
            }
        }

        /// <summary>
        /// Highest lamp of register 3; the DBIST lamps follow.
        /// </summary>
        public SolidColorBrush InterruptState3_4
        {
            get { return _interruptState3_4; }
            set
            {
                _interruptState3_4 = value;
                RaisePropertyChanged(() => InterruptState3_4);
            }
        }

        /// <summary>
        /// The DBIST lamps use the same bit-number suffix, from DBISTsts_0 up to DBISTsts_8.
        /// </summary>
        public SolidColorBrush DBISTsts_0
        {
            get { return _dBISTsts_0; }
            set
            {
                _dBISTsts_0 = value;
                RaisePropertyChanged(() => DBISTsts_0);
            }
        }

        public SolidColorBrush DBISTsts_1
        {
            get { return _dBISTsts_1; }
            set
            {
                _dBISTsts_1 = value;
                RaisePropertyChanged(() => DBISTsts_1);
            }
        }

        public SolidColorBrush DBISTsts_2
        {
            get { return _dBISTsts_2; }
            set
            {
                _dBISTsts_2 = value;
                RaisePropertyChanged(() => DBISTsts_2);
            }
        }

        public SolidColorBrush DBISTsts_3
        {
            get { return _dBISTsts_3; }
            set
            {
                _dBISTsts_3 = value;
                RaisePropertyChanged(() => DBISTsts_3);
            }
        }

        public SolidColorBrush DBISTsts_4
        {
            get { return _dBISTsts_4; }
            set
            {
                _dBISTsts_4 = value;
                RaisePropertyChanged(() => DBISTsts_4);
            }
        }

        public SolidColorBrush DBISTsts_5
        {
            get { return _dBISTsts_5; }
            set
            {
                _dBISTsts_5 = value;
                RaisePropertyChanged(() => DBISTsts_5);
            }
        }

        public SolidColorBrush DBISTsts_6
        {
            get { return _dBISTsts_6; }
            set
            {
                _dBISTsts_6 = value;
                RaisePropertyChanged(() => DBISTsts_6);
            }
        }

        public SolidColorBrush DBISTsts_7
        {
            get { return _dBISTsts_7; }
            set
            {
                _dBISTsts_7 = value;
                RaisePropertyChanged(() => DBISTsts_7);
            }
        }

        /// <summary>
        /// Last of the 36 lamps; adding a lamp needs a field, a property and its own lambda in the
        /// setter.
        /// </summary>
        public SolidColorBrush DBISTsts_8
        {
            get { return _dBISTsts_8; }
            set
            {
                _dBISTsts_8 = value;
                // Each lambda must name the property its setter belongs to; a block copied from a
                // neighbour and left unchanged would notify the neighbouring lamp, and the view
                // would keep showing the old colour of this one.
                RaisePropertyChanged(() => DBISTsts_8);
            }
        }
        #endregion properties
    }
}
