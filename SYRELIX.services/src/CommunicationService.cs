/*
 * Drives the evaluation communication boards through one EVKComm instance and one FirmwareUpdate
 * instance. GetActiveDevices merges three library discovery lists with bootloader serial ports
 * that come from the registry and are confirmed through WMI. It then hands each newly seen device
 * to AutoIdentifyDevice, which parses the board's version string, checks it against the
 * SupportedBoards table, may start a firmware update on a BackgroundWorker, and picks a chip
 * profile for IdentifyDevice. Connect opens the selected board and loads that profile, and the
 * I2C, SPI, ADC, cJTAG and quadrature wrappers then pass calls to the library. The update workers
 * share flags across threads: _firmwareUpdateInProgress keeps a progress poller running, while
 * _fwareUpdateEnabled, _bootLoaderBusy and _discoveredBootladedBoard decide whether a bootloader
 * worker may start.
 */
using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Management;
using Device = SYRELIX.domain.Device;
using BoardType = SYRELIX.domain.Enums.BoardType;
using FWUpdate;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Board.Comm;
using System.IO.Ports;

namespace SYRELIX.services
{
    /// <summary>
    /// Connection and update state here has no synchronization other than the locks on _evkComm.
    /// The flags below are therefore read and written by callers, by the background workers and by
    /// the finalizer.
    /// </summary>
    public class CommunicationService : ICommunicationService
    {

        #region fields

