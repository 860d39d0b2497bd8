/*
 * Drives a one-step sweep calibration screen. It reads a CSV of measured values, passes them with
 * the user's options to an external calibration library, shows the results in decimal and hex
 * register form, and stores the resulting register words in the board memory model's SWR and
 * EEPROM register sets. A second command writes a default output configuration to the board and
 * verifies each register by reading it back. User options are saved to the shared session settings
 * through the view model's PropertyChanged handler and restored at construction and whenever this
 * view is shown again; a lock flag keeps the restore from being saved back. The device file name
 * loaded in the board memory service decides the allowed output range and which input mode is
 * offered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;


namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Presenter class for Sweep Calibration
    /// </summary>
    public class SweepCalibrationViewPresenter : PresenterDisposibleBase<ISweepCalibrationView, SweepCalibrationViewModel>
    {
        #region members

        /// <summary>
        /// The constructor checks each dependency and stores it here. _boardMemoryService supplies
        /// both the loaded device file name and the SWR and EEPROM register collections this
        /// presenter edits. _zEvkitComm performs the actual register reads and writes on the board.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = null;
        private readonly ICommunicationService _communicationService = null;
        private readonly ILoggerService _loggerService = null;
        private readonly IDialogService _dialogService = null;
        private readonly ILocalizationService _localizationService = null;
        private readonly IManager _manager = null;
        private readonly IBoardMemoryService _boardMemoryService = null;
        private readonly IZEvkitComm _zEvkitComm = null;
        private readonly ICommunicationState _communicationState = null;

        /// <summary>
        /// Holds the numbers parsed by ReadFile. It is cleared at the start of each read and
        /// consumed by ProcessData, so ProcessData relies on a successful ReadFile having just run.
        /// </summary>
        private List<double> SpatialAngleValues;
        /// <summary>
        /// True while restoreLastConfigurationValues pushes saved settings into the view model, so
        /// ViewModel_PropertyChanged ignores those changes instead of writing them straight back
        /// into the settings.
        /// </summary>
        private bool _PropertyChangedLock;

        /// <summary>
        /// Maps a calculation result code to the text shown in the error dialog. Code 1 is what
        /// ProcessData returns when it catches an exception; the negative codes come back from the
        /// calibration library calls. CalculateCommand looks a code up with First, so each code it
        /// can receive needs an entry here.
        /// </summary>
        private readonly KeyValuePair<int, string>[] ErrorMessages = {
			new KeyValuePair<int, string>(1, "Exception occured during the calculation"),
			new KeyValuePair<int, string>(-1, "One or more of the inputs are invalid"),
			new KeyValuePair<int, string>(-2, "The calculated slope is out of range"),
			new KeyValuePair<int, string>(-3, "The calculated offset is out of range"),
			new KeyValuePair<int, string>(-4, "One or more of the calculated correction values are out of range"),
			new KeyValuePair<int, string>(-5, "One or more of the calculated Pos0 values are out of range"),
			new KeyValuePair<int, string>(-6, "One or more of the calculated Pos1 values are out of range"),
			new KeyValuePair<int, string>(-7, "First point can’t be equal to last point"),
			new KeyValuePair<int, string>(-8, "An analog value is less than 5% VDD"),
			new KeyValuePair<int, string>(-9, "An analog value is more than 95% VDD")
		};

        #endregion

        #region constructor

        /// <summary>
        /// Constructor of SweepCalibrationViewPresenter
        /// </summary>
        /// <param name="view"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="communicationService"></param>
        /// <param name="loggerService"></param>
        /// <param name="dialogService"></param>
        /// <param name="localizationService"></param>
        /// <param name="manager"></param>
        /// <param name="boardMemoryService"></param>
        /// <param name="zevkitComm"></param>
        /// <param name="communicationState"></param>
        public SweepCalibrationViewPresenter(ISweepCalibrationView view, IEventAggregator eventAggregator, ICommunicationService communicationService, 
            ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService, IManager manager, 
            IBoardMemoryService boardMemoryService, IZEvkitComm zevkitComm, ICommunicationState communicationState) : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => zevkitComm);
            Watcher.AssertNotNull(() => communicationState);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _manager = manager;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zevkitComm;
            _communicationState = communicationState;

            // Created empty once, so ReadFile can clear and refill the same list on every
            // calculation.
            SpatialAngleValues = new List<double>();

            //Change the RibbonTab to this current Calibration View
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("SweepCalibrationView");

            // Commands are bound before the saved values are restored. The property-change handler
            // is attached only at the end of the constructor, so values restored or clamped during
            // construction are not written back to the session settings.
            ViewModel.LoadFileCommand = new DelegateCommand(LoadFileCommand);
            ViewModel.CalculateCommand = new DelegateCommand(CalculateCommand);
            ViewModel.WriteDefaultConfig = new DelegateCommand<string>(WriteDefaultConfigCommand);
            restoreLastConfigurationValues();

            // Like the restore below, this checks ReadFileName for null before calling
            // ToUpper.
            if (_boardMemoryService.ReadFileName != null && (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5201" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5202"))
            {
                // Device types 1 and 2 (as numbered in ProcessData) limit the output range to
                // 5..95 percent and pull saved limits inside it. For example, a saved OutMin of 2
                // becomes 5 and an OutMax of 98 becomes 95.
                ViewModel.StartPointMin = 5;
                ViewModel.EndPointMax = 95;
                if (ViewModel.OutMin < ViewModel.StartPointMin)
                {
                    ViewModel.OutMin = ViewModel.StartPointMin;
                }
                if (ViewModel.OutMax > ViewModel.EndPointMax)
                {
                    ViewModel.OutMax = ViewModel.EndPointMax;
                }
            }
            else
            {
                // Any other or missing file name allows the full 0..100 percent range and leaves
                // OutMin and OutMax as restored.
                ViewModel.StartPointMin = 0;
                ViewModel.EndPointMax = 100;
            }
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Each later ChangeViewEvent naming this view reloads the current session settings
            // into the view model, so the screen shows the stored options whenever it becomes
            // active.
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(CallibrationTabChangedEventHandler);
        }

        private void CallibrationTabChangedEventHandler(string tab)
        {
            // Only the exact view name published by the constructor triggers a restore; other view
            // changes are ignored.
            if (tab == "SweepCalibrationView")
            {
                restoreLastConfigurationValues();
            }
        }

        /// <summary>
        /// Copies each option the user changes from the view model into the session settings at
        /// once, so the next restore shows the latest choice.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_PropertyChangedLock)
                return;
            // Contains on this single space-separated string is a substring test, so any property
            // name occurring inside it is skipped. StartPointMin and EndPointMax follow the device
            // file name, and SpaSlopeNegative and OutMod360 are stored through their partners
            // SpaSlopePositive and OutModLinear.
            var excludedIds = "StartPointMin EndPointMax SpaSlopeNegative OutMod360 WarningVisibility";
            if (excludedIds.Contains(e.PropertyName))
                return;
            if ((e.PropertyName == " UseAnalogVisibility") || (e.PropertyName == "UsePWMVisibility") || (e.PropertyName == "UseSENTVisibility"))
                return;

            // The settings section is fetched on every change. Property names not listed in the
            // switch, such as the result fields set by ProcessData, fall through without being
            // stored.
            var settings = _manager.Settings.SessionSettings.OneStepCalibrationPresenter;

            switch (e.PropertyName)
            {
                case "FilePath":
                    settings.CsvFilePath = ViewModel.FilePath;
                    break;
                case "ApplyClamps":
                    settings.ApplyClamps = ViewModel.ApplyClamps;
                    break;
                case "SpaSlopePositive":
                    settings.SpaSlopePositive = ViewModel.SpaSlopePositive;
                    break;
                case "Pos0ReverseSlope":
                    settings.Pos0ReverseSlope = ViewModel.Pos0ReverseSlope;
                    break;
                case "OutMin":
                    settings.OutMin = ViewModel.OutMin;
                    break;
                case "OutMax":
                    settings.OutMax = ViewModel.OutMax;
                    break;
                case "OutModLinear":
                    settings.OutModLinear = ViewModel.OutModLinear;
                    break;
                case "UseAnalog":
                    settings.UseAnalog = ViewModel.UseAnalog;
                    break;
                case "UsePWM":
                    settings.UsePWM = ViewModel.UsePWM;
                    break;
                case "UseSENT":
                    settings.UseSENT = ViewModel.UseSENT;
                    break;
                case "Vdd":
                    settings.VDD = ViewModel.Vdd;
                    break;
            }
        }

        /// <summary>
        /// Loads saved options into the view model, then applies device rules based on the loaded
        /// file name. The lock is held throughout, so none of these assignments are saved by
        /// ViewModel_PropertyChanged. Where a device forces an input mode off, the chained
        /// assignments write false into the settings directly, because the handler will not do it.
        /// </summary>
        private void restoreLastConfigurationValues()
        {
            _PropertyChangedLock = true;
            var settings = _manager.Settings.SessionSettings.OneStepCalibrationPresenter;

            ViewModel.FilePath = settings.CsvFilePath;
            ViewModel.ApplyClamps = settings.ApplyClamps;
            ViewModel.Pos0ReverseSlope = settings.Pos0ReverseSlope;
            ViewModel.OutMin = settings.OutMin;
            ViewModel.OutMax = settings.OutMax;

            // Only the positive-slope and linear-output flags are stored. When a stored flag is
            // false, the partner option is selected by setting its own flag to true.
            if (settings.SpaSlopePositive)
                ViewModel.SpaSlopePositive = true;
            else
                ViewModel.SpaSlopeNegative = true;
            if (settings.OutModLinear)
                ViewModel.OutModLinear = true;
            else
                ViewModel.OutMod360 = true;

            if (_boardMemoryService.ReadFileName != null && (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5201" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5202"))
            {
                ViewModel.StartPointMin = 5;
                ViewModel.EndPointMax = 95;
                if (ViewModel.OutMin < ViewModel.StartPointMin)
                {
                    ViewModel.OutMin = ViewModel.StartPointMin;
                }
                if (ViewModel.OutMax > ViewModel.EndPointMax)
                {
                    ViewModel.OutMax = ViewModel.EndPointMax;
                }

                // VDD is restored only for device types 1 and 2; among the calculation calls, only
                // the analog one passes VDD to the library.
                ViewModel.Vdd = settings.VDD;

                // Each device offers one input mode. Type 1 keeps the saved analog choice and
                // forces PWM and SENT off, while type 2 keeps the saved PWM choice and forces the
                // others off. The visibility strings show only the matching option.
                if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5201")
                {
                    ViewModel.UseAnalog = settings.UseAnalog;
                    ViewModel.UsePWM = settings.UsePWM = false;
                    ViewModel.UseSENT = settings.UseSENT = false;
                    ViewModel.UseAnalogVisibility = "Visible";
                    ViewModel.UsePWMVisibility = "Collapsed";
                    ViewModel.UseSENTVisibility = "Collapsed";
                }
                if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5202")
                {
                    ViewModel.UseAnalog = settings.UseAnalog = false;
                    ViewModel.UsePWM = settings.UsePWM;
                    ViewModel.UseSENT = settings.UseSENT = false;
                    ViewModel.UseAnalogVisibility = "Collapsed";
                    ViewModel.UsePWMVisibility = "Visible";
                    ViewModel.UseSENTVisibility = "Collapsed";
                }
            }
            else
            {
                ViewModel.StartPointMin = 0;
                ViewModel.EndPointMax = 100;

                // Type 3 keeps only the saved SENT choice. Any other or missing name turns all
                // three modes off and hides them, so ProcessData falls back to the spatial angle
                // calculation.
                if (_boardMemoryService.ReadFileName != null && _boardMemoryService.ReadFileName.ToUpper() == "ZMID5203")
                {
                    ViewModel.UseAnalog = settings.UseAnalog = false;
                    ViewModel.UsePWM = settings.UsePWM = false;
                    ViewModel.UseSENT = settings.UseSENT;
                    ViewModel.UseAnalogVisibility = "Collapsed";
                    ViewModel.UsePWMVisibility = "Collapsed";
                    ViewModel.UseSENTVisibility = "Visible";
                }
                else
                {
                    ViewModel.UseAnalog = settings.UseAnalog = false;
                    ViewModel.UsePWM = settings.UsePWM = false;
                    ViewModel.UseSENT = settings.UseSENT = false;
                    ViewModel.UseAnalogVisibility = "Collapsed";
                    ViewModel.UsePWMVisibility = "Collapsed";
                    ViewModel.UseSENTVisibility = "Collapsed";
                }
            }

            // Released only after every view-model assignment above, so later user edits are saved
            // again.
            _PropertyChangedLock = false;
        }

        #endregion constructor

        /// <summary>
        /// Detaches the property handler when the presenter is disposed, so later view-model
        /// changes no longer write into the session settings.
        /// </summary>
        protected override void Clean()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Writes a default output configuration for "Linear" or "Modulo360" into both the EEPROM
        /// and SWR register models; any other parameter returns without changes. It then sends the
        /// registers at list positions 0 to 9, except 8, to the board and reads each one back. It
        /// stops at the first error or mismatch, leaving registers already written on the board as
        /// they are.
        /// </summary>
        private void WriteDefaultConfigCommand(string parameter)
        {
            if (parameter == "Linear")
            {
                // Setting both flags explicitly keeps the pair consistent before the register
                // values below are chosen from OutModLinear.
                ViewModel.OutModLinear = true;
                ViewModel.OutMod360 = false;
            }

            else if (parameter == "Modulo360")
            {
                ViewModel.OutModLinear = false;
                ViewModel.OutMod360 = true;
            }
            else
            {
                return;
            }

            // Both memory types must exist in the loaded device file; if either is missing,
            // nothing is changed or written.
            var memEEPROM = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => m.Name == "EEPROM");
            var memSWR = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => m.Name == "SWR");

            if (memEEPROM == null || memSWR == null)
            {
                _dialogService.ShowMessageBox("Write failed", "Error", DialogMessageBoxButton.OK);
                _loggerService.LogData("Failed writing ZALNORIA Output Config", destination: LogDestination.Both);
                _loggerService.LogData("Failed writing ZALNORIA Output Config");
                return;
            }

            // Recomputed for each register: the board address is the memory type's base offset
            // plus the register's Address, sent as uppercase hex text.
            uint WriteOffset = 0;
            uint ReadOffset = 0;

            if (ViewModel.OutModLinear)
            {
                // Register 9 keeps only its fourth character and gets a mode-specific
                // three-character prefix. For example, "1A3F" becomes "010F" in linear mode and
                // "110F" in modulo mode. The current value needs at least four characters for
                // ToCharArray()[3].
                memEEPROM.Registers.First(r => r.Address == 0).Value = "2400";
                memEEPROM.Registers.First(r => r.Address == 9).Value = "010" + memEEPROM.Registers.First(r => r.Address == 9).Value.ToCharArray()[3];
            }
            else
            {
                memEEPROM.Registers.First(r => r.Address == 0).Value = "0000";
                memEEPROM.Registers.First(r => r.Address == 9).Value = "110" + memEEPROM.Registers.First(r => r.Address == 9).Value.ToCharArray()[3];
            }
            // Registers 1 to 7 receive the same default words in either mode.
            memEEPROM.Registers.First(r => r.Address == 1).Value = "0400";
            memEEPROM.Registers.First(r => r.Address == 2).Value = "0000";
            memEEPROM.Registers.First(r => r.Address == 3).Value = "0000";
            memEEPROM.Registers.First(r => r.Address == 4).Value = "0000";
            memEEPROM.Registers.First(r => r.Address == 5).Value = "0000";
            memEEPROM.Registers.First(r => r.Address == 6).Value = "0000";
            memEEPROM.Registers.First(r => r.Address == 7).Value = "0000";

            // SWR receives exactly the values given to EEPROM, so both copies match before
            // anything is sent.
            if (ViewModel.OutModLinear)
            {
                memSWR.Registers.First(r => r.Address == 0).Value = "2400";
                memSWR.Registers.First(r => r.Address == 9).Value = "010" + memSWR.Registers.First(r => r.Address == 9).Value.ToCharArray()[3];
            }
            else
            {
                memSWR.Registers.First(r => r.Address == 0).Value = "0000";
                memSWR.Registers.First(r => r.Address == 9).Value = "110" + memSWR.Registers.First(r => r.Address == 9).Value.ToCharArray()[3];
            }
            memSWR.Registers.First(r => r.Address == 1).Value = "0400";
            memSWR.Registers.First(r => r.Address == 2).Value = "0000";
            memSWR.Registers.First(r => r.Address == 3).Value = "0000";
            memSWR.Registers.First(r => r.Address == 4).Value = "0000";
            memSWR.Registers.First(r => r.Address == 5).Value = "0000";
            memSWR.Registers.First(r => r.Address == 6).Value = "0000";
            memSWR.Registers.First(r => r.Address == 7).Value = "0000";

            // Walks Registers by list position i, not by Address, and skips position 8. At each
            // position, the EEPROM register is written and verified first, then the SWR register.
            for (int i = 0; i < 10; i++)
            {
                if (i == 8)
                    continue;
                // Example: a base write offset of 0x40 and register Address 3 give 67, which is
                // sent as "43".
                WriteOffset = memEEPROM.WriteOffset + memEEPROM.Registers[i].Address;
                ReadOffset = memEEPROM.ReadOffset + memEEPROM.Registers[i].Address;
                _zEvkitComm.WriteRegister(WriteOffset.ToString("X"), memEEPROM.Registers[i].Value);
                string val = (string)_zEvkitComm.ReadRegister(ReadOffset.ToString("X"), "string");
                // A read result containing "Error" or "NACK" counts as no answer from the board,
                // and the command stops before any further register is sent.
                if (val.Contains("Error") || val.Contains("NACK"))
                {
                    _dialogService.ShowMessageBox("Write failed - no feedback!", "Error", DialogMessageBoxButton.OK);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to EEPROM", destination: LogDestination.Both);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to EEPROM");
                    return;
                }
                // The expected value is left-padded to four characters before comparison, so a
                // stored "400" matches a read of "0400".
                string regVal = memEEPROM.Registers[i].Value;
                while (regVal.Length < 4) regVal = "0" + regVal;
                if (val != regVal)
                {
                    _dialogService.ShowMessageBox("Write failed - feedback check not matching!", "Error", DialogMessageBoxButton.OK);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to EEPROM", destination: LogDestination.Both);
                    return;
                }
                else
                {
                    // MemoryValue is updated only after the read-back matches, so it records what
                    // the board has confirmed.
                    memEEPROM.Registers[i].MemoryValue = memEEPROM.Registers[i].Value;
                }

                WriteOffset = memSWR.WriteOffset + memSWR.Registers[i].Address;
                ReadOffset = memSWR.ReadOffset + memSWR.Registers[i].Address;
                _zEvkitComm.WriteRegister(WriteOffset.ToString("X"), memSWR.Registers[i].Value);
                val = (string)_zEvkitComm.ReadRegister(ReadOffset.ToString("X"), "string");
                if (val.Contains("Error") || val.Contains("NACK"))
                {
                    _dialogService.ShowMessageBox("Write failed - no feedback!", "Error", DialogMessageBoxButton.OK);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to SWR", destination: LogDestination.Both);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to SWR");
                    return;
                }
                regVal = memSWR.Registers[i].Value;
                while (regVal.Length < 4) regVal = "0" + regVal;
                if (val != regVal)
                {
                    _dialogService.ShowMessageBox("Write failed - feedback check not matching!", "Error", DialogMessageBoxButton.OK);
                    _loggerService.LogData("Failed writing ZALNORIA Output Config to SWR", destination: LogDestination.Both);
                    return;
                }
                else
                {
                    memSWR.Registers[i].MemoryValue = memSWR.Registers[i].Value;
                }
            }

            // Subscribers are notified only after every register in both memories has been written
            // and verified.
            _eventAggregator.GetEvent<WriteClickEvent>().Publish(1);
            _dialogService.ShowMessageBox("ZALNORIA Output Config write finished!", "Success", DialogMessageBoxButton.OK);
            _loggerService.LogData("ZALNORIA Output Config written to SWR", destination: LogDestination.Both);
            _loggerService.LogData("ZALNORIA Output Config written to SWR", destination: LogDestination.Both);
        }

        /// <summary>
        /// Opens a CSV file dialog. Only a confirmed choice (Result true) replaces FilePath, and
        /// that change is then saved to the session settings by ViewModel_PropertyChanged.
        /// </summary>
        private void LoadFileCommand()
        {
            var result = _dialogService.ShowOpenFileDialog("CSV Files (*.csv*)|*.csv*", "Load a csv file with Spatial angle values");

            if (result.Result != null && result.Result.Value)
                ViewModel.FilePath = result.FileName;
        }

        /// <summary>
        /// Runs the calibration. ReadFile fills SpatialAngleValues, and only if it succeeds does
        /// ProcessData compute and store the results. A nonzero code is turned into dialog and log
        /// text through ErrorMessages, and the whole run is framed by separator lines in the log.
        /// </summary>
        private void CalculateCommand()
        {
            _loggerService.LogData("========================================================", destination: LogDestination.Both);
            _loggerService.LogData("One step calibration started", destination: LogDestination.Both);
            _loggerService.LogData("CSV file: " + ViewModel.FilePath, destination: LogDestination.Both);
            if (ReadFile())
            {
                int err_code = ProcessData();
                if (err_code != 0)
                {
                    // err_code here is either 1 from an exception caught in ProcessData or the
                    // nonzero code returned by the library.
                    _dialogService.ShowMessageBox("Can't process the data!\n" + ErrorMessages.First(k => k.Key == err_code).Value, "Error", DialogMessageBoxButton.OK);
                    _loggerService.LogData("One step calibration failed: " + ErrorMessages.First(k => k.Key == err_code).Value, destination: LogDestination.Both);
                    _loggerService.LogData("One step calibration failed");
                }
                else
                {
                    _loggerService.LogData("One step calibration complete!", destination: LogDestination.Both);
                    _loggerService.LogData("Performed one step calibration");
                }
            }
            else
            {
                _dialogService.ShowMessageBox("Can't read the CSV file!", "Error", DialogMessageBoxButton.OK);
                _loggerService.LogData("One step calibration failed: Can't read the CSV file!", destination: LogDestination.Both);
                _loggerService.LogData("One step calibration failed");
            }
            _loggerService.LogData("========================================================", destination: LogDestination.Both);
        }

        /// <summary>
        /// Returns false when the file cannot be opened or read, including an empty path, or when
        /// fewer than two numeric lines are found. Each line must hold a single number, so a line
        /// with several columns such as "12.5,3" is skipped entirely.
        /// </summary>
        private bool ReadFile()
        {
            try
            {
                using (FileStream fs = new FileStream(ViewModel.FilePath, FileMode.Open, FileAccess.Read))
                {
                    SpatialAngleValues.Clear();
                    StreamReader st = new StreamReader(fs);
                    while (!st.EndOfStream)
                    {
                        string line = st.ReadLine();
                        double result = 0;
                        // Lines that do not parse, such as headers or blank lines, are skipped
                        // silently. The decimal separator is the dot, whatever the system settings.
                        if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                            SpatialAngleValues.Add(result);
                    }

                    // At least two parsed values are required; with fewer, the method reports
                    // failure even though the file itself was read.
                    if (SpatialAngleValues.Count < 2)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the calibration library on SpatialAngleValues with the view model's options, shows
        /// the results, and writes register words into the SWR and EEPROM register models without
        /// talking to the board. Returns 0 on success, the library's code when it is nonzero, or 1
        /// for any exception, for example when the device file name or a memory type is missing.
        /// </summary>
        private int ProcessData()
        {
            try
            {
                // deviceType stays 0 for any other file name. It is passed to the percent-to-raw
                // conversion and to the spatial angle calculation.
                int deviceType = 0;
                if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5201")
                {
                    deviceType = 1;
                }
                else if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5202")
                {
                    deviceType = 2;
                }
                else if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID5203")
                {
                    deviceType = 3;
                }

                // The library takes a plain array together with its length, so the list is copied
                // in order.
                int numPoints = SpatialAngleValues.Count;
                double[] inArray = new double[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    inArray[i] = SpatialAngleValues[i];
                }

                // Turn option settings into DLL inputs.
                double spaSlope = ViewModel.SpaSlopePositive ? 0 : 1;
                // posReversed is 1 when the option is checked, and outModulo is 0 for linear and 1
                // for modulo 360. OutMin and OutMax are converted by the library from percent to
                // raw units for the given device type.
                double posReversed = ViewModel.Pos0ReverseSlope ? 1 : 0;
                double outMin = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_PercentToRaw(ViewModel.OutMin, deviceType);
                double outMax = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_PercentToRaw(ViewModel.OutMax, deviceType);
                double outModulo = ViewModel.OutModLinear ? 0 : 1;

                // These receive the library's outputs by ref. inParam and outParam are sized for
                // the nine LinInt values shown below.
                double outSlope = 0;
                double outOffset = 0;
                double clampLowDb = 0;
                double clampHighDb = 0;
                double clampReg = 0;

                double outSlopeReg = 0;
                double outOffsetReg = 0;

                double vdd = ViewModel.Vdd;
                double[] inParam = new double[9];
                double[] outParam = new double[9];
                int result = -99;

                double version = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_GetDllVersion();
                _loggerService.LogData("OneStep DLL version: " + version, destination: LogDestination.Both);
                _loggerService.LogData("Device is: ZMID520" + deviceType, destination: LogDestination.Both);
                _loggerService.LogData("Number of points: " + numPoints, destination: LogDestination.Both);
                _loggerService.LogData("Spatial angle slope: " + (ViewModel.SpaSlopePositive ? "Positive" : "Negative"), destination: LogDestination.Both);
                _loggerService.LogData("Reverse slope of Pos0: " + (ViewModel.Pos0ReverseSlope ? "Yes" : "No"), destination: LogDestination.Both);
                _loggerService.LogData("OutMod: " + (ViewModel.OutModLinear ? "Linear" : "Modulo360"), destination: LogDestination.Both);
                _loggerService.LogData("Out min: " + ViewModel.OutMin + "% = " + outMin + " in Raw", destination: LogDestination.Both);
                _loggerService.LogData("Out max: " + ViewModel.OutMax + "% = " + outMax + " in Raw", destination: LogDestination.Both);
                _loggerService.LogData("Apply Clamps: " + (ViewModel.ApplyClamps ? "Yes" : "No"), destination: LogDestination.Both);

                // Input mode precedence is analog, then PWM, then SENT, and otherwise spatial
                // angles. Only the analog call takes VDD, and only the spatial angle call takes
                // deviceType.
                if (ViewModel.UseAnalog)
                {
                    _loggerService.LogData("Input is analog values", destination: LogDestination.Both);
                    _loggerService.LogData("VDD: " + vdd, destination: LogDestination.Both);
                    result = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_OneStepCalibration_Analog(inArray, numPoints, vdd, spaSlope, posReversed, outMin, outMax, outModulo, ref outOffset,
                                                    ref outOffsetReg, ref outSlope, ref outSlopeReg, ref inParam, ref outParam,
                                                    ref clampLowDb, ref clampHighDb, ref clampReg);
                }
                else if (ViewModel.UsePWM)
                {
                    _loggerService.LogData("Input is PWM values", destination: LogDestination.Both);
                    result = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_OneStepCalibration_PWM(inArray, numPoints, spaSlope, posReversed, outMin, outMax, outModulo, ref outOffset,
                                                   ref outOffsetReg, ref outSlope, ref outSlopeReg, ref inParam, ref outParam,
                                                   ref clampLowDb, ref clampHighDb, ref clampReg);
                }
                else if (ViewModel.UseSENT)
                {
                    _loggerService.LogData("Input is SENT values", destination: LogDestination.Both);
                    result = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_OneStepCalibration_SENT(inArray, numPoints, spaSlope, posReversed, outMin, outMax, outModulo, ref outOffset,
                                                    ref outOffsetReg, ref outSlope, ref outSlopeReg, ref inParam, ref outParam,
                                                    ref clampLowDb, ref clampHighDb, ref clampReg);
                }
                else
                {
                    _loggerService.LogData("Input is spatial angle values", destination: LogDestination.Both);
                    result = ZMID520X_OneStepCalibration.Wrapper.ZMID520X_OneStepCalibration(deviceType, inArray, numPoints, spaSlope, posReversed, outMin, outMax, outModulo, ref outOffset,
                                                    ref outOffsetReg, ref outSlope, ref outSlopeReg, ref inParam, ref outParam, 
                                                    ref clampLowDb, ref clampHighDb, ref clampReg);
                }

                // On a nonzero result, nothing in the view model or the register models is
                // changed.
                if (result != 0)
                    return result;

                // Without clamps, the displayed limits are reset to full range: 0 to 100 for
                // device type 3 and 5 to 95 otherwise. clampReg is zeroed, so a zero word is
                // written to register 2.
                if (!ViewModel.ApplyClamps)
                {
                    if (deviceType == 3)
                    {
                        clampHighDb = 100;
                        clampLowDb = 0;
                        clampReg = 0;
                    }
                    else
                    {
                        clampHighDb = 95;
                        clampLowDb = 5;
                        clampReg = 0;
                    }
                }

                // Set results to viewmodel.
                ViewModel.Offset = Math.Round(outOffset, 5).ToString();
                ViewModel.Slope = Math.Round(outSlope, 5).ToString();
                // Clamp values are shown unrounded, either as the library returned them or as
                // reset above when clamps are off.
                ViewModel.ClampLow = clampLowDb.ToString();
                ViewModel.ClampHigh = clampHighDb.ToString();
                // Displayed LinInt values are the library's inParam entries scaled by 32; for
                // example, 1.5 is shown as 48.
                ViewModel.LinInt1 = (inParam[0] * 32).ToString();
                ViewModel.LinInt2 = (inParam[1] * 32).ToString();
                ViewModel.LinInt3 = (inParam[2] * 32).ToString();
                ViewModel.LinInt4 = (inParam[3] * 32).ToString();
                ViewModel.LinInt5 = (inParam[4] * 32).ToString();
                ViewModel.LinInt6 = (inParam[5] * 32).ToString();
                ViewModel.LinInt7 = (inParam[6] * 32).ToString();
                ViewModel.LinInt8 = (inParam[7] * 32).ToString();
                ViewModel.LinInt9 = (inParam[8] * 32).ToString();

                // Register forms are uppercase hex: offset and slope as four digits, each LinInt
                // as two digits. For example, an outParam entry of 255 shows as "FF".
                ViewModel.OffsetReg = ((int)outOffsetReg).ToString("X4");
                ViewModel.SlopeReg = ((int)outSlopeReg).ToString("X4");
                ViewModel.ClampLowReg = ((int)clampReg & 0xFF).ToString("X2");
                // The high clamp byte comes from the upper byte of the same packed clampReg
                // word; the low byte above comes from its lower byte. Example: clampReg 0xF20D
                // gives ClampLowReg "0D" and ClampHighReg "F2".
                ViewModel.ClampHighReg = (((int)clampReg >> 8) & 0xFF).ToString("X2");
                ViewModel.LinInt1Reg = ((int)outParam[0]).ToString("X2");
                ViewModel.LinInt2Reg = ((int)outParam[1]).ToString("X2");
                ViewModel.LinInt3Reg = ((int)outParam[2]).ToString("X2");
                ViewModel.LinInt4Reg = ((int)outParam[3]).ToString("X2");
                ViewModel.LinInt5Reg = ((int)outParam[4]).ToString("X2");
                ViewModel.LinInt6Reg = ((int)outParam[5]).ToString("X2");
                ViewModel.LinInt7Reg = ((int)outParam[6]).ToString("X2");
                ViewModel.LinInt8Reg = ((int)outParam[7]).ToString("X2");
                ViewModel.LinInt9Reg = ((int)outParam[8]).ToString("X2");

                _loggerService.LogData("Calibration Results:", destination: LogDestination.Both);
                _loggerService.LogData("Offset: " + ViewModel.Offset + " | " + ViewModel.OffsetReg, destination: LogDestination.Both);
                _loggerService.LogData("Slope: " + ViewModel.Slope + " | " + ViewModel.SlopeReg, destination: LogDestination.Both);
                _loggerService.LogData("ClampLow: " + ViewModel.ClampLow + " | " + ViewModel.ClampLowReg, destination: LogDestination.Both);
                _loggerService.LogData("ClampHigh: " + ViewModel.ClampHigh + " | " + ViewModel.ClampHighReg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt1: " + ViewModel.LinInt1 + " | " + ViewModel.LinInt1Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt2: " + ViewModel.LinInt2 + " | " + ViewModel.LinInt2Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt3: " + ViewModel.LinInt3 + " | " + ViewModel.LinInt3Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt4: " + ViewModel.LinInt4 + " | " + ViewModel.LinInt4Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt5: " + ViewModel.LinInt5 + " | " + ViewModel.LinInt5Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt6: " + ViewModel.LinInt6 + " | " + ViewModel.LinInt6Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt7: " + ViewModel.LinInt7 + " | " + ViewModel.LinInt7Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt8: " + ViewModel.LinInt8 + " | " + ViewModel.LinInt8Reg, destination: LogDestination.Both);
                _loggerService.LogData("LinInt9: " + ViewModel.LinInt9 + " | " + ViewModel.LinInt9Reg, destination: LogDestination.Both);

                //Save results to SWR
                var memoryTypeViewModelsSWR = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => m.Name == "SWR").Registers;

                //Save results to EEPROM
                var memoryTypeViewModelsEEPROM = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => m.Name == "EEPROM").Registers;

                // SWR and EEPROM receive the same words: address 0 offset, 1 slope, 2 the packed
                // clamp word (zero when clamps are off). Addresses 3 to 6 each pack two LinInt
                // bytes with the higher index first, so outParam[0] = 0x12 and outParam[1] = 0x34
                // give "3412". Address 7 holds only outParam[8] after "00".
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 0).Value = ((int)outOffsetReg).ToString("X4");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 1).Value = ((int)outSlopeReg).ToString("X4");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 2).Value = ((int)clampReg).ToString("X4");

                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 3).Value = ((int)outParam[1]).ToString("X2") + ((int)outParam[0]).ToString("X2");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 4).Value = ((int)outParam[3]).ToString("X2") + ((int)outParam[2]).ToString("X2");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 5).Value = ((int)outParam[5]).ToString("X2") + ((int)outParam[4]).ToString("X2");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 6).Value = ((int)outParam[7]).ToString("X2") + ((int)outParam[6]).ToString("X2");
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 7).Value = "00" + ((int)outParam[8]).ToString("X2");

                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 0).Value = ((int)outOffsetReg).ToString("X4");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 1).Value = ((int)outSlopeReg).ToString("X4");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 2).Value = ((int)clampReg).ToString("X4");

                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 3).Value = ((int)outParam[1]).ToString("X2") + ((int)outParam[0]).ToString("X2");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 4).Value = ((int)outParam[3]).ToString("X2") + ((int)outParam[2]).ToString("X2");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 5).Value = ((int)outParam[5]).ToString("X2") + ((int)outParam[4]).ToString("X2");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 6).Value = ((int)outParam[7]).ToString("X2") + ((int)outParam[6]).ToString("X2");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 7).Value = "00" + ((int)outParam[8]).ToString("X2");

                // Register 9 is parsed from each memory's current hex value, so bits it already
                // holds are kept; only bits 12 and 8 are changed below.
                int output_config_swr = int.Parse(memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 9).Value, System.Globalization.NumberStyles.HexNumber);
                int output_config_eeprom = int.Parse(memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 9).Value, System.Globalization.NumberStyles.HexNumber);

                // Example: a stored "0023" becomes 0x1023 in modulo mode, then 0x1123 after bit 8
                // is set. In linear mode bit 12 is cleared, so "1023" ends as "0123".
                if (!ViewModel.OutModLinear)
                {
                    output_config_eeprom |= (1 << 12); //Setting bit 12 - outMod bit - For EEPROM
                    output_config_swr |= (1 << 12); //Setting bit 12 - outMod bit - For SWR
                }
                else
                {
                    output_config_eeprom &= 0xEFFF; //Clearing bit 12 - outMod bit - For EEPROM
                    output_config_swr &= 0xEFFF; //Clearing bit 12 - outMod bit - For SWR
                }

                // Bit 8 is set on every successful run, in both memories.
                output_config_eeprom |= (1 << 8); //Setting bit 8 - spaSlope bit - For EEPROM
                output_config_swr |= (1 << 8); //Setting bit 8 - spaSlope bit - For SWR

                // Stored back as four uppercase hex digits, matching the other register words.
                memoryTypeViewModelsSWR.FirstOrDefault(r => r.Address == 9).Value = output_config_swr.ToString("X4");
                memoryTypeViewModelsEEPROM.FirstOrDefault(r => r.Address == 9).Value = output_config_eeprom.ToString("X4");
			}
            catch (Exception)
            {
                // Any exception, whether from the library call, a missing register or the hex
                // parse, is reported as code 1. Register or view-model changes made before the
                // failure stay in place.
                return 1;
            }

            return 0;
        }
    }
}
