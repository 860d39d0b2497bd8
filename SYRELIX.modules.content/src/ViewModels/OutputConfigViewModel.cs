using System.Collections.Generic;
using System.Windows.Input;
using OxyPlot;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the output configuration page: the two-point calibration targets and the
    /// slope, offset, clamp and output-mode values that the presenter keeps in step with the memory
    /// images and draws as a transfer curve.
    /// </summary>
    public class OutputConfigViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _startCalibrationCommand;
        private bool _startCalibrationIsEnabled;
        private double _startPoint;
        private double _endPoint;
        private double _startPointMin;
        private double _endPointMax;
        private int _pointsAre;
        private double _slopeValue;
        private double _offsetValue;
        private double _offsetMax = 360;
        private int _clampLow;
        private int _clampHigh;
        private bool _applyClamps;
        private string _clampsVisibility;
        private int _outMod;
        private PlotModel _plotModel;
        private List<DataPoint> _points = new List<DataPoint>();

        #endregion Fields

        #region Commands

        /// <summary>
        /// Runs the two-point output calibration.
        /// </summary>
        public ICommand StartCalibrationCommand
        {
            get { return _startCalibrationCommand; }
            set
            {
                _startCalibrationCommand = value;
                RaisePropertyChanged(() => StartCalibrationCommand);
            }
        }

        /// <summary>
        /// True only in command mode with every read finished.
        /// </summary>
        public bool StartCalibrationIsEnabled
        {
            get { return _startCalibrationIsEnabled; }
            set
            {
                _startCalibrationIsEnabled = value;
                RaisePropertyChanged(() => StartCalibrationIsEnabled);
            }
        }

        #endregion Commands

        #region Calibration Targets

        /// <summary>
        /// Desired output at the start position, in %.
        /// </summary>
        public double StartPoint
        {
            get { return _startPoint; }
            set
            {
                _startPoint = value;
                RaisePropertyChanged(() => StartPoint);
            }
        }

        /// <summary>
        /// Desired output at the end position, in %.
        /// </summary>
        public double EndPoint
        {
            get { return _endPoint; }
            set
            {
                _endPoint = value;
                RaisePropertyChanged(() => EndPoint);
            }
        }

        /// <summary>
        /// Lowest allowed StartPoint: 5 on ZMID5201/5202, else 0.
        /// </summary>
        public double StartPointMin
        {
            get { return _startPointMin; }
            set
            {
                _startPointMin = value;
                RaisePropertyChanged(() => StartPointMin);
            }
        }

        /// <summary>
        /// Highest allowed EndPoint: 95 on ZMID5201/5202, else 100.
        /// </summary>
        public double EndPointMax
        {
            get { return _endPointMax; }
            set
            {
                _endPointMax = value;
                RaisePropertyChanged(() => EndPointMax);
            }
        }

        /// <summary>
        /// Whether the targets are output or Pos0 values (0 = output).
        /// </summary>
        public int PointsAre
        {
            get { return _pointsAre; }
            set
            {
                _pointsAre = value;
                RaisePropertyChanged(() => PointsAre);
            }
        }

        #endregion Calibration Targets

        #region Output Parameters

        /// <summary>
        /// Output slope; an edit is written into the Slope register images.
        /// </summary>
        public double SlopeValue
        {
            get { return _slopeValue; }
            set
            {
                _slopeValue = value;
                RaisePropertyChanged(() => SlopeValue);
            }
        }

        /// <summary>
        /// Output offset in degrees; an edit is written into the Offset register images.
        /// </summary>
        public double OffsetValue
        {
            get { return _offsetValue; }
            set
            {
                _offsetValue = value;
                RaisePropertyChanged(() => OffsetValue);
            }
        }

        /// <summary>
        /// Angle span of one turn, used as the far end of the drawn curve.
        /// </summary>
        public double OffsetMax
        {
            get { return _offsetMax; }
            set
            {
                _offsetMax = value;
                RaisePropertyChanged(() => OffsetMax);
            }
        }

        /// <summary>
        /// Lower output clamp in %.
        /// </summary>
        public int ClampLow
        {
            get { return _clampLow; }
            set
            {
                _clampLow = value;
                RaisePropertyChanged(() => ClampLow);
            }
        }

        /// <summary>
        /// Upper output clamp in %.
        /// </summary>
        public int ClampHigh
        {
            get { return _clampHigh; }
            set
            {
                _clampHigh = value;
                RaisePropertyChanged(() => ClampHigh);
            }
        }

        /// <summary>
        /// Applies the clamps in the calibration; stored in the user settings.
        /// </summary>
        public bool ApplyClamps
        {
            get { return _applyClamps; }
            set
            {
                _applyClamps = value;
                RaisePropertyChanged(() => ApplyClamps);
            }
        }

        /// <summary>
        /// "Visible" when the device has a Clamping register, else "Collapsed".
        /// </summary>
        public string ClampsVisibility
        {
            get { return _clampsVisibility; }
            set
            {
                _clampsVisibility = value;
                RaisePropertyChanged(() => ClampsVisibility);
            }
        }

        /// <summary>
        /// Output mode: 0 linear, 1 modulo 360.
        /// </summary>
        public int OutMod
        {
            get { return _outMod; }
            set
            {
                _outMod = value;
                RaisePropertyChanged(() => OutMod);
            }
        }

        #endregion Output Parameters

        #region Plot

        /// <summary>
        /// The transfer curve, or the samples while calibrating.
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

        /// <summary>
        /// Corner points of the transfer curve; the presenter clears and refills it on each redraw.
        /// </summary>
        public List<DataPoint> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                RaisePropertyChanged(() => Points);
            }
        }

        #endregion Plot
    }
}