        /// <summary>
        /// The injected services are assigned once in the constructor, and being readonly they
        /// cannot be replaced afterwards.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly IMessageService _messageService;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IXmlReaderService _xmlReaderService;
        private readonly IManager _manager;
        /// <summary>
        /// Created in the constructor. It carries every board call and is also the lock object for
        /// the wrappers that take a lock.
        /// </summary>
        private readonly EVKComm _evkComm;
        private readonly ILicenseValidationService _licenseValidationService;
        /// <summary>
        /// Performs the flashing and reports the progress that the checker workers poll. If its
        /// constructor throws, the constructor's catch shuts the application down.
        /// </summary>
        private readonly FirmwareUpdate _firmwareUpdate;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Runs a regular update that AutoIdentifyDevice starts with an object[] holding the target
        /// Board and Device. RunWorkerAsync throws InvalidOperationException while a
        /// BackgroundWorker is still busy, so each worker can carry one update at a time.
        /// </summary>
        BackgroundWorker firmwareUpdater;
        /// <summary>
        /// Each checker is paired with one update worker: the first with firmwareUpdater, the
        /// second with BootloaderUnsticker and the third with BootloaderUnsticker2.
        /// </summary>
        BackgroundWorker firmwareUpdateChecker;
        BackgroundWorker firmwareUpdateChecker2;
        BackgroundWorker firmwareUpdateChecker3;
        /// <summary>
        /// The first flashes a .cyacd image onto a board discovered as a HID bootloader. The second
        /// flashes a .mot image onto a board discovered as a serial bootloader.
        /// </summary>
        BackgroundWorker BootloaderUnsticker;
        BackgroundWorker BootloaderUnsticker2;
        /// <summary>
        /// Filled once in the constructor. Every lookup matches on product name and hardware
        /// Version, and FW is the newest version this program offers for that pair.
        /// </summary>
        Board[] SupportedBoards;
        bool _IsConnected = false;
        /// <summary>
        /// This is the loop condition of the checker workers. Each update worker sets it before it
        /// starts its checker, and each completion handler clears it, which ends the polling.
        /// </summary>
        public bool _firmwareUpdateInProgress = false;
        bool _readyToClose = false;
        /// <summary>
        /// Set when UpdateFirmware has switched a board into bootloader mode, and cleared by the
        /// completion handlers. While it is set, AutoIdentifyDevice starts no bootloader worker and
        /// skips its firmware-version prompts.
        /// </summary>
        bool _fwareUpdateEnabled = false;
        bool _calibrationWizardIsOpen = false;
        Device _connectedDevice = null;
        /// <summary>
        /// Resolved once when the type is initialized. The folder setting is joined to the file
        /// name with no separator, so it must end with one for the file to lie inside it. For
        /// example, a value of ".\Profiles\" yields ".\Profiles\IPS2200_I2C_SPI.xml" before
        /// Path.GetFullPath makes it absolute.
        /// </summary>
        static string IPS2200 = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "IPS2200_I2C_SPI.xml");
        static string IPS2550 = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "IPS2550_I2C.xml");
        static string RAA2P2551 = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "RAA2P2551_I2C.xml");
        static string RAA2P2551_B0 = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "RAA2P2551_I2C_B0.xml");
        static string RAA2P2551_cJTAG = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "RAA2P2551_cJTAG.xml");
        static string RAA2P2551_B0_cJTAG = Path.GetFullPath(Properties.Settings.Default.ProfilesFolder + "RAA2P2551_cJTAG_B0.xml");
        string[] paths1;
       
        /// <summary>
        /// Each GetActiveDevices pass sets it when WMI lists a serial port with the bootloader
        /// VID/PID. GetHardwareVersion and BootloaderUnsticker_RunWorkerCompleted2 clear it, and
        /// AutoIdentifyDevice starts BootloaderUnsticker2 only while it is true.
        /// </summary>
        bool _discoveredBootladedBoard = false;
        /// <summary>
        /// Set when the user cancels a bootloader prompt. Only the BootloaderIsBusy setter clears
        /// it again, and until then discovery starts neither bootloader worker.
        /// </summary>
        bool _bootLoaderBusy = false;
        bool _hwVersionReady = false;

        /// <summary>
        /// Holds the candidates of the current discovery pass. After reconciliation it keeps only
        /// the devices that are new and still need identification.
        /// </summary>
        private List<Device> _activeDeviceList = new List<Device>();
        /// <summary>
        /// Holds the devices returned by GetActiveDevices. A device stays from its first pass until
        /// a pass no longer finds its Id or ForgetDevices replaces the list.
        /// </summary>
        private List<Device> _currentDevices;
        private uint _productRevision;
        private string commDbgFileName = "CommDebug.txt";
        /// <summary>
        /// ExecuteSingleCommand writes it and GetResponseOfSingleCommand reads it. A response read
        /// therefore targets the address of the last command sent, or 0 if no command has been sent
        /// yet.
        /// </summary>
        private byte _commandAddress;

        #endregion  

        #region construct
        /// <summary>
        /// Stores the services and builds the supported-board table, then creates the library
        /// objects and wires each worker to its handlers. The workers are wired once here and
        /// reused for every later run.
        /// </summary>
        public CommunicationService(ILocalizationService localizationService, ILoggerService loggerService,
            IEventAggregator eventAggregator, IMessageService messageService, IBoardMemoryService boardMemoryService,
            IXmlReaderService xmlReaderService, IDialogService dialogService, LicenseValidationService licenseValidationService,
            IManager manager, ISettingsService settingsService)
        {
            // Every injected dependency goes through Watcher.AssertNotNull before any field is
            // assigned.
            Watcher.AssertNotNull(() => localizationService, () => loggerService, () => loggerService, () => eventAggregator, () => messageService,
                                  () => boardMemoryService, () => xmlReaderService, () => dialogService, () => licenseValidationService, () => manager, () => settingsService);

            _localizationService = localizationService;
            _loggerService = loggerService;
            _eventAggregator = eventAggregator;
            _messageService = messageService;
            _boardMemoryService = boardMemoryService;
            _xmlReaderService = xmlReaderService;
            _dialogService = dialogService;
            _licenseValidationService = licenseValidationService;
            _manager = manager;
            _settingsService = settingsService;

            // Because the list starts empty, the first GetActiveDevices pass treats every
            // discovered device as new and identifies it.
            _currentDevices = new List<Device>();

            // Each entry maps product and hardware revision to the latest firmware and its image.
            // Lookups match on both, so each product/HW pair should appear only once.
            SupportedBoards = new Board[]{
                new Board("IPS251", new Version(6, 0, 0), new Version(6, 3, 0), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2551_HW_6.0_V6.3.0.mot")),
                new Board("IPS251", new Version(5, 0, 0), new Version(6, 3, 0), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2551_HW_5.0_V6.3.0.mot")),

                new Board("IPS25x", new Version(6, 0, 0), new Version(6, 3, 1), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2550_HW_6.0_V6.3.1.mot")),
                new Board("IPS25x", new Version(5, 0, 0), new Version(6, 3, 1), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2550_HW_5.0_V6.3.1.mot")),
                new Board("IPS25x", new Version(4, 0, 0), new Version(6, 3, 1), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2550_HW_4.0_V6.3.1.mot")),

                new Board("IPS22x", new Version(4, 0, 0), new Version(5, 0, 0), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2X00_RX66T_2200_HW_4.0_V5.0.0.mot")),
                new Board("IPS22X", new Version(2, 2, 0), new Version(2, 5, 0), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2200_hw_2_2_0.cyacd")),
                
                new Board("IPS25X", new Version(2, 2, 0), new Version(3, 4, 5), Path.GetFullPath(Properties.Settings.Default.FirmwareFolder + "IPS2550_hw_2_2_0.cyacd")),
            };
            
            // Creating FirmwareUpdate and EVKComm is the step that depends on the external
            // libraries. Any exception in this block, including one while wiring the workers, ends
            // in the catch below.
            try
            {
                _firmwareUpdate = new FirmwareUpdate();
                _evkComm = new EVKComm();
                firmwareUpdater = new System.ComponentModel.BackgroundWorker();
                firmwareUpdater.DoWork += new System.ComponentModel.DoWorkEventHandler(firmwareUpdater_DoWork);
                firmwareUpdater.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(firmwareUpdater_Completed);
                // The checker workers have no completion handler. Each one ends when its loop sees
                // _firmwareUpdateInProgress turn false.
                firmwareUpdateChecker = new System.ComponentModel.BackgroundWorker();
                firmwareUpdateChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(fwUpdateChecker_DoWork);

                firmwareUpdateChecker2 = new System.ComponentModel.BackgroundWorker();
                firmwareUpdateChecker2.DoWork += new System.ComponentModel.DoWorkEventHandler(fwUpdateChecker_DoWork2);

                firmwareUpdateChecker3 = new System.ComponentModel.BackgroundWorker();
                firmwareUpdateChecker3.DoWork += new System.ComponentModel.DoWorkEventHandler(fwUpdateChecker_DoWork3);

                BootloaderUnsticker = new System.ComponentModel.BackgroundWorker();
                BootloaderUnsticker.DoWork += new System.ComponentModel.DoWorkEventHandler(BootloaderUnsticker_DoWork);
                BootloaderUnsticker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BootloaderUnsticker_RunWorkerCompleted);
                BootloaderUnsticker2 = new System.ComponentModel.BackgroundWorker();
                BootloaderUnsticker2.DoWork += new System.ComponentModel.DoWorkEventHandler(BootloaderUnsticker_DoWork2);
                BootloaderUnsticker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BootloaderUnsticker_RunWorkerCompleted2);
            }
            catch (Exception ex)
            {
                _messageService.ShowInformation("Could not initialize the communication module!\nCheck for missing dll files.", SeverityEnum.Critical, true);
                // The exception text is written to the error log destination after the user has
                // been told.
                _loggerService.LogData(ex.ToString() + ex.StackTrace.ToString(), null, Enums.LogDestination.Error, null);
                // Without the comm library the service cannot work, so the application shuts down.
                // (Called through a delegate so the constructor names no WPF type: Mono, which has
                // no WPF, could not compile the constructor otherwise.)
                ((Action)(() => Application.Current.Shutdown()))();
            }
        }
        #endregion
        /// <summary>
        /// Runs when BootloaderUnsticker_DoWork finishes. Clearing _firmwareUpdateInProgress stops
        /// firmwareUpdateChecker2, and clearing _fwareUpdateEnabled lets discovery start a
        /// bootloader worker again. The published "100" is the final progress value after the last
        /// polled one.
        /// </summary>
        private void BootloaderUnsticker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _firmwareUpdateInProgress = false;
            _fwareUpdateEnabled = false;
            _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish("100");


            // Unboxing e.Result assumes DoWork always set it. An uncaught exception in the worker
            // leaves it null.
            if ((bool)e.Result == false)
            {
                _loggerService.LogData("Firmware update failed!", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update failed!", "Error", Enums.DialogMessageBoxButton.Ok);
            }
            else
            {
                _loggerService.LogData("Firmware update complete", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update Complete!", "Success", Enums.DialogMessageBoxButton.Ok);
            }
            // The closing pair of FirmwareUpdateCompletedEvent notices follows the same timing as
            // in firmwareUpdater_Completed.
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);

        }
        /// <summary>
        /// Completion handler for BootloaderUnsticker_DoWork2. It follows the same sequence as
        /// BootloaderUnsticker_RunWorkerCompleted, with firmwareUpdateChecker3 as the poller that
        /// stops.
        /// </summary>
        private void BootloaderUnsticker_RunWorkerCompleted2(object sender, RunWorkerCompletedEventArgs e)
        {
            // The serial bootloader flag is cleared so discovery must see the port again before
            // BootloaderUnsticker2 can run once more.
            _discoveredBootladedBoard = false;
            _firmwareUpdateInProgress = false;
            _fwareUpdateEnabled = false;
            _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish("100");


            // A worker that threw (the hardware version read failed) leaves no result and counts
            // as failed.
            if (e.Error != null || (bool)e.Result == false)
            {
                _loggerService.LogData("Firmware update failed!", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update failed!", "Error", Enums.DialogMessageBoxButton.Ok);
            }
            else
            {
                _loggerService.LogData("Firmware update complete", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update Complete!", "Success", Enums.DialogMessageBoxButton.Ok);
            }
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);

        }

        /// <summary>
        /// Returns "FW:x.y/HW:a.b/n" built from the board's MBus version reply. It returns "Error"
        /// when EnableBootloader fails, when no bootloader port is listed, or when the firmware
        /// major is below 203. Exceptions from opening the port or from MBus are not caught here
        /// and reach the caller.
        /// </summary>
        public string GetHardwareVersion() {

            //---------Get HardWare Version----------------
            byte boardAddress = 1;

            // The board must be put into bootloader mode before it appears as the serial device
            // queried below. The one-second pause lets it re-enumerate.
            if (!EnableBootloader()) return "Error";
    
            // Clearing the flag closes AutoIdentifyDevice's serial-bootloader path until a later
            // discovery pass sees the port again.
            _discoveredBootladedBoard = false;
            System.Threading.Thread.Sleep(1000);

            ushort FWVersion;
            ushort HWVersion;
            ushort ResVersion;
            // One SerialPort object serves every attempt. Close on a port that is not open has no
            // effect, so the Close calls on paths that never opened it change nothing.
            SerialPort serialPort = new SerialPort();
            serialPort.Close();
           
            // The VID and PID are passed as text to be matched against registry device keys.
            List<string> comPortList = FirmwareUpdate.ComPortNames("045B", "C0DE");
             
            if (comPortList != null && comPortList.Count > 0) {
                int i = 0;
                // Only the first matching port is ever tried, because every branch inside this
                // loop returns.
                while (i < comPortList.Count) {
                    MBus MBusCommunication = new MBus();
             
                    // Get com port name
                    serialPort.PortName = comPortList[i];

                    // Setup COM parameter
                    serialPort.BaudRate = 115200;
                    serialPort.DataBits = 8;
                    serialPort.Parity = Parity.None;
                    serialPort.StopBits = StopBits.One;

                    // Open com port
                    serialPort.Open();

                    // This command is written and the port closed before MBus takes over the same
                    // port.
                    serialPort.Write("epm6af5\r");

                    serialPort.Close();

                    MBusCommunication.Init(serialPort);

                    // Board address 1, set at the top of the method, is used both for this query
                    // and for the reset below.
                    tVersions comPortVersion = MBusCommunication.GetVersions(boardAddress);

                    // Firmware major numbers of 203 and above carry the packed version layout. The
                    // displayed major is the value minus 200, so 203 shows as 3.
                    if (comPortVersion.FW.Maj >= 203)
                    {
                        // HW.Maj and HW.Min are packed into 16 bits: bits 15-9 are the hardware
                        // number, bits 8-4 the major and bits 3-0 the minor. Example: Maj=0x0C,
                        // Min=0x50 gives 0x0C50, which is HW 6, major 5, minor 0, shown as
                        // "HW:5.0/6".
                        ushort tempVersion = (ushort)((comPortVersion.HW.Maj << 8) | (comPortVersion.HW.Min));
                        HWVersion = (ushort)((tempVersion & 0xFE00) >> 9);
                        FWVersion = (ushort)((tempVersion & 0x01F0) >> 4);
                        ResVersion = (ushort)(tempVersion & 0x000F);
                       
                        // Worked example: FW.Maj 206 and FW.Min 3 with HW bytes 0x0C and 0x50 give
                        // "FW:6.3/HW:5.0/6". ProcessHwString turns that into FW 6.3, HW 5.0 and
                        // product "6", and BootloaderUnsticker_DoWork2 then picks the HW 5.0
                        // image. The packed hardware number ends up in the last segment, while the
                        // "HW:" field carries the major and minor.
                        var version = "FW:" + (comPortVersion.FW.Maj - 200) + "." + comPortVersion.FW.Min
                                            + "/HW:" + FWVersion + "." + ResVersion + "/" + HWVersion;

                        // The reset is sent only on this successful path, after the reply has been
                        // read.
                        MBusCommunication.ResetBoard(boardAddress);
                        serialPort.Close();


                        return version;
                    }
                    
                    serialPort.Close();

                    // Below major 203 the reply lacks the packed layout, so "Error" is returned
                    // without resetting the board.
                    return "Error";
                }
                serialPort.Close();
                return "Error";
            }
            serialPort.Close();

            return "Error";
            
        }
        
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum for device keys named VID_xxxx&amp;PID_yyyy,
        /// matched without regard to case, and collects each instance's PortName. The list can
        /// contain stale entries for devices that are no longer attached.
        /// </summary>
        public static List<string> ComPortNames(String VID, String PID)
        {
            // The keys are opened through OpenSubKey without write access, so the walk never
            // changes the registry.
            RegistryKey rk1 = Registry.LocalMachine;
            RegistryKey rk2 = rk1.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            // The '.' matches any single character, which covers the '&' separator.
            Regex regex = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            List<string> comports = new List<string>();
            // Three levels are walked: enumerator keys under Enum, device keys whose names match
            // the regex, and the instance keys below those. For example, with VID "045B" and PID
            // "C0DE" a device key named "VID_045B&PID_C0DE" matches, and each of its instance keys
            // adds one port name.
            foreach (String s3 in rk2.GetSubKeyNames())
            {
                RegistryKey rk3 = rk2.OpenSubKey(s3);
                foreach (String s in rk3.GetSubKeyNames())
                {
                    if (regex.Match(s).Success)
                    {
                        RegistryKey rk4 = rk3.OpenSubKey(s);
                        foreach (String s2 in rk4.GetSubKeyNames())
                        {
                            RegistryKey rk5 = rk4.OpenSubKey(s2);
                            RegistryKey rk6 = rk5.OpenSubKey("Device Parameters");
                            // Each matching instance is expected to have a Device Parameters
                            // subkey. GetValue gives null when PortName is missing, and that null
                            // is added to the list as it is.
                            comports.Add((string)rk6.GetValue("PortName"));
                        }
                    }
                }
            }
            return comports;
        }
       
        /// <summary>
        /// Started by AutoIdentifyDevice for a board discovered as a HID bootloader. The result is
        /// true only when the user confirmed and the final flash code equals
        /// FirmwareUpdate.Success.
        /// </summary>
        private void BootloaderUnsticker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The flag is set before the checker starts, so the checker's loop does not end on its
            // first test.
            _firmwareUpdateInProgress = true;
            firmwareUpdateChecker2.RunWorkerAsync();


            int attempts = 8;
            int result = 0;

            // This fixed relative path is resolved against the process's current directory, not
            // the FirmwareFolder setting that SupportedBoards uses.
            string file = @".\Firmware\IPS2550_hw_2_2_0.cyacd";
            // This name appears only in the confirmation dialog text.
            string filename = "IPS2550_hw_2_2_0d";

            try
            {
                var confirmationResult = _dialogService.ShowMessageBox("Bootloader detected.\nDefault firmware for this GUI, " + filename +
                            " will be installed.\n\nIt could take a minute.", "Firmware Update", Enums.DialogMessageBoxButton.OkCancel);
                if (confirmationResult == Enums.DialogMessageBoxResult.Ok)
                {
                    result = _firmwareUpdate.UpdateFirmware(file, "000000000000");
                }
                else if (confirmationResult == Enums.DialogMessageBoxResult.Cancel)
                {
                    // Cancel marks the bootloader as busy, so AutoIdentifyDevice stops offering
                    // this update, and the zero attempt count makes the result false.
                    _bootLoaderBusy = true;
                    attempts = 0;
                }
                else
                {
                    // Any other dialog answer is handled like the exception path below: result 6
                    // and no flash.
                    result = 6;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                result = 6;
                e.Result = false;
            }

            // Return code 2 is retried. The pre-decrement allows at most 7 more tries, and
            // attempts reaching 0 marks failure. Cancel also sets attempts to 0, so a cancelled
            // update reports as failed.
            while (result == FirmwareUpdate.BootloaderNotFound && --attempts > 0)
            {
                result = _firmwareUpdate.UpdateFirmware(@".\Firmware\IPS2550_hw_2_2_0.cyacd", "000000000000");
            }

            // Worked example: the first call and the first retry return
            // FirmwareUpdate.BootloaderNotFound, and the second retry returns
            // FirmwareUpdate.Success. Attempts goes from 8 to 7 to 6, the loop ends, and e.Result
            // becomes true.
            if (attempts <= 0)
            {
                e.Result = false;
                return;
            }
            else
            {
                e.Result = result == FirmwareUpdate.Success;
            }
        }

        /// <summary>
        /// Started by AutoIdentifyDevice for a board discovered as a serial bootloader. Unlike
        /// BootloaderUnsticker_DoWork, it first reads the hardware version to choose among the HW
        /// 4.0, 5.0 and 6.0 .mot images.
        /// </summary>
        private void BootloaderUnsticker_DoWork2(object sender, DoWorkEventArgs e)
        {
            _firmwareUpdateInProgress = true;
            firmwareUpdateChecker3.RunWorkerAsync();


            int attempts = 8;
            int result = 0;

            
            var file = "";
            var fileName = "";

            string HWversion = "";

            Board boardID = new Board();

            // This runs on the worker thread before the dialog appears. GetHardwareVersion enables
            // the bootloader and talks to the serial port, and an exception from it or from
            // ProcessHwString ends the worker with e.Error set.
            HWversion = GetHardwareVersion();

            boardID = ProcessHwString(HWversion);
            
            //read proper mot file
            if(boardID.HW.ToString() == "6.0")
            {
                file = @".\Firmware\IPS2X00_RX66T_2550_HW_6.0_V6.3.1.mot";
                fileName = "IPS2X00_RX66T_2550_HW_6.0_V6.3.1";
            }
            else if (boardID.HW.ToString() == "5.0")
            {
                file = @".\Firmware\IPS2X00_RX66T_2550_HW_5.0_V6.3.1.mot";
                fileName = "IPS2X00_RX66T_2550_HW_5.0_V6.3.1";
            }
            else if (boardID.HW.ToString() == "4.0")
            {
                file = @".\Firmware\IPS2X00_RX66T_2550_HW_4.0_V6.3.1.mot";
                fileName = "IPS2X00_RX66T_2550_HW_4.0_V6.3.1.mot";
            }
           
            // If no revision matched, file and fileName are still empty, and both the dialog and
            // the flash go ahead with them.
            try
            {
                var confirmationResult = _dialogService.ShowMessageBox("Bootloader detected.\nDefault firmware for this GUI, " + fileName +
                            " will be installed.\n\nIt could take a minute.", "Firmware Update", Enums.DialogMessageBoxButton.OkCancel);
                if (confirmationResult == Enums.DialogMessageBoxResult.Ok)
                {
                    // .mot images go to UpdateFirmware_2, which takes only the path.
                    result = _firmwareUpdate.UpdateFirmware_2(file);
                }
                else if (confirmationResult == Enums.DialogMessageBoxResult.Cancel)
                {
                    _bootLoaderBusy = true;
                    attempts = 0;
                }
                else
                {
                    result = 6;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                result = 6;
                e.Result = false;
            }

            // Retries flash the image chosen above.
            while (result == FirmwareUpdate.BootloaderNotFound && --attempts > 0)
            {
                result = _firmwareUpdate.UpdateFirmware_2(file);
            }

            if (attempts <= 0)
            {
                e.Result = false;
                return;
            }
            else
            {
                e.Result = result == FirmwareUpdate.Success;
            }
        }

        /// <summary>
        /// Conditional compilation
        /// Only in debug mode
        /// </summary>
        /// <param name="data"></param>
        [Conditional("DEBUG")]
        public void LogCommDbg(string data)
        {
        }
        /// <summary>
        /// Enables the bootloader over a short connection, waits one second, flashes filepath and
        /// returns the updater's code. firmwareUpdater_DoWork calls it once per attempt, so every
        /// retry repeats the bootloader switch and the pause.
        /// </summary>
        public int UpdateFirmware(String filepath, string devicePath = "")
        {
               
              
            _loggerService.LogData("Firmware Update - " + filepath, null, Enums.LogDestination.Normal);
            // An empty devicePath means use SelectedDevice, or the default connection when that is
            // not a HID board. The bootloader is enabled inside a short connection, then the board
            // is given one second to re-enumerate before flashing.
            if (devicePath == "")
            {
                if (SelectedDevice != null && (SelectedDevice.Type == BoardType.EVKHidDevice || SelectedDevice.Type == BoardType.EVKHidDevice2))
                {
                    if (_evkComm.BeginConnection(SelectedDevice.Id))
                    {
                                               
                        if (EnableBootloader())
                        {
                            _fwareUpdateEnabled = true;
                        }
                        
                        _evkComm.EndConnection();
                    }

                }
                else
                {
                    _evkComm.BeginConnection("");
                    if (EnableBootloader())
                    {
                        _fwareUpdateEnabled = true;
                    }    
                    _evkComm.EndConnection();
                }
            }
            else
            {
                // If this connection cannot be opened, the bootloader is not enabled, yet the
                // method still waits and flashes.
                if (_evkComm.BeginConnection(devicePath))
                {
                    if (EnableBootloader())
                    {
                        _fwareUpdateEnabled = true;
                    }                

                    _evkComm.EndConnection();
                }
            }

            System.Threading.Thread.Sleep(1000);

                int updateReturnVal;

                // The updater is chosen by extension substring: .mot files go to UpdateFirmware_2,
                // .cyacd files to UpdateFirmware. Any other path returns 5 without flashing.
                if (filepath.Contains("mot"))
                {
                    updateReturnVal = _firmwareUpdate.UpdateFirmware_2(filepath);
                _loggerService.LogData("Firmware Update result: " + updateReturnVal, null, Enums.LogDestination.Normal);
                return updateReturnVal;
                }

                

                if (filepath.Contains("cyacd"))
                {
                    // The preset 5 is what gets logged and returned when UpdateFirmware throws.
                    updateReturnVal = 5;
                    try
                    {
                        updateReturnVal = _firmwareUpdate.UpdateFirmware(filepath, "000000000000");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                _loggerService.LogData("Firmware Update result: " + updateReturnVal, null, Enums.LogDestination.Normal);
                return updateReturnVal;
                }

            return 5;          
        }

        private void firmwareUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            _firmwareUpdateInProgress = true;
            firmwareUpdateChecker.RunWorkerAsync();//check progress

            // The argument is the object[] built in AutoIdentifyDevice: the target Board first,
            // then the Device whose Id selects the connection.
            object[] parameters = e.Argument as object[];
            Board board = parameters[0] as Board;
            Device device = parameters[1] as Device;
            
            int attempts = 8;
            int result = 0;

            try
            {
                // UpdateFirmware does its own bootloader switch, so this worker only adds the
                // retry loop around it.
                result = UpdateFirmware(board.FirmwareFile, device.Id);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                result = 6;
                e.Result = false;
            }
            
            // This uses the same retry rule as the bootloader workers: code 2 is retried up to 7
            // more times, and running out of attempts counts as failure.
            while (result == FirmwareUpdate.BootloaderNotFound && --attempts > 0)
            {
                result = UpdateFirmware(board.FirmwareFile, device.Id);
            }

            // Only return code 0 counts as success, so an exception (6) or any other failure
            // code reports a failed update.
            if(attempts <= 0)
            {
                e.Result = false;
                return;
            }
            e.Result = result == FirmwareUpdate.Success;
        }

        private void fwUpdateChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Progress is polled every 30 ms until a completion handler clears
            // _firmwareUpdateInProgress. A final "100" is then published from the completion
            // handler.
            while (_firmwareUpdateInProgress == true)
            {
                // Rounding away from zero turns a progress of 12.5 into "13" and 12.4 into "12"
                // before it is published.
                var result = Math.Round(GetFirmwareUpdateProgress(),0,MidpointRounding.AwayFromZero);
                _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish(result.ToString());
                System.Threading.Thread.Sleep(30);          
            }
        }
        /// <summary>
        /// This is the same polling loop, run by firmwareUpdateChecker2 for BootloaderUnsticker.
        /// </summary>
        private void fwUpdateChecker_DoWork2(object sender, DoWorkEventArgs e)
        {
            while (_firmwareUpdateInProgress == true)
            {
                var result = Math.Round(GetFirmwareUpdateProgress(), 0, MidpointRounding.AwayFromZero);
                _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish(result.ToString());
                System.Threading.Thread.Sleep(30);
            }
        }

        /// <summary>
        /// This is the same polling loop, run by firmwareUpdateChecker3 for BootloaderUnsticker2.
        /// </summary>
        private void fwUpdateChecker_DoWork3(object sender, DoWorkEventArgs e)
        {
            while (_firmwareUpdateInProgress == true)
            {
                var result = Math.Round(GetFirmwareUpdateProgress(), 0, MidpointRounding.AwayFromZero);
                _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish(result.ToString());
                System.Threading.Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Completion handler of firmwareUpdater. It stops the checker, publishes the final "100",
        /// reports the outcome in a dialog and the log, then sends the completion notices.
        /// </summary>
        private void firmwareUpdater_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _firmwareUpdateInProgress = false;
            _fwareUpdateEnabled = false;
            System.Threading.Thread.Sleep(50);
            _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish("100");


            // e.Result is unboxed here, so a worker that threw without setting it would fail at
            // this point.
            if ((bool)e.Result == false)
            {
                _loggerService.LogData("Firmware update failed!", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update failed!", "Error", Enums.DialogMessageBoxButton.Ok);
            }
            else
            {
                _loggerService.LogData("Firmware update complete", null, Enums.LogDestination.Normal);
                _dialogService.ShowMessageBox("Firmware update Complete!", "Success", Enums.DialogMessageBoxButton.Ok);
            }            
            // FirmwareUpdateCompletedEvent is published twice with pauses in between. Subscribers
            // therefore have to tolerate repeated notices.
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);
            System.Threading.Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Publish(true);

        }

        /// <summary>
        /// The checker workers call this without a lock while the flash runs on an update worker.
        /// </summary>
        public double GetFirmwareUpdateProgress()
        {
            return _firmwareUpdate.GetProgress();
        }

        /// <summary>
        /// The log line shows each enum by name and numeric value. The library's result is returned
        /// unchanged.
        /// </summary>
        public bool PowerChannel(Channels eCH, ePOWER_STATES onoff, bool powerIC = true)
        {            
            bool returnVal = false;
            _loggerService.LogData("Device " + eCH.ToString() + "(" + (int)eCH + ") | Power state: " + onoff.ToString() + "(" + (int)onoff + ")", null, Enums.LogDestination.Normal);
            // Board calls are serialized on the EVKComm instance so UI and background workers do
            // not interleave commands. The cJTAG and quadrature calls below do not take this lock.
            lock (_evkComm)
            {
                returnVal = _evkComm.PowerChannel(eCH, onoff, powerIC);
            }
            return returnVal;
        }

        public bool SelectChannelInterface(Channels channel, byte interfaceSelector)
        {
            bool returnVal = false;
            // The byte is cast to CommInterfaces only for the log. A value with no named member
            // prints as its number.
            _loggerService.LogData("Channel select: " + channel.ToString() + "(" + (int)channel + ") | Interface select: " + ((CommInterfaces)interfaceSelector).ToString() + "(" + interfaceSelector + ")", null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                returnVal = _evkComm.SelectChannelInterface(channel, interfaceSelector);
            }
            return returnVal;
        }

        public bool cJTAG_EnterTestMode()
        {
            _loggerService.LogData("Enter cJTAG Test Mode", null, Enums.LogDestination.Normal);
            return _evkComm.cJTAG_EnterTestMode();
        }

        public bool cJTAG_ExitTestMode()
        {
            // Leaving test mode is logged as "Device Reset".
            _loggerService.LogData("Device Reset", null, Enums.LogDestination.Normal);
            return _evkComm.cJTAG_ExitTestMode();
        }

        public bool cJTAG_CheckTestMode()
        {
            _loggerService.LogData("Check test mode", null, Enums.LogDestination.Normal);
            return _evkComm.cJTAG_CheckTestMode();
        }

        public ushort cJTAG_Read(bool nvm, byte address, out int status)
        {
            // The read comes before the log line so the reply can be shown. The status comes
            // straight from the library.
            ushort returnVal = _evkComm.cJTAG_Read(nvm, address, out status);
            _loggerService.LogData("cJTAG Read; Memory: " + (nvm ? "NVM" : "SRB/SFR") + " | Register Address: " + address.ToString("X2") + " | Reply: " + returnVal.ToString("X4"), null, Enums.LogDestination.Normal);
            return returnVal;
        }

        public bool cJTAG_Write(bool nvm, byte address, ushort data)
        {
            // The write is logged before it is sent, so the log line appears even when the write
            // fails.
            _loggerService.LogData("cJTAG Write; Memory: " + (nvm ? "NVM" : "SRB/SFR") + " | Register Address: " + address.ToString("X2") + " | Data " + data.ToString("X4"), null, Enums.LogDestination.Normal);
            return _evkComm.cJTAG_Write(nvm, address, data);
        }

        /// <summary>
        /// Logs a localized message and asks the library to switch the board into bootloader mode.
        /// UpdateFirmware calls it inside a BeginConnection/EndConnection pair, while
        /// GetHardwareVersion opens no connection itself.
        /// </summary>
        public bool EnableBootloader()
        {
            _loggerService.LogData(_localizationService.GetResourceString("Enable Bootloader"), null, Enums.LogDestination.Normal);
            return _evkComm.EnableBootloader();
        }

        public bool I2C_Open(int speed, bool isAnalog, byte i2cAddress)
        {
            bool returnVal = false;
            // The analog text is added only when isAnalog is true, and speed is cast to I2C_SPEEDS
            // only for the log.
            string analogOut = isAnalog ? "Analog Mode at address:" + i2cAddress.ToString() : "";
            _loggerService.LogData("I2C Open(" + i2cAddress.ToString() + ") | Speed: " + ((I2C_SPEEDS)speed).ToString() + "(" + speed + ")" + analogOut + " | AnalogMode: " + isAnalog.ToString(), null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                returnVal = _evkComm.I2C_Open(speed, isAnalog, i2cAddress);
            }
            return returnVal;
        }

        public bool I2C_IsOpenOK()
        {
            // Waits 10 ms before the status query, which runs without the lock.
            System.Threading.Thread.Sleep(10);
            return _evkComm.I2C_IsOpenOK(); 
        }

        public bool I2C_Write(byte address, byte[] data, bool noStop)
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.I2C_Write(address, data, noStop);
            }
            return returnVal;
        }

        public byte[] I2C_Read(byte address, byte byteCount, out int status)
        {
            byte[] returnVal;
            lock (_evkComm)
            {
                // Always passes true as the library's third argument, which
                // GetResponseOfSingleCommand lets its caller choose.
                returnVal = _evkComm.I2C_Read(address, byteCount, true, out status);
            }
            return returnVal;
        }

        public bool I2C_Close()
        {
            bool returnVal = false;
            _loggerService.LogData("I2C Close", null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                returnVal = _evkComm.I2C_Close();
            }
            return returnVal;
        }

        /// <summary>
        /// Sends a console command as ASCII text over I2C to the chip of the connected module.
        /// Returns "OK" when the chip acknowledged the write, otherwise the error text. Commands of
        /// more than 54 characters are refused.
        /// </summary>
        public string ExecuteSingleCommand(string command)
        {
            if (!IsConnected || _connectedDevice == null)
                return "Error: no device connected";

            // Encoding.ASCII replaces any non-ASCII character with '?', so such text is sent
            // altered rather than refused.
            byte[] data = Encoding.ASCII.GetBytes(command);
            if (data.Length == 0 || data.Length > 54)
                return "Error: a command holds 1 to 54 characters";

            // Module 0 uses the first configured address, and any other module value uses the
            // second.
            _commandAddress = _connectedDevice.Module == 0 ? _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress
                                                           : _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
            _loggerService.LogData("Command: " + command, null, Enums.LogDestination.Normal);

            // The bus result maps to fixed strings. The chip's own answer is read separately
            // through GetResponseOfSingleCommand.
            return I2C_Write(_commandAddress, data, false) ? "OK" : "Error: command not acknowledged by the device";
        }

        /// <summary>
        /// Reads the chip's answer to the last command: its text up to the first zero byte, which
        /// starts with ACK (0x06) or NAK (0x15). A failed bus read gives an empty string.
        /// </summary>
        public string GetResponseOfSingleCommand(bool repeatedStart)
        {
            int status;
            byte[] reply;
            lock (_evkComm)
            {
                // Reads a fixed 63 bytes from the address of the last command.
                reply = _evkComm.I2C_Read(_commandAddress, 63, repeatedStart, out status);
            }
            if (status != 0)
                return "";

            // Example: a reply starting 0x06, 'O', 'K', 0x00 gives length 3, so the string is ACK
            // followed by "OK". A reply with no zero byte is converted whole.
            int length = Array.IndexOf(reply, (byte)0);
            string response = Encoding.ASCII.GetString(reply, 0, length < 0 ? reply.Length : length);
            _loggerService.LogData("Response: " + response, null, Enums.LogDestination.Normal);
            return response;
        }

        /// <summary>
        /// The EVKIT HID link has no SENT receiver, so no SENT frames can be returned over it; the
        /// list is empty.
        /// </summary>
        public List<SentBlock> GetSentData(int count)
        {
            // A new empty list is returned on every call, and count is not used.
            return new List<SentBlock>();
        }

        public bool IPS_SPI_Open(int speed, byte dataOrder, byte clockPolarity, byte clockPhase)
        {
            bool returnVal = false;
            // Only the speed is logged. Data order, clock polarity and clock phase go to the
            // library without being logged.
            _loggerService.LogData("IPS_SPI Open; Speed: " + speed.ToString(), null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                returnVal = _evkComm.IPS_SPI_Open(speed, dataOrder, clockPolarity, clockPhase);
            }
            return returnVal;
        }
        public bool IPS_SPI_Write(byte u8Addr, byte byteCount, byte[] data)
        {
            bool returnVal = false;
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            message.Append("IPS_SPI Write; SlaveAddress: ");
            message.Append(u8Addr.ToString("X2"));
            message.Append(" | ByteCount: ");
            // The logged count and bytes skip data[0], which is not shown as payload. Example:
            // data of 4 bytes logs ByteCount 3.
            message.Append((data.Length - 1).ToString());
            message.Append(" | Data: ");
            for (int dataCounter = 1; dataCounter < data.Length; dataCounter++)
            {
                message.Append(data[dataCounter].ToString("X2"));
                message.Append(" ");
            }
            _loggerService.LogData(message.ToString(), null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                // byteCount is passed unchanged and does not depend on the data.Length used in the
                // log.
                returnVal = _evkComm.IPS_SPI_Write(u8Addr, byteCount, data);
            }
            return returnVal;
        }

        public byte[] IPS_SPI_Read(byte u8Addr, byte byteCount, out int status)
        {
            byte[] returnVal;
            lock (_evkComm)
            {
                // The status is not checked before the reply is logged.
                returnVal = _evkComm.IPS_SPI_Read(u8Addr, byteCount, out status);
            }
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            message.Append("IPS_SPI Read; SlaveAddress: ");
            message.Append(u8Addr.ToString("X2"));
            message.Append(" | ByteCount: ");
            message.Append(byteCount.ToString());
            message.Append(" | Reply: ");
            // Logging indexes the reply up to byteCount, so a shorter reply array throws here
            // after the transfer has already happened.
            for (int dataCounter = 0; dataCounter < byteCount; dataCounter++)
            {
                message.Append(returnVal[dataCounter].ToString("X2"));
                message.Append(" ");
            }
            _loggerService.LogData(message.ToString(), null, Enums.LogDestination.Normal);
            return returnVal;
        }

        public bool IPS_SPI_Close()
        {
            bool returnVal = false;
            _loggerService.LogData("IPS_SPI Close", null, Enums.LogDestination.Normal);
            lock (_evkComm)
            {
                returnVal = _evkComm.IPS_SPI_Close();
            }
            return returnVal;
        }

        /// <summary>
        /// Each ADC and DIFF_ADC wrapper below holds the lock for one library call and returns its
        /// result unchanged.
        /// </summary>
        public bool ADC_Open(bool DualMode = false, bool TriggerMode = false, bool IsSingleEnded = false)
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Open(DualMode, TriggerMode, IsSingleEnded);
            }
            return returnVal;
        }

        public bool ADC_Close()
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Close();
            }
            return returnVal;
        }

        public int[] ADC_Read()
        {
            int[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Read();
            }
            return returnVal;
        }

        public bool ADC_Record_1sec()
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Record_1sec();
            }
            return returnVal;
        }
  
        public bool ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode)
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_TriggerSet(samplerate, samples, triggerMode);
            }
            return returnVal;
        }

        public Int16[] ADC_Read_RecSIN(int samples = 10000)
        {
            Int16[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Read_RecSIN(samples);
            }
            return returnVal;
        }

        public Int16[] ADC_Read_RecCOS(int samples = 10000)
        {
            Int16[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Read_RecCOS(samples);
            }
            return returnVal;
        }

        /// <summary>
        /// The two-dimensional array comes straight from the library, which defines its layout.
        /// </summary>
        public UInt16[,] ADC_Read_ALL(uint samples = 10000)
        {
            UInt16[,] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.ADC_Read_ALL(samples);
            }
            return returnVal;
        }
        public uint ADC_GetSampleIndex()
        {
            uint returnvVal = 0;
            lock (_evkComm)
            {
                returnvVal = _evkComm.ADC_Get_Sample_Num();
            }
            return returnvVal;
        }
        public bool DIFF_ADC_Open(bool DualMode = false, bool TriggerMode = false, bool IsSingleEnded = false)
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Open(DualMode, TriggerMode, IsSingleEnded);
            }
            return returnVal;
        }

        public bool DIFF_ADC_Close()
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Close();
            }
            return returnVal;
        }

        public int[] DIFF_ADC_Read()
        {
            int[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Read();
            }
            return returnVal;
        }

        public bool DIFF_ADC_Record_1sec()
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Record_1sec();
            }
            return returnVal;
        }

        public bool DIFF_ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode)
        {
            bool returnVal = false;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_TriggerSet(samplerate, samples, triggerMode);
            }
            return returnVal;
        }

        public Int16[] DIFF_ADC_Read_RecSIN(int samples = 10000)
        {
            Int16[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Read_RecSIN(samples);
            }
            return returnVal;
        }

        public Int16[] DIFF_ADC_Read_RecCOS(int samples = 10000)
        {
            Int16[] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Read_RecCOS(samples);
            }
            return returnVal;
        }

        public UInt16[,] DIFF_ADC_Read_ALL(uint samples = 10000)
        {
            UInt16[,] returnVal;
            lock (_evkComm)
            {
                returnVal = _evkComm.DIFF_ADC_Read_ALL(samples);
            }
            return returnVal;
        }

        public uint DIFF_ADC_GetSampleIndex()
        {
            uint returnvVal = 0;
            lock (_evkComm)
            {
                returnvVal = _evkComm.DIFF_ADC_Get_Sample_Num();
            }
            return returnvVal;
        }

        /// <summary>
        /// The quadrature decoder wrappers call the library directly and log nothing.
        /// </summary>
        public bool QuadDecoder_Open(byte PulsesPerRotation)
        {
            return _evkComm.QuadDecoder_Open(PulsesPerRotation);
        }
        public bool QuadDecoder_Close()
        {
            return _evkComm.QuadDecoder_Close();
        }

        public Int16 QuadDecoder_GetCount()
        {
            return _evkComm.QuadDecoder_GetCount();
        }

        public int QuadDecoder_GetAngle()
        {
            return _evkComm.QuadDecoder_GetAngle();
        }

        /// <summary>
        /// The setter is public, so a caller can change the flag without touching the board.
        /// Connect refuses to run while it reads true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
            }
        }

        /// <summary>
        /// Set by callers. Connect, Disconnect, UpdateFirmware, GetDefaultFWPath and
        /// ProductRevision read it, and Connect stores a copy rather than this reference.
        /// </summary>
        public Device SelectedDevice { get; set; }

        /// <summary>
        /// Null whenever no connection exists. ExecuteSingleCommand and ProductRevision depend on
        /// it.
        /// </summary>
        public Device ConnectedDevice
        {
            get
            {
                return _connectedDevice;
            }
        }

        /// <summary>
        /// Setting this to false from outside also ends any running checker loop.
        /// </summary>
        public bool FirmwareUpdateInProgress
        {
            get
            {
                return _firmwareUpdateInProgress;
            }
            set
            {
                _firmwareUpdateInProgress = value;
            }
        }        
        public bool FirmwareUpdateEnabled
        {
            get
            {
                return _fwareUpdateEnabled;
            }
            set
            {
                _fwareUpdateEnabled = value;
            }
        }

        public bool CalibrationWizardIsOpen
        {
            get
            {
                return _calibrationWizardIsOpen;
            }
            set
            {
                _calibrationWizardIsOpen = value;
            }
        }

        public bool ReadyToClose
        {
            get
            {
                return _readyToClose;
            }
            set
            {
                _readyToClose = value;
            }
        }

        /// <summary>
        /// This setter is the only way to clear the busy flag set when a bootloader prompt is
        /// cancelled.
        /// </summary>
        public bool BootloaderIsBusy
        {
            get
            {
                return _bootLoaderBusy;
            }
            set
            {
                _bootLoaderBusy = value;
            }
        }

        public bool IsAnyDeviceSelected()
        {

            if (SelectedDevice != null)
            {
                return true;
            }

            return false;
        }

        public bool Connect()
        {
            // One response object carries every failure report, each tagged with "Connect" as its
            // source.
            ResponseInformation response = new ResponseInformation();

            response.MessageSource = "Connect";

            // A second connect is refused. Only HID board types are accepted.
            if (IsConnected == true || SelectedDevice == null)
                return false;

            if (SelectedDevice.Type == BoardType.EVKHidDevice || SelectedDevice.Type == BoardType.EVKHidDevice2)
            {
             
                if(!_evkComm.BeginConnection(SelectedDevice.Id))
                {
                    IsConnected = false;
                    response.ErrorMessage = _localizationService.GetResourceString("CommunicationService.ConnectionFailed");
                    _messageService.ProcessResponse(response);
                    return false;
                }
            }
            else
            {            
                IsConnected = false;
                response.ErrorMessage = _localizationService.GetResourceString("CommunicationService.ConnectionFailed");
                _messageService.ProcessResponse(response);
                return false;
            }

            // The connection counts as established only after the chip XML loads. On failure the
            // board connection opened above is left open.
            if (!_boardMemoryService.ReadTextFile(SelectedDevice.XmlDescription))
            {
                IsConnected = false;
                response.ErrorMessage = _localizationService.GetResourceString("CommunicationService.ConnectionFailed");              
                _messageService.ProcessResponse(response);
                _messageService.ShowInformation("Could not read the chip xml description", SeverityEnum.Critical);
                return false;
            }
            else
            {
                // A copy of SelectedDevice is stored, so later changes to SelectedDevice do not
                // alter the connected device.
                _connectedDevice = new Device(SelectedDevice);
                IsConnected = true;
                string returnText = _localizationService.GetResourceString("FunctionViewPresenter.Response.ConnectionEstablished");
                // Both events are published after IsConnected and _connectedDevice are set, so
                // handlers that query the service see the new connection.
                _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish(returnText);
                _eventAggregator.GetEvent<EstablishConnectionEvent>().Publish("");
            }
            return true;
        }

        public bool Disconnect()
        {
            // EndConnection is called only when both a selected and a connected device exist and
            // the selected one is a HID board type.
            if (SelectedDevice != null && _connectedDevice != null)
            {
                if (SelectedDevice.Type == BoardType.EVKHidDevice || SelectedDevice.Type == BoardType.EVKHidDevice2)
                {
                    try
                    {
                        _evkComm.EndConnection();
                    }
                    catch
                    {

                    }
                }
            }

            IsConnected = false;
            _connectedDevice = null;

            // The localized disconnect message is framed by dash lines in the log.
            _loggerService.WriteDashes();
            _loggerService.LogData(_localizationService.GetResourceString("CommunicationService.Disconnect.DeviceIsDisconnected"), null, Enums.LogDestination.Normal);
            _loggerService.WriteDashes();

            // Disconnect always reports success and marks the service ready to close.
            // EndConnection errors are swallowed so shutdown can continue.
            _readyToClose = true;
            return true;
        }

        /// <summary>
        /// Bootloader entries start an update worker and return. Other boards are asked for their
        /// version string, checked against SupportedBoards and offered an update when needed, then
        /// given the profile that matches the session's device name. Returns true only when a
        /// bootloader worker was started or IdentifyDevice accepts that profile.
        /// </summary>
        public bool AutoIdentifyDevice(Device device)
        {
            Board board;
            string selectedProduct = "";
            // Clearing this first means a device that returns true through a bootloader path
            // carries an empty description.
            device.XmlDescription = "";
            // While any device is connected, identification stops here before touching the board.
            if (_connectedDevice != null)
                return false;

            try
            {
                // These names are the FriendlyIds that GetActiveDevices assigns. The second
                // differs from the first only by its trailing space.
                if (device.FriendlyId.Equals("EVKCommBoard"))
                {
                   selectedProduct = _settingsService.CurrentSettings.SessionSettings.DeviceName;
                }
                else if (device.FriendlyId.Equals("EVKCommBoard "))
                {
                    selectedProduct = _settingsService.CurrentSettings.SessionSettings.DeviceName;
                }
                else if (device.FriendlyId.Equals("EVKCommBoard Bootload"))
                {
                    // The bootloader worker starts only when no update is enabled and the user has
                    // not cancelled earlier. _bootLoaderBusy is set on Cancel, which stops the
                    // dialog from coming back on every discovery pass.
                    if (_fwareUpdateEnabled == false && _bootLoaderBusy == false)
                    {   
                        BootloaderUnsticker.RunWorkerAsync();
                        selectedProduct = _settingsService.CurrentSettings.SessionSettings.DeviceName;
                        return true;
                    }
                }
                else if (device.FriendlyId.Equals("EVKCommBoard Bootload BIG"))
                {
                    // This path also needs GetActiveDevices to have found a serial port with the
                    // bootloader VID/PID during the current pass.
                    if (_fwareUpdateEnabled == false && _discoveredBootladedBoard == true && _bootLoaderBusy == false)
                    {
                        BootloaderUnsticker2.RunWorkerAsync();
                        selectedProduct = _settingsService.CurrentSettings.SessionSettings.DeviceName;
                        return true;
                    }


                }

                // A bootloader entry whose start conditions are not met falls through to the
                // ordinary identification below.
                _loggerService.LogData("Attempting to auto-identify device...", null, Enums.LogDestination.Normal);


                // The connection is held only long enough to read the version string and is closed
                // before parsing.
                if (_evkComm.BeginConnection(device.Id) == false)
                {
                    _loggerService.LogData("Device auto-identification failed - can't connect to the device", null, Enums.LogDestination.Normal);
                    return false;
                }


                string fwString = _evkComm.GetVersion();
                _evkComm.EndConnection();

                // ProcessFwString throws on a string without a usable FW field, and the catch
                // below turns that into false.
                board = ProcessFwString(fwString);

               device.FirmwareVersion = board.FW.ToString();
                device.HardwareVersion = board.HW.ToString();
                // The product the board reports replaces the placeholder name given at discovery.
                device.Name = board.Product;

                _loggerService.LogData("HW: " + board.HW.ToString(), null, Enums.LogDestination.Normal);
                _loggerService.LogData("FW: " + board.FW.ToString(), null, Enums.LogDestination.Normal);
                _loggerService.LogData("Product: " + board.Product, null, Enums.LogDestination.Normal);

                // Product names are compared without regard to case, since the table holds both
                // "IPS25x" and "IPS25X". HW must match exactly, so a Version(5, 0) would not equal
                // Version(5, 0, 0).
                if (SupportedBoards.FirstOrDefault(b => b.Product.ToUpper() == board.Product.ToUpper() &&
                                                   b.HW == board.HW) == null)
                {
                    _loggerService.LogData("Device auto-identification failed - product: " + board.Product + " and HW rev: " + board.HW + " is not supported by this software", null, Enums.LogDestination.Normal);
                    return false;
                }

                // All version checks are skipped while an update has switched a board into
                // bootloader mode.
                if (_fwareUpdateEnabled == false)
                {
                    // selectedProduct comes from the session settings, but board.Product is
                    // upper-cased before the comparison, so the setting must be upper case to
                    // count as a match.
                    if (board.Product.ToUpper() != selectedProduct)
                    {
                        //FW803: product selected from GUI and product returned by the commboard don't match
                        Board board_ = SupportedBoards.FirstOrDefault(b => b.Product.ToUpper() == selectedProduct.ToUpper() &&
                                                   b.HW == board.HW);
                        // board_ is the table entry for the selected product at the board's
                        // hardware revision, and its image is the one offered. Example: a board
                        // reporting IPS251 at HW 6.0.0, with IPS25X selected, is offered the
                        // IPS25x HW 6.0 image.
                        if (board_ != null)
                        {
                            //FW803: active device will be unresponsive if this check is not made and FW of
                            //communication board needs to be updated
                            if (_licenseValidationService.GetCurrentLicenseHash() != _licenseValidationService.GenerateLicenseHash())
                                return false;
                            //End of check

                            _loggerService.LogData("Product: " + board.Product + " is not matching the selected GUI product (" + selectedProduct + "), performing FW update!", null, Enums.LogDestination.Normal);
                                object[] parms = new object[2] { board_, device };
                                
                                // Only the file name after the last backslash is shown, for
                                // example "IPS2X00_RX66T_2550_HW_6.0_V6.3.1.mot".
                                string subString = board_.FirmwareFile.Substring(board_.FirmwareFile.ToString().LastIndexOf("\\") + 1);
                                var confirmationResult = _dialogService.ShowMessageBox("The firmware of the communication board is not matching the selected product " + selectedProduct +
                                    ".\n\nWould you like to update it to:\n" + subString + "?\n\nIt could take a minute.",
                                    "Firmware Update", Enums.DialogMessageBoxButton.YesNo);
                                if (confirmationResult == Enums.DialogMessageBoxResult.Yes)
                                {
                                    // An empty FirmwareUpdateEvent is published before the worker
                                    // starts.
                                    _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish("");
                                    // The worker runs asynchronously, so this method goes on to
                                    // the version check and the profile choice without waiting for
                                    // the flash.
                                    firmwareUpdater.RunWorkerAsync(parms);
                                }                      
                        }
                        else
                        {//FW803: active device will be unresponsive if this check is not made and FW of
                         //communication board needs to be updated
                            return false;
                        }
                   
                    }

                    //FW803: this should execute only if the update document corresponds to this
                    //board product
                    var currentBoard = SupportedBoards.FirstOrDefault(b => b.Product.ToUpper() == board.Product.ToUpper() &&
                                                   b.HW == board.HW);

                    // currentBoard cannot be null here, because the supported-board check above
                    // used the same predicate and returned otherwise. Versions compare component
                    // by component: a board at 6.3.0 against a table entry of 6.3.1 counts as
                    // older and is offered the update.
                    if (board.FW < currentBoard.FW)
                    {
                        var confirmationResult = _dialogService.ShowMessageBox("The current firmware version of the communication board is outdated.\n\nCurrent version: " + board.FW +
                                "\nLatest version: " + currentBoard.FW + "\n\nWould you like to update it to " + currentBoard.FW + "?\n\nIt could take a minute.",
                                "Firmware Update", Enums.DialogMessageBoxButton.YesNo);
                        if (confirmationResult == Enums.DialogMessageBoxResult.Yes)
                        {
                            //FW803
                            if (_licenseValidationService.GetCurrentLicenseHash() != _licenseValidationService.GenerateLicenseHash())
                                return false;
                            //End of check

                            _eventAggregator.GetEvent<FirmwareUpdateEvent>().Publish("");
                            _loggerService.LogData("FW: " + board.FW +
                                                " is older than the most recent FW version reported by GUI for this board (" + currentBoard.FW + "), performing FW update!", null, Enums.LogDestination.Normal);
                            object[] parms = new object[2] { currentBoard, device };
                            firmwareUpdater.RunWorkerAsync(parms);
                        }
                    }
                }

                // Only three product names map to a profile. Any other setting leaves
                // XmlDescription empty, and IdentifyDevice then fails.
                if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                {
                    // The profile follows the product chosen in the session settings, not the
                    // product the board reported.
                    device.XmlDescription = IPS2200;
                }
                else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                {
                    device.XmlDescription = IPS2550;
                }
                else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                {
                    device.XmlDescription = RAA2P2551;
                }

                // Passing false suppresses ActiveDevicesChangedEvent for this identification.
                if(IdentifyDevice(device, false) == false)
                {
                    device.XmlDescription = "";
                    _loggerService.LogData("Device auto-identification failed - cannot identify with profile file", null, Enums.LogDestination.Normal);
                    return false;
                }

                _loggerService.LogData("Device identified as " + device.XmlDescription, null, Enums.LogDestination.Normal);
                return true;
            }
            catch
            {
                // Any exception in the steps above, including one from the parsers, gives false.
                _loggerService.LogData("Device auto-identification failed - exception", null, Enums.LogDestination.Normal);
                return false;
            }
        }
        
        /// <summary>
        /// Setting the revision switches the profile for RAA2P2551. 16 (0x10) selects the B0 file
        /// and 0 selects the base file, both for I2C and for cJTAG. A connected device is required,
        /// since ConnectedDevice is dereferenced.
        /// </summary>
        public uint ProductRevision
        {
            get { return _productRevision; }
            set
            {
                _productRevision = value;
                // Communication is the interface list IdentifyDevice read from the profile.
                // List.Contains needs an exact element, so "I2C" must be listed on its own, and
                // I2C is tested first, so a device listing both interfaces gets the I2C profiles.
                if(ConnectedDevice.Communication.Contains("I2C"))
                {
                    if (SelectedDevice.Name == "RAA2P2551" && value == 16)
                    {
                        // The new profile goes to SelectedDevice, not to the connected copy, so it
                        // takes effect when Connect next loads SelectedDevice.XmlDescription.
                        // Revisions other than 0 and 16 are only stored.
                        SelectedDevice.XmlDescription = RAA2P2551_B0;
                    }
                    if (SelectedDevice.Name == "RAA2P2551" && value == 0)
                    {
                        SelectedDevice.XmlDescription = RAA2P2551;
                    }
                }
                else if (ConnectedDevice.Communication.Contains("cJTAG"))
                {
                    if (SelectedDevice.Name == "RAA2P2551" && value == 0x10)
                    {
                        SelectedDevice.XmlDescription = RAA2P2551_B0_cJTAG;
                    }
                    if (SelectedDevice.Name == "RAA2P2551" && value == 0x0)
                    {
                        SelectedDevice.XmlDescription = RAA2P2551_cJTAG;
                    }

                }
            }
        }

        /// <summary>
        /// Splits a "/"-separated version string into product, hardware and firmware versions.
        /// Worked example: "ID:7/HW:6.0.0/FW:6.3.1/IPS25x" gives product ID "7", HW "6.0.0", FW
        /// "6.3.1" and product "IPS25x". Since 6.3.1 is at least 6.3.0 and the ID is "7", HW
        /// becomes 6.0.0, which matches a SupportedBoards entry.
        /// </summary>
        private Board ProcessFwString(string fwstr)
        {            
            Board board = new Board();                   
            string productID = "";
            string devicename = "";
            string HWVersion = "";
            string FWVersion = "";
            string ResVersion = "";
            Version fwAboveVersion = new Version("6.3.0");
            
            if (fwstr != null && fwstr != "")
            {
                if (fwstr.Contains("ID:"))
                {
                    // The last "ID:" is used here, while the HW, RES and FW fields below take the
                    // first occurrence.
                    productID = fwstr.Substring(fwstr.LastIndexOf("ID:") + 3);
                    if (productID.Contains("/"))
                    {
                        productID = productID.Substring(0, productID.IndexOf("/"));
                    }
                }
                if (fwstr.Contains("/"))
                {
                    // The product is the last segment. When that segment is itself an FW or SW
                    // field, the product becomes "unknown".
                    devicename = fwstr.Substring(fwstr.LastIndexOf("/") + 1);
                    if (devicename.ToUpper().Contains("FW:") || devicename.ToUpper().Contains("SW:"))
                    {
                        devicename = "unknown";
                    }
                }
                if (fwstr.ToUpper().Contains("HW:"))
                {
                    HWVersion = fwstr.Substring(fwstr.IndexOf("HW:") + 3);
                    if (HWVersion.Contains("/"))
                    {
                        HWVersion = HWVersion.Substring(0, HWVersion.IndexOf("/"));
                    }
                }
                if (fwstr.ToUpper().Contains("RES:"))
                {
                    ResVersion = fwstr.Substring(fwstr.IndexOf("RES:") + 4);
                    if (ResVersion.Contains("/"))
                    {
                        ResVersion = ResVersion.Substring(0, ResVersion.IndexOf("/"));
                    }
                }
                if (fwstr.ToUpper().Contains("FW:"))
                {
                    FWVersion = fwstr.Substring(fwstr.IndexOf("FW:") + 3);
                    if (FWVersion.Contains("/"))
                    {
                        FWVersion = FWVersion.Substring(0, FWVersion.IndexOf("/"));
                    }

                }
            }

            // The firmware string decides the layout: from 6.3.0 upward the hardware revision
            // comes from the HW field only when the product ID is "7", or from the RES field when
            // HW reads "0.0.0". Older strings are taken as they are. If no FW field is present,
            // FWVersion stays empty and this constructor throws, so callers must be ready to
            // catch.
            if(new Version(FWVersion) >= fwAboveVersion)
            {
                board.Product = devicename;
                board.FW = new Version(FWVersion);
                // This is a text comparison, so only the exact string "0.0.0" selects the RES
                // field.
                if(HWVersion!= "0.0.0")
                {
                    if (productID == "7")
                    {
                        board.HW = new Version(HWVersion);
                    }
                    else
                    {
                        // This method leaves board.HW unset on this path, and a dialog asks for
                        // the device to be removed.
                        _dialogService.ShowMessageBox("Device different from IPS2_COMBOARD detected!\n\nPlease remove the device and click OK.", "Wrong commboard!", Enums.DialogMessageBoxButton.OkCancel);
                    }
                }
                else
                {
                    // Example: RES:5 gives HW version 5.0.0, which the supported-board table
                    // compares with Version(5, 0, 0).
                    board.HW = new Version(ResVersion + ".0.0");
                }                
            }

            else
            {
                // Example for an older string: "HW:2.2.0/FW:2.5.0/IPS22X" gives product IPS22X, HW
                // 2.2.0 and FW 2.5.0. That equals its table entry's FW, so no newer-version prompt
                // follows.
                board.Product = devicename;
                board.HW = new Version(HWVersion);
                board.FW = new Version(FWVersion);
            }


                return board;
        }
        /// <summary>
        /// Parses the "FW:x.y/HW:a.b/n" string built by GetHardwareVersion. An "Error" string
        /// leaves the version fields null, and the Version constructor throws.
        /// </summary>
        private Board ProcessHwString(string hwstr)
        {
            Board board = new Board();
            // Slots 0, 3 and 2 receive the FW, HW and product texts.
            string[] versionDecoder = new string[4];
            

            if (hwstr != null && hwstr != "")
            {
                
                if (hwstr.ToUpper().Contains("FW:"))
                {
                    versionDecoder[0] = hwstr.Substring(hwstr.IndexOf("FW:") + 3);
                    if (versionDecoder[0].Contains("/"))
                    {
                        versionDecoder[0] = versionDecoder[0].Substring(0, versionDecoder[0].IndexOf("/"));
                    }

                }
                if (hwstr.ToUpper().Contains("HW:"))
                {
                    versionDecoder[3] = hwstr.Substring(hwstr.IndexOf("HW:") + 3);
                    if (versionDecoder[3].Contains("/"))
                    {
                        versionDecoder[3] = versionDecoder[3].Substring(0, versionDecoder[3].IndexOf("/"));
                    }
                }

                if (hwstr.Contains("/"))
                {
                    versionDecoder[2] = hwstr.Substring(hwstr.LastIndexOf("/") + 1);
                    if (versionDecoder[2].ToUpper().Contains("FW:") || versionDecoder[2].ToUpper().Contains("SW:"))
                    {
                        versionDecoder[2] = "unknown";
                    }
                }
            }
            // For GetHardwareVersion output, the last segment is the packed hardware number, so
            // the product becomes a number such as "6".
            board.Product = versionDecoder[2];
            board.HW = new Version(versionDecoder[3]);
            board.FW = new Version(versionDecoder[0]);


            return board;
        }
        /// <summary>
        /// Returns -1 for an unsupported board or any error, 1 when the firmware is older than the
        /// table entry, and 0 otherwise.
        /// </summary>
        private int CheckForFirmwareUpdate(Board board)
        {
            try
            {
                string name = _settingsService.CurrentSettings.SessionSettings.DeviceName;
                
                // Product names are compared with case here, unlike in AutoIdentifyDevice, so
                // "IPS25X" matches only the upper-case table entry. Example: IPS25X at HW 2.2.0
                // with FW 3.4.0, against the table's 3.4.5, returns 1.
                var validProductAndVersion = SupportedBoards.FirstOrDefault(b => b.Product == board.Product && b.HW == board.HW);
                if (validProductAndVersion == null)
                    return -1;
                else
                {
                    if (board.FW < validProductAndVersion.FW)
                        return 1;
                }
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Loads the XML profile named by device.XmlDescription and fills the device's name,
        /// interface list and module fields from its Chip root.
        /// </summary>
        public bool IdentifyDevice(Device device, bool triggerUpdateEvent = true)
        {
            XElement chipDescription;
            List<string> commInterfacesList = new List<string>();
               
                        
            try
            {
                if (device.XmlDescription == null || device.XmlDescription == "")
                    return false;

                XDocument deviceDescription = _xmlReaderService.GetXml(device.XmlDescription);

                if (deviceDescription == null)
                    return false;

                // Element("Chip") on the document gives the root only when the root is named Chip.
                // Otherwise it gives null, and the next access throws into the catch.
                chipDescription = deviceDescription.Element("Chip");

                // Every Interface under every Communication element adds its "n" value in document
                // order, and duplicates are kept.
                foreach (var comm in chipDescription.Descendants("Communication"))
                {
                    foreach (var interfaces in comm.Descendants("Interface"))
                    {
                        commInterfacesList.Add(interfaces.Attribute("n").Value);
                    }
                }

                // Name and Communication are set before "dual" is read, so a failure there returns
                // false with both already changed.
                device.Name = chipDescription.Attribute("n").Value;
                device.Communication = commInterfacesList;

                // The chip element needs "n" and "dual" attributes. A missing one throws and is
                // reported as false.
                if (Convert.ToBoolean(chipDescription.Attribute("dual").Value) == true)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case, and other text
                    // throws. IsDual is only ever set to true here and is never reset.
                    device.IsDual = true;
                    device.Description = "Dual Module";
                }
                else
                {
                    device.Description = "Single Module";
                }

            }
            catch
            {
                return false;
            }

            if (triggerUpdateEvent == true)
            {
                // The event carries only the device Id.
                _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Publish(device.Id);
            }

            return true;
        }

        public void ForgetDevices()
        {
            // Replacing the list makes the next GetActiveDevices pass treat every device as new
            // and identify it again.
            _currentDevices = new List<Device>();
        }

        public IEnumerable<Device> GetActiveDevices()
        {            
            string[] devIds = new string[] {"" };




            // Three discovery kinds are merged into one id list, with indexes 0, 1 and 2 selecting
            // the board families.
            devIds = _evkComm.DiscoverDevices(0);


            string[] _devIdsCypress = _evkComm.DiscoverDevices(1);
            string[] _devIdsComboardFTDI = _evkComm.DiscoverDevices(2);


            // These registry port names for the bootloader VID/PID are appended below only when
            // WMI confirms the port.
            List<string> comPortList = FirmwareUpdate.ComPortNames("045B", "C0DE");

            //Just for the list to be not NULL when Hardware is not power on.
            string tempString1 = "";
            // WMI confirms the bootloader port is actually present. The registry lookup alone can
            // also list ports of devices that are no longer attached.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_SerialPort");

            // When several ports match, the last one seen is kept, since only its presence is
            // used.
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj["PNPDeviceID"].ToString().Contains(@"VID_045B&PID_C0DE"))
                {
                    tempString1 = queryObj["PNPDeviceID"].ToString();
                }
            }

            if (tempString1.Contains(@"VID_045B&PID_C0DE"))
            {
                _discoveredBootladedBoard = true;
               
            }
            else
            {
                _discoveredBootladedBoard = false;
             
            }

            devIds = devIds.Concat(_devIdsCypress).ToArray();
            devIds = devIds.Concat(_devIdsComboardFTDI).ToArray();

            // The registry port names, such as "COM5", then reach the loop below, where the "COM"
            // test marks them as serial bootloader entries.
            if (_discoveredBootladedBoard == true)
            {
                devIds = devIds.Concat(comPortList).ToArray();
            }
           

            string id;
            string friendlyId;
            BoardType type = BoardType.Undefined;
            foreach (var deviceId in devIds)
            {
                id = deviceId;
                friendlyId = "unknown";
                // The VID/PID substrings are lower case, as reported by the discovery call.
                // SetTempVidPid selects the USB identity the comm library uses next, so the loop
                // order affects which one is left set. type keeps its value from the previous
                // device when nothing matches.
                if(deviceId.Contains("vid_0426&pid_1234"))
                {
                    friendlyId = "EVKCommBoard";
                    type = BoardType.EVKHidDevice;
                    _evkComm.SetTempVidPid(0);
                }
                else if(deviceId.Contains("vid_045b&pid_5678"))
                {
                    friendlyId = "EVKCommBoard ";
                    type = BoardType.EVKHidDevice2;
                    _evkComm.SetTempVidPid(1);
                }
                else if (deviceId.Contains("vid_0426&pid_b71d"))
                {
                    friendlyId = "EVKCommBoard Bootload";
                    type = BoardType.EVKHidDevice;
                    _evkComm.SetTempVidPid(3);
                }
                else if (deviceId.Contains(@"COM"))
                {
                    // Serial port ids make no SetTempVidPid call.
                    friendlyId = "EVKCommBoard Bootload BIG";
                    type = BoardType.EVKHidDevice2;

                }

                // The serial number is taken from index 5 of the info array, so the array must
                // hold at least six entries.
                var devInfo = _evkComm.GetInfo(deviceId);
                
                Device device =
                    new Device
                    {
                        Id = id,
                        FriendlyId = friendlyId,
                        Location = new List<string>(),
                        Module = 0,
                        Name = "unknown",
                        SerialNumber = devInfo[5],
                        FirmwareVersion = "unknown",
                        Type = type,
                        Communication = new List<string>(),
                        Description = "HID Device",
                        Reconnecting = false,
                        XmlDescription = "",
                        IsDual = false
                    };

                // Bootloader entries are added again on every pass even when their Id is already
                // listed. The second name in this check never matches any FriendlyId assigned
                // above.
                if(_activeDeviceList.Find(d => d.Id == device.Id) == null || device.FriendlyId == "EVKCommBoard Bootload BIG" || device.FriendlyId == "EVKCommBoard Bootload Bootload")          
                {
                    // A device whose Id is already in the active list is not added again, except
                    // for serial bootloader entries.
                    _activeDeviceList.Add(device);
                }

            }

            // This reconciles the two lists. Devices still present are dropped from the active
            // list so they are not identified again, and vanished devices are removed from the
            // current list. Only devices that are new in this pass reach AutoIdentifyDevice.
            foreach (Device cd in (_currentDevices.ToList()))
            {
                // Example: A and B are current and only A is discovered. A leaves the active list
                // and B leaves the current list, so nothing is identified and [A] is returned.
                var ad = _activeDeviceList.Find(d => d.Id == cd.Id);
                if (ad != null)
                {
                    _activeDeviceList.Remove(ad);
                }
                else
                {
                    _currentDevices.Remove(cd);
                }
            }

            foreach (var ad in _activeDeviceList)
            {
                // The identification result is ignored. A device that fails still joins the
                // current list and is not tried again until a pass no longer finds it or
                // ForgetDevices is called.
                AutoIdentifyDevice(ad);
                _currentDevices.Add(ad);
            }

            // The live list is returned, so a caller sees later passes change it.
            return _currentDevices;
        }

        public string GetDefaultFWPath()
        {
            Board board;
            string product = "IPS25x";
            // Returns "" while a device is connected, so the board is queried only when no
            // connection is open.
            if (_connectedDevice != null)
                return "";

            try
            {

                // A null SelectedDevice throws here, and the catch turns that into "".
                if (_evkComm.BeginConnection(SelectedDevice.Id) == false)
                {
                    _loggerService.LogData("Device auto-identification failed - can't connect to the device", null, Enums.LogDestination.Normal);
                    return "";
                }

                string fwString = _evkComm.GetVersion();
                _evkComm.EndConnection();

                board = ProcessFwString(fwString);
                // The lookup always uses the IPS25x entries. An unknown HW revision yields null
                // and lands in the catch, returning "".
                return (SupportedBoards.FirstOrDefault(b => b.Product.ToUpper() == product.ToUpper() &&
                                                   b.HW == board.HW)).FirmwareFile;
            }
            catch
            {
                return "";
            }
            
        }

        /// <summary>
        /// Destructor 
        /// Call Disconnect to free unmanaged resources
        /// </summary>
        ~CommunicationService()
        {
            // The finalizer runs on the finalizer thread, and Disconnect also writes to the log
            // from there.
            Disconnect();
        }
    }
}
