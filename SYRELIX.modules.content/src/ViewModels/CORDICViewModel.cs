using System.Windows.Input;
using OxyPlot;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the internal-values (CORDIC) page. The presenter stores every channel,
    /// format and path change in the user settings, pushes gain, ext, mode and OSR edits into the
    /// memory images, and fills the values and charts while a measurement runs.
    /// </summary>
    public class CORDICViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _startMeasurement;
        private ICommand _clearValue;
        private ICommand _selectMeasurementSaveFileCommand;
        private bool _sineEnable;
        private bool _cosineEnable;
        private bool _magEnable;
        private bool _spatialEnable;
        private bool _pos0Enable;
        private bool _pos1Enable;
        private bool _enNormIsChecked;
        private bool _enRawIsChecked;
        private bool _enLinIsChecked;
        private bool _enRotIsChecked;
        private bool _sineIsHex;
        private bool _cosineIsHex;
        private bool _magIsHex;
        private bool _spatialIsHex;
        private bool _pos0IsHex;
        private bool _pos1IsHex;
        private bool _isInExpertMode;
        private bool _enableStartButton;
        private bool _notMeasuring = true;
        private string _buttonLabel;
        private bool _saveToFileBool;
        private string _destinationPath;
        private bool _saveToFileCheckBoxIsEnabled = true;
        private bool _selectMeasurementFileTextBoxIsEnabled = true;
        private bool _selectMeasurementFileButtonIsEnabled = true;
        private string _sineSign;
        private string _cosineSign;
        private double _sineValue;
        private double _cosineValue;
        private uint _magValue;
        private uint _spatialValue;
        private uint _pos0Value;
        private uint _pos1Value;
        private int _agcGainValue;
        private int _extValue;
        private int _agcMode;
        private int _osr;
        private PlotModel _plotModelOverall;
        private bool _plotModelOverallVisible;
        private PlotModel _plotModelTrignometric;
        private PlotModel _plotModelCORDIC;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Starts a measurement, or stops the running one.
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
        /// Clears the shown values, the sample buffer and the chart series.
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
        /// Opens a save dialog for the CSV file of the measurement.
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

        #region Channel Selection

        /// <summary>
        /// Shows the sine channel; at least one channel must be on for Start.
        /// </summary>
        public bool SineEnable
        {
            get { return _sineEnable; }
            set
            {
                _sineEnable = value;
                RaisePropertyChanged(() => SineEnable);
            }
        }

        /// <summary>
        /// Shows the cosine channel.
        /// </summary>
        public bool CosineEnable
        {
            get { return _cosineEnable; }
            set
            {
                _cosineEnable = value;
                RaisePropertyChanged(() => CosineEnable);
            }
        }

        /// <summary>
        /// Shows the magnitude channel.
        /// </summary>
        public bool MagEnable
        {
            get { return _magEnable; }
            set
            {
                _magEnable = value;
                RaisePropertyChanged(() => MagEnable);
            }
        }

        /// <summary>
        /// Shows the spatial angle channel.
        /// </summary>
        public bool SpatialEnable
        {
            get { return _spatialEnable; }
            set
            {
                _spatialEnable = value;
                RaisePropertyChanged(() => SpatialEnable);
            }
        }

        /// <summary>
        /// Shows the Pos0 channel.
        /// </summary>
        public bool Pos0Enable
        {
            get { return _pos0Enable; }
            set
            {
                _pos0Enable = value;
                RaisePropertyChanged(() => Pos0Enable);
            }
        }

        /// <summary>
        /// Shows the Pos1 channel.
        /// </summary>
        public bool Pos1Enable
        {
            get { return _pos1Enable; }
            set
            {
                _pos1Enable = value;
                RaisePropertyChanged(() => Pos1Enable);
            }
        }

        /// <summary>
        /// Shows values normalised (sine and cosine -1..1, magnitude in %, angles in
        /// degrees) rather than in raw counts.
        /// </summary>
        public bool EnNormIsChecked
        {
            get { return _enNormIsChecked; }
            set
            {
                _enNormIsChecked = value;
                RaisePropertyChanged(() => EnNormIsChecked);
            }
        }

        /// <summary>
        /// Shows raw counts.
        /// </summary>
        public bool EnRawIsChecked
        {
            get { return _enRawIsChecked; }
            set
            {
                _enRawIsChecked = value;
                RaisePropertyChanged(() => EnRawIsChecked);
            }
        }

        /// <summary>
        /// Plots the values against the sample number.
        /// </summary>
        public bool EnLinIsChecked
        {
            get { return _enLinIsChecked; }
            set
            {
                _enLinIsChecked = value;
                RaisePropertyChanged(() => EnLinIsChecked);
            }
        }

        /// <summary>
        /// Plots magnitude against angle on one polar chart.
        /// </summary>
        public bool EnRotIsChecked
        {
            get { return _enRotIsChecked; }
            set
            {
                _enRotIsChecked = value;
                RaisePropertyChanged(() => EnRotIsChecked);
            }
        }

        #endregion Channel Selection

        #region Display Format

        /// <summary>
        /// Shows the sine value in hex.
        /// </summary>
        public bool SineIsHex
        {
            get { return _sineIsHex; }
            set
            {
                _sineIsHex = value;
                RaisePropertyChanged(() => SineIsHex);
            }
        }

        /// <summary>
        /// Shows the cosine value in hex.
        /// </summary>
        public bool CosineIsHex
        {
            get { return _cosineIsHex; }
            set
            {
                _cosineIsHex = value;
                RaisePropertyChanged(() => CosineIsHex);
            }
        }

        /// <summary>
        /// Shows the magnitude in hex.
        /// </summary>
        public bool MagIsHex
        {
            get { return _magIsHex; }
            set
            {
                _magIsHex = value;
                RaisePropertyChanged(() => MagIsHex);
            }
        }

        /// <summary>
        /// Shows the spatial angle in hex.
        /// </summary>
        public bool SpatialIsHex
        {
            get { return _spatialIsHex; }
            set
            {
                _spatialIsHex = value;
                RaisePropertyChanged(() => SpatialIsHex);
            }
        }

        /// <summary>
        /// Shows Pos0 in hex.
        /// </summary>
        public bool Pos0IsHex
        {
            get { return _pos0IsHex; }
            set
            {
                _pos0IsHex = value;
                RaisePropertyChanged(() => Pos0IsHex);
            }
        }

        /// <summary>
        /// Shows Pos1 in hex.
        /// </summary>
        public bool Pos1IsHex
        {
            get { return _pos1IsHex; }
            set
            {
                _pos1IsHex = value;
                RaisePropertyChanged(() => Pos1IsHex);
            }
        }

        #endregion Display Format

        #region Measurement State

        /// <summary>
        /// True once the expert password is accepted; the presenter never clears it.
        /// </summary>
        public bool IsInExpertMode
        {
            get { return _isInExpertMode; }
            set
            {
                _isInExpertMode = value;
                RaisePropertyChanged(() => IsInExpertMode);
            }
        }

        /// <summary>
        /// True only in command mode, with every read finished and a channel chosen.
        /// </summary>
        public bool EnableStartButton
        {
            get { return _enableStartButton; }
            set
            {
                _enableStartButton = value;
                RaisePropertyChanged(() => EnableStartButton);
            }
        }

        /// <summary>
        /// True while no measurement runs; Start clears it and Stop sets it again.
        /// </summary>
        public bool NotMeasuring
        {
            get { return _notMeasuring; }
            set
            {
                _notMeasuring = value;
                RaisePropertyChanged(() => NotMeasuring);
            }
        }

        /// <summary>
        /// Text of the start/stop button.
        /// </summary>
        public string ButtonLabel
        {
            get { return _buttonLabel; }
            set
            {
                _buttonLabel = value;
                RaisePropertyChanged(() => ButtonLabel);
            }
        }

        #endregion Measurement State

        #region Save To File

        /// <summary>
        /// Writes each sample as a CSV row to DestinationPath while measuring.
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
        public bool SaveToFileCheckBoxIsEnabled
        {
            get { return _saveToFileCheckBoxIsEnabled; }
            set
            {
                _saveToFileCheckBoxIsEnabled = value;
                RaisePropertyChanged(() => SaveToFileCheckBoxIsEnabled);
            }
        }

        /// <summary>
        /// Cleared while measuring.
        /// </summary>
        public bool SelectMeasurementFileTextBoxIsEnabled
        {
            get { return _selectMeasurementFileTextBoxIsEnabled; }
            set
            {
                _selectMeasurementFileTextBoxIsEnabled = value;
                RaisePropertyChanged(() => SelectMeasurementFileTextBoxIsEnabled);
            }
        }

        /// <summary>
        /// Cleared while measuring.
        /// </summary>
        public bool SelectMeasurementFileButtonIsEnabled
        {
            get { return _selectMeasurementFileButtonIsEnabled; }
            set
            {
                _selectMeasurementFileButtonIsEnabled = value;
                RaisePropertyChanged(() => SelectMeasurementFileButtonIsEnabled);
            }
        }

        #endregion Save To File

        #region Values

        /// <summary>
        /// Sign of the last sine value, "+" or "-"; empty after Clear.
        /// </summary>
        public string SineSign
        {
            get { return _sineSign; }
            set
            {
                _sineSign = value;
                RaisePropertyChanged(() => SineSign);
            }
        }

        /// <summary>
        /// Sign of the last cosine value.
        /// </summary>
        public string CosineSign
        {
            get { return _cosineSign; }
            set
            {
                _cosineSign = value;
                RaisePropertyChanged(() => CosineSign);
            }
        }

        /// <summary>
        /// Magnitude of the last sine value (its sign is in SineSign).
        /// </summary>
        public double SineValue
        {
            get { return _sineValue; }
            set
            {
                _sineValue = value;
                RaisePropertyChanged(() => SineValue);
            }
        }

        /// <summary>
        /// Magnitude of the last cosine value.
        /// </summary>
        public double CosineValue
        {
            get { return _cosineValue; }
            set
            {
                _cosineValue = value;
                RaisePropertyChanged(() => CosineValue);
            }
        }

        /// <summary>
        /// Last magnitude, raw or in %.
        /// </summary>
        public uint MagValue
        {
            get { return _magValue; }
            set
            {
                _magValue = value;
                RaisePropertyChanged(() => MagValue);
            }
        }

        /// <summary>
        /// Last spatial angle, raw or in degrees.
        /// </summary>
        public uint SpatialValue
        {
            get { return _spatialValue; }
            set
            {
                _spatialValue = value;
                RaisePropertyChanged(() => SpatialValue);
            }
        }

        /// <summary>
        /// Last Pos0, raw or in degrees.
        /// </summary>
        public uint Pos0Value
        {
            get { return _pos0Value; }
            set
            {
                _pos0Value = value;
                RaisePropertyChanged(() => Pos0Value);
            }
        }

        /// <summary>
        /// Last Pos1, raw or in degrees.
        /// </summary>
        public uint Pos1Value
        {
            get { return _pos1Value; }
            set
            {
                _pos1Value = value;
                RaisePropertyChanged(() => Pos1Value);
            }
        }

        #endregion Values

        #region Memory Values

        /// <summary>
        /// AGC gain; a user edit is written into every memory image, but not while
        /// measuring, when it follows the samples.
        /// </summary>
        public int AgcGainValue
        {
            get { return _agcGainValue; }
            set
            {
                _agcGainValue = value;
                RaisePropertyChanged(() => AgcGainValue);
            }
        }

        /// <summary>
        /// Ext value; written into every memory image like AgcGainValue.
        /// </summary>
        public int ExtValue
        {
            get { return _extValue; }
            set
            {
                _extValue = value;
                RaisePropertyChanged(() => ExtValue);
            }
        }

        /// <summary>
        /// AGC mode; written into every memory image.
        /// </summary>
        public int AgcMode
        {
            get { return _agcMode; }
            set
            {
                _agcMode = value;
                RaisePropertyChanged(() => AgcMode);
            }
        }

        /// <summary>
        /// Oversampling ratio; written into every memory image.
        /// </summary>
        public int Osr
        {
            get { return _osr; }
            set
            {
                _osr = value;
                RaisePropertyChanged(() => Osr);
            }
        }

        #endregion Memory Values

        #region Plots

        /// <summary>
        /// The polar chart, or the single time chart when only one group of channels is on.
        /// </summary>
        public PlotModel PlotModelOverall
        {
            get { return _plotModelOverall; }
            set
            {
                _plotModelOverall = value;
                RaisePropertyChanged(() => PlotModelOverall);
            }
        }

        /// <summary>
        /// Shows PlotModelOverall instead of the two stacked time charts.
        /// </summary>
        public bool PlotModelOverallVisible
        {
            get { return _plotModelOverallVisible; }
            set
            {
                _plotModelOverallVisible = value;
                RaisePropertyChanged(() => PlotModelOverallVisible);
            }
        }

        /// <summary>
        /// Time chart of sine and cosine when both chart groups are on.
        /// </summary>
        public PlotModel PlotModelTrignometric
        {
            get { return _plotModelTrignometric; }
            set
            {
                _plotModelTrignometric = value;
                RaisePropertyChanged(() => PlotModelTrignometric);
            }
        }

        /// <summary>
        /// Time chart of magnitude and angles when both chart groups are on.
        /// </summary>
        public PlotModel PlotModelCORDIC
        {
            get { return _plotModelCORDIC; }
            set
            {
                _plotModelCORDIC = value;
                RaisePropertyChanged(() => PlotModelCORDIC);
            }
        }

        #endregion Plots
    }
}
