using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the linear interpolation page: nine measured angles, the coefficients the
    /// presenter calculates from them, and the live spatial, Pos0 and Pos1 read-outs. The four lists
    /// hold nine items from the start, since the presenter indexes them 0 to 8.
    /// </summary>
    public class LinearInterpolationViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _startMeasurement;
        private ICommand _calculateCorrection;
        private string _buttonLabel;
        private bool _enableStartMeasurementButton;
        private bool _measurementNotRunning = true;
        private double _motionRange;
        private int _choosenCorrectionMode;
        private int _choosenAngleOffset;
        private bool _corrModVisible;
        private ObservableCollection<double> _measuredValues = new ObservableCollection<double>(Enumerable.Repeat(0d, 9));
        private ObservableCollection<double> _idleValues = new ObservableCollection<double>(Enumerable.Repeat(0d, 9));
        private ObservableCollection<double> _labels = new ObservableCollection<double>(Enumerable.Repeat(0d, 9));
        private ObservableCollection<int> _linIntValues = new ObservableCollection<int>(Enumerable.Repeat(0, 9));
        private uint _spatialValue;
        private bool _enSpatialDegreesIsChecked;
        private bool _enSpatialRawIsChecked;
        private bool _spatialIsHex;
        private uint _pos0Value;
        private bool _enPos0DegreesIsChecked;
        private bool _enPos0RawIsChecked;
        private bool _pos0IsHex;
        private uint _pos1Value;
        private bool _enPos1DegreesIsChecked;
        private bool _enPos1RawIsChecked;
        private bool _pos1IsHex;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Starts the live read of the position registers, or stops it.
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
        /// Calculates the correction coefficients from the measured values.
        /// </summary>
        public ICommand CalculateCorrection
        {
            get { return _calculateCorrection; }
            set
            {
                _calculateCorrection = value;
                RaisePropertyChanged(() => CalculateCorrection);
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

        /// <summary>
        /// True only in command mode with every read finished.
        /// </summary>
        public bool EnableStartMeasurementButton
        {
            get { return _enableStartMeasurementButton; }
            set
            {
                _enableStartMeasurementButton = value;
                RaisePropertyChanged(() => EnableStartMeasurementButton);
            }
        }

        /// <summary>
        /// True while no live read runs.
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

        #endregion Commands

        #region Correction

        /// <summary>
        /// Full motion range in the unit of the measured values.
        /// </summary>
        public double MotionRange
        {
            get { return _motionRange; }
            set
            {
                _motionRange = value;
                RaisePropertyChanged(() => MotionRange);
            }
        }

        /// <summary>
        /// Correction mode (Cal_mode bit 8): 0 = 8 segments of 45°, 1 = 32 segments.
        /// </summary>
        public int ChoosenCorrectionMode
        {
            get { return _choosenCorrectionMode; }
            set
            {
                _choosenCorrectionMode = value;
                RaisePropertyChanged(() => ChoosenCorrectionMode);
            }
        }

        /// <summary>
        /// Angle offset (Cal_mode bit Angle_off): 1 shifts the points by half a segment.
        /// </summary>
        public int ChoosenAngleOffset
        {
            get { return _choosenAngleOffset; }
            set
            {
                _choosenAngleOffset = value;
                RaisePropertyChanged(() => ChoosenAngleOffset);
            }
        }

        /// <summary>
        /// True when the device has a Corr_mod bit.
        /// </summary>
        public bool CorrModVisible
        {
            get { return _corrModVisible; }
            set
            {
                _corrModVisible = value;
                RaisePropertyChanged(() => CorrModVisible);
            }
        }

        /// <summary>
        /// The nine positions the user measured at the ideal points.
        /// </summary>
        public ObservableCollection<double> MeasuredValues
        {
            get { return _measuredValues; }
            set
            {
                _measuredValues = value;
                RaisePropertyChanged(() => MeasuredValues);
            }
        }

        /// <summary>
        /// The nine ideal positions within MotionRange.
        /// </summary>
        public ObservableCollection<double> IdleValues
        {
            get { return _idleValues; }
            set
            {
                _idleValues = value;
                RaisePropertyChanged(() => IdleValues);
            }
        }

        /// <summary>
        /// The angle in degrees of each of the nine points.
        /// </summary>
        public ObservableCollection<double> Labels
        {
            get { return _labels; }
            set
            {
                _labels = value;
                RaisePropertyChanged(() => Labels);
            }
        }

        /// <summary>
        /// The nine signed correction coefficients (-127..127) of the LinInt registers.
        /// </summary>
        public ObservableCollection<int> LinIntValues
        {
            get { return _linIntValues; }
            set
            {
                _linIntValues = value;
                RaisePropertyChanged(() => LinIntValues);
            }
        }

        #endregion Correction

        #region Read-outs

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
        /// Shows the spatial angle in degrees.
        /// </summary>
        public bool EnSpatialDegreesIsChecked
        {
            get { return _enSpatialDegreesIsChecked; }
            set
            {
                _enSpatialDegreesIsChecked = value;
                RaisePropertyChanged(() => EnSpatialDegreesIsChecked);
            }
        }

        /// <summary>
        /// Shows the spatial angle in raw counts.
        /// </summary>
        public bool EnSpatialRawIsChecked
        {
            get { return _enSpatialRawIsChecked; }
            set
            {
                _enSpatialRawIsChecked = value;
                RaisePropertyChanged(() => EnSpatialRawIsChecked);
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
        /// Shows Pos0 in degrees.
        /// </summary>
        public bool EnPos0DegreesIsChecked
        {
            get { return _enPos0DegreesIsChecked; }
            set
            {
                _enPos0DegreesIsChecked = value;
                RaisePropertyChanged(() => EnPos0DegreesIsChecked);
            }
        }

        /// <summary>
        /// Shows Pos0 in raw counts.
        /// </summary>
        public bool EnPos0RawIsChecked
        {
            get { return _enPos0RawIsChecked; }
            set
            {
                _enPos0RawIsChecked = value;
                RaisePropertyChanged(() => EnPos0RawIsChecked);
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

        /// <summary>
        /// Shows Pos1 in degrees.
        /// </summary>
        public bool EnPos1DegreesIsChecked
        {
            get { return _enPos1DegreesIsChecked; }
            set
            {
                _enPos1DegreesIsChecked = value;
                RaisePropertyChanged(() => EnPos1DegreesIsChecked);
            }
        }

        /// <summary>
        /// Shows Pos1 in raw counts.
        /// </summary>
        public bool EnPos1RawIsChecked
        {
            get { return _enPos1RawIsChecked; }
            set
            {
                _enPos1RawIsChecked = value;
                RaisePropertyChanged(() => EnPos1RawIsChecked);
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

        #endregion Read-outs
    }
}
