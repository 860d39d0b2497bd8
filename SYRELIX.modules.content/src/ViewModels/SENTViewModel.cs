using System.Windows.Input;
using OxyPlot;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the SENT output page: the fields of the last decoded SENT frame, a log of
    /// the frames, the value chart and the CSV save options that the presenter stores in the user
    /// settings.
    /// </summary>
    public class SENTViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _startMeasurement;
        private ICommand _clearValue;
        private ICommand _selectMeasurementSaveFileCommand;
        private bool _measurementNotRunning = true;
        private bool _startStopButtonEnabled;
        private string _startStopButtonLabel;
        private string _startStopButtonTooltip;
        private string _enOutputText;
        private int _value;
        private int _status;
        private int _counter;
        private int _inverted;
        private int _crc;
        private bool _crcPass;
        private string _sentLogString;
        private bool _valueIsHex;
        private bool _statusIsHex;
        private bool _counterIsHex;
        private bool _invertedIsHex;
        private bool _crcIsHex;
        private bool _saveToFileBool;
        private string _destinationPath;
        private bool _saveToFileIsEnabled = true;
        private PlotModel _plotModel;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Starts reading SENT frames, or stops it.
        /// </summary>
        public ICommand StartMeasurement
        {
            get { return _startMeasurement; }
            set
            {
                _startMeasurement = value;
                RaisePropertyChanged(() => StartMeasurement);
            }
        }

        /// <summary>
        /// Clears the shown values, the log and the chart.
        /// </summary>
        public ICommand ClearValue
        {
            get { return _clearValue; }
            set
            {
                _clearValue = value;
                RaisePropertyChanged(() => ClearValue);
            }
        }

        /// <summary>
        /// Opens a save dialog for the CSV file.
        /// </summary>
        public ICommand SelectMeasurementSaveFileCommand
        {
            get { return _selectMeasurementSaveFileCommand; }
            set
            {
                _selectMeasurementSaveFileCommand = value;
                RaisePropertyChanged(() => SelectMeasurementSaveFileCommand);
            }
        }

        #endregion Commands

        #region Measurement State

        /// <summary>
        /// True while no frames are read.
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
        /// True while connected and the command-mode read has finished.
        /// </summary>
        public bool StartStopButtonEnabled
        {
            get { return _startStopButtonEnabled; }
            set
            {
                _startStopButtonEnabled = value;
                RaisePropertyChanged(() => StartStopButtonEnabled);
            }
        }

        /// <summary>
        /// Text of the start/stop button.
        /// </summary>
        public string StartStopButtonLabel
        {
            get { return _startStopButtonLabel; }
            set
            {
                _startStopButtonLabel = value;
                RaisePropertyChanged(() => StartStopButtonLabel);
            }
        }

        /// <summary>
        /// Tooltip of the start/stop button.
        /// </summary>
        public string StartStopButtonTooltip
        {
            get { return _startStopButtonTooltip; }
            set
            {
                _startStopButtonTooltip = value;
                RaisePropertyChanged(() => StartStopButtonTooltip);
            }
        }

        /// <summary>
        /// Header of the output value.
        /// </summary>
        public string EnOutputText
        {
            get { return _enOutputText; }
            set
            {
                _enOutputText = value;
                RaisePropertyChanged(() => EnOutputText);
            }
        }

        #endregion Measurement State

        #region Frame Values

        /// <summary>
        /// 12-bit value of the last frame.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Status nibble of the last frame.
        /// </summary>
        public int Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// Counter byte of the last frame.
        /// </summary>
        public int Counter
        {
            get { return _counter; }
            set
            {
                _counter = value;
                RaisePropertyChanged(() => Counter);
            }
        }

        /// <summary>
        /// Inverted nibble of the last frame.
        /// </summary>
        public int Inverted
        {
            get { return _inverted; }
            set
            {
                _inverted = value;
                RaisePropertyChanged(() => Inverted);
            }
        }

        /// <summary>
        /// CRC nibble of the last frame.
        /// </summary>
        public int CRC
        {
            get { return _crc; }
            set
            {
                _crc = value;
                RaisePropertyChanged(() => CRC);
            }
        }

        /// <summary>
        /// True when the CRC of the last frame is right.
        /// </summary>
        public bool CRCPass
        {
            get { return _crcPass; }
            set
            {
                _crcPass = value;
                RaisePropertyChanged(() => CRCPass);
            }
        }

        /// <summary>
        /// One line per received frame; the presenter appends to it.
        /// </summary>
        public string SENTLogString
        {
            get { return _sentLogString; }
            set
            {
                _sentLogString = value;
                RaisePropertyChanged(() => SENTLogString);
            }
        }

        #endregion Frame Values

        #region Display Format

        /// <summary>
        /// Shows Value in hex.
        /// </summary>
        public bool ValueIsHex
        {
            get { return _valueIsHex; }
            set
            {
                _valueIsHex = value;
                RaisePropertyChanged(() => ValueIsHex);
            }
        }

        /// <summary>
        /// Shows Status in hex.
        /// </summary>
        public bool StatusIsHex
        {
            get { return _statusIsHex; }
            set
            {
                _statusIsHex = value;
                RaisePropertyChanged(() => StatusIsHex);
            }
        }

        /// <summary>
        /// Shows Counter in hex.
        /// </summary>
        public bool CounterIsHex
        {
            get { return _counterIsHex; }
            set
            {
                _counterIsHex = value;
                RaisePropertyChanged(() => CounterIsHex);
            }
        }

        /// <summary>
        /// Shows Inverted in hex.
        /// </summary>
        public bool InvertedIsHex
        {
            get { return _invertedIsHex; }
            set
            {
                _invertedIsHex = value;
                RaisePropertyChanged(() => InvertedIsHex);
            }
        }

        /// <summary>
        /// Shows CRC in hex.
        /// </summary>
        public bool CRCIsHex
        {
            get { return _crcIsHex; }
            set
            {
                _crcIsHex = value;
                RaisePropertyChanged(() => CRCIsHex);
            }
        }

        #endregion Display Format

        #region Save To File

        /// <summary>
        /// Writes each frame as a CSV row to DestinationPath while measuring.
        /// </summary>
        public bool SaveToFileBool
        {
            get { return _saveToFileBool; }
            set
            {
                _saveToFileBool = value;
                RaisePropertyChanged(() => SaveToFileBool);
            }
        }

        /// <summary>
        /// Path of the CSV file.
        /// </summary>
        public string DestinationPath
        {
            get { return _destinationPath; }
            set
            {
                _destinationPath = value;
                RaisePropertyChanged(() => DestinationPath);
            }
        }

        /// <summary>
        /// Cleared while measuring, so the choice cannot change mid-file.
        /// </summary>
        public bool SaveToFileIsEnabled
        {
            get { return _saveToFileIsEnabled; }
            set
            {
                _saveToFileIsEnabled = value;
                RaisePropertyChanged(() => SaveToFileIsEnabled);
            }
        }

        #endregion Save To File

        #region Plot

        /// <summary>
        /// Chart of the last values.
        /// </summary>
        public PlotModel PlotModel
        {
            get { return _plotModel; }
            set
            {
                _plotModel = value;
                RaisePropertyChanged(() => PlotModel);
            }
        }

        #endregion Plot
    }
}
