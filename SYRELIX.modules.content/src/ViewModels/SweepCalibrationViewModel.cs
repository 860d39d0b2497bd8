using System.Windows.Input;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the one-step (sweep) calibration page: the CSV file of angle samples, the
    /// calculation options that the presenter stores in the session settings, and the results of the
    /// last calculation as values and register texts.
    /// </summary>
    public class SweepCalibrationViewModel : ViewModelBase
    {
        #region Fields

        private ICommand _loadFileCommand;
        private ICommand _calculateCommand;
        private ICommand _writeDefaultConfig;
        private string _filePath;
        private bool _applyClamps;
        private bool _pos0ReverseSlope;
        private bool _spaSlopePositive;
        private bool _spaSlopeNegative;
        private bool _outModLinear;
        private bool _outMod360;
        private double _outMin;
        private double _outMax;
        private double _startPointMin;
        private double _endPointMax;
        private bool _useAnalog;
        private bool _usePWM;
        private bool _useSENT;
        private string _useAnalogVisibility;
        private string _usePWMVisibility;
        private string _useSENTVisibility;
        private double _vdd;
        private string _offset;
        private string _slope;
        private string _clampLow;
        private string _clampHigh;
        private string _offsetReg;
        private string _slopeReg;
        private string _clampLowReg;
        private string _clampHighReg;
        private string _linInt1;
        private string _linInt2;
        private string _linInt3;
        private string _linInt4;
        private string _linInt5;
        private string _linInt6;
        private string _linInt7;
        private string _linInt8;
        private string _linInt9;
        private string _linInt1Reg;
        private string _linInt2Reg;
        private string _linInt3Reg;
        private string _linInt4Reg;
        private string _linInt5Reg;
        private string _linInt6Reg;
        private string _linInt7Reg;
        private string _linInt8Reg;
        private string _linInt9Reg;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Chooses the CSV file of angle samples.
        /// </summary>
        public ICommand LoadFileCommand
        {
            get { return _loadFileCommand; }
            set
            {
                _loadFileCommand = value;
                RaisePropertyChanged(() => LoadFileCommand);
            }
        }

        /// <summary>
        /// Runs the one-step calibration on the loaded samples.
        /// </summary>
        public ICommand CalculateCommand
        {
            get { return _calculateCommand; }
            set
            {
                _calculateCommand = value;
                RaisePropertyChanged(() => CalculateCommand);
            }
        }

        /// <summary>
        /// Writes the default output configuration; parameter "Linear" or "Modulo360".
        /// </summary>
        public ICommand WriteDefaultConfig
        {
            get { return _writeDefaultConfig; }
            set
            {
                _writeDefaultConfig = value;
                RaisePropertyChanged(() => WriteDefaultConfig);
            }
        }

        #endregion Commands

        #region Options

        /// <summary>
        /// Path of the CSV file of angle samples.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                RaisePropertyChanged(() => FilePath);
            }
        }

        /// <summary>
        /// Applies the output clamps.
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
        /// Reverses the Pos0 slope.
        /// </summary>
        public bool Pos0ReverseSlope
        {
            get { return _pos0ReverseSlope; }
            set
            {
                _pos0ReverseSlope = value;
                RaisePropertyChanged(() => Pos0ReverseSlope);
            }
        }

        /// <summary>
        /// The spatial angle rises with the position (radio pair with SpaSlopeNegative).
        /// </summary>
        public bool SpaSlopePositive
        {
            get { return _spaSlopePositive; }
            set
            {
                _spaSlopePositive = value;
                RaisePropertyChanged(() => SpaSlopePositive);
            }
        }

        /// <summary>
        /// The spatial angle falls with the position.
        /// </summary>
        public bool SpaSlopeNegative
        {
            get { return _spaSlopeNegative; }
            set
            {
                _spaSlopeNegative = value;
                RaisePropertyChanged(() => SpaSlopeNegative);
            }
        }

        /// <summary>
        /// Linear output mode (radio pair with OutMod360).
        /// </summary>
        public bool OutModLinear
        {
            get { return _outModLinear; }
            set
            {
                _outModLinear = value;
                RaisePropertyChanged(() => OutModLinear);
            }
        }

        /// <summary>
        /// Modulo 360 output mode.
        /// </summary>
        public bool OutMod360
        {
            get { return _outMod360; }
            set
            {
                _outMod360 = value;
                RaisePropertyChanged(() => OutMod360);
            }
        }

        /// <summary>
        /// Output at the first point, in %.
        /// </summary>
        public double OutMin
        {
            get { return _outMin; }
            set
            {
                _outMin = value;
                RaisePropertyChanged(() => OutMin);
            }
        }

        /// <summary>
        /// Output at the last point, in %.
        /// </summary>
        public double OutMax
        {
            get { return _outMax; }
            set
            {
                _outMax = value;
                RaisePropertyChanged(() => OutMax);
            }
        }

        /// <summary>
        /// Lowest allowed OutMin: 5 on ZMID5201/5202, else 0.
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
        /// Highest allowed OutMax: 95 on ZMID5201/5202, else 100.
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

        #endregion Options

        #region Input Kind

        /// <summary>
        /// The samples are analog output values (ZMID5201).
        /// </summary>
        public bool UseAnalog
        {
            get { return _useAnalog; }
            set
            {
                _useAnalog = value;
                RaisePropertyChanged(() => UseAnalog);
            }
        }

        /// <summary>
        /// The samples are PWM output values (ZMID5202).
        /// </summary>
        public bool UsePWM
        {
            get { return _usePWM; }
            set
            {
                _usePWM = value;
                RaisePropertyChanged(() => UsePWM);
            }
        }

        /// <summary>
        /// The samples are SENT output values (ZMID5203).
        /// </summary>
        public bool UseSENT
        {
            get { return _useSENT; }
            set
            {
                _useSENT = value;
                RaisePropertyChanged(() => UseSENT);
            }
        }

        /// <summary>
        /// "Visible" or "Collapsed": shown for ZMID5201 only.
        /// </summary>
        public string UseAnalogVisibility
        {
            get { return _useAnalogVisibility; }
            set
            {
                _useAnalogVisibility = value;
                RaisePropertyChanged(() => UseAnalogVisibility);
            }
        }

        /// <summary>
        /// "Visible" or "Collapsed": shown for ZMID5202 only.
        /// </summary>
        public string UsePWMVisibility
        {
            get { return _usePWMVisibility; }
            set
            {
                _usePWMVisibility = value;
                RaisePropertyChanged(() => UsePWMVisibility);
            }
        }

        /// <summary>
        /// "Visible" or "Collapsed": shown for ZMID5203 only.
        /// </summary>
        public string UseSENTVisibility
        {
            get { return _useSENTVisibility; }
            set
            {
                _useSENTVisibility = value;
                RaisePropertyChanged(() => UseSENTVisibility);
            }
        }

        /// <summary>
        /// Supply voltage of the analog samples.
        /// </summary>
        public double Vdd
        {
            get { return _vdd; }
            set
            {
                _vdd = value;
                RaisePropertyChanged(() => Vdd);
            }
        }

        #endregion Input Kind

        #region Results

        /// <summary>
        /// Calculated output offset.
        /// </summary>
        public string Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                RaisePropertyChanged(() => Offset);
            }
        }

        /// <summary>
        /// Calculated output slope.
        /// </summary>
        public string Slope
        {
            get { return _slope; }
            set
            {
                _slope = value;
                RaisePropertyChanged(() => Slope);
            }
        }

        /// <summary>
        /// Calculated lower clamp.
        /// </summary>
        public string ClampLow
        {
            get { return _clampLow; }
            set
            {
                _clampLow = value;
                RaisePropertyChanged(() => ClampLow);
            }
        }

        /// <summary>
        /// Calculated upper clamp.
        /// </summary>
        public string ClampHigh
        {
            get { return _clampHigh; }
            set
            {
                _clampHigh = value;
                RaisePropertyChanged(() => ClampHigh);
            }
        }

        /// <summary>
        /// Offset register value (hex).
        /// </summary>
        public string OffsetReg
        {
            get { return _offsetReg; }
            set
            {
                _offsetReg = value;
                RaisePropertyChanged(() => OffsetReg);
            }
        }

        /// <summary>
        /// Slope register value (hex).
        /// </summary>
        public string SlopeReg
        {
            get { return _slopeReg; }
            set
            {
                _slopeReg = value;
                RaisePropertyChanged(() => SlopeReg);
            }
        }

        /// <summary>
        /// Lower clamp register value (hex).
        /// </summary>
        public string ClampLowReg
        {
            get { return _clampLowReg; }
            set
            {
                _clampLowReg = value;
                RaisePropertyChanged(() => ClampLowReg);
            }
        }

        /// <summary>
        /// Upper clamp register value (hex).
        /// </summary>
        public string ClampHighReg
        {
            get { return _clampHighReg; }
            set
            {
                _clampHighReg = value;
                RaisePropertyChanged(() => ClampHighReg);
            }
        }

        /// <summary>
        /// Linearisation point 1 of the last calculation.
        /// </summary>
        public string LinInt1
        {
            get { return _linInt1; }
            set
            {
                _linInt1 = value;
                RaisePropertyChanged(() => LinInt1);
            }
        }

        /// <summary>
        /// Linearisation point 2 of the last calculation.
        /// </summary>
        public string LinInt2
        {
            get { return _linInt2; }
            set
            {
                _linInt2 = value;
                RaisePropertyChanged(() => LinInt2);
            }
        }

        /// <summary>
        /// Linearisation point 3 of the last calculation.
        /// </summary>
        public string LinInt3
        {
            get { return _linInt3; }
            set
            {
                _linInt3 = value;
                RaisePropertyChanged(() => LinInt3);
            }
        }

        /// <summary>
        /// Linearisation point 4 of the last calculation.
        /// </summary>
        public string LinInt4
        {
            get { return _linInt4; }
            set
            {
                _linInt4 = value;
                RaisePropertyChanged(() => LinInt4);
            }
        }

        /// <summary>
        /// Linearisation point 5 of the last calculation.
        /// </summary>
        public string LinInt5
        {
            get { return _linInt5; }
            set
            {
                _linInt5 = value;
                RaisePropertyChanged(() => LinInt5);
            }
        }

        /// <summary>
        /// Linearisation point 6 of the last calculation.
        /// </summary>
        public string LinInt6
        {
            get { return _linInt6; }
            set
            {
                _linInt6 = value;
                RaisePropertyChanged(() => LinInt6);
            }
        }

        /// <summary>
        /// Linearisation point 7 of the last calculation.
        /// </summary>
        public string LinInt7
        {
            get { return _linInt7; }
            set
            {
                _linInt7 = value;
                RaisePropertyChanged(() => LinInt7);
            }
        }

        /// <summary>
        /// Linearisation point 8 of the last calculation.
        /// </summary>
        public string LinInt8
        {
            get { return _linInt8; }
            set
            {
                _linInt8 = value;
                RaisePropertyChanged(() => LinInt8);
            }
        }

        /// <summary>
        /// Linearisation point 9 of the last calculation.
        /// </summary>
        public string LinInt9
        {
            get { return _linInt9; }
            set
            {
                _linInt9 = value;
                RaisePropertyChanged(() => LinInt9);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 1.
        /// </summary>
        public string LinInt1Reg
        {
            get { return _linInt1Reg; }
            set
            {
                _linInt1Reg = value;
                RaisePropertyChanged(() => LinInt1Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 2.
        /// </summary>
        public string LinInt2Reg
        {
            get { return _linInt2Reg; }
            set
            {
                _linInt2Reg = value;
                RaisePropertyChanged(() => LinInt2Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 3.
        /// </summary>
        public string LinInt3Reg
        {
            get { return _linInt3Reg; }
            set
            {
                _linInt3Reg = value;
                RaisePropertyChanged(() => LinInt3Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 4.
        /// </summary>
        public string LinInt4Reg
        {
            get { return _linInt4Reg; }
            set
            {
                _linInt4Reg = value;
                RaisePropertyChanged(() => LinInt4Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 5.
        /// </summary>
        public string LinInt5Reg
        {
            get { return _linInt5Reg; }
            set
            {
                _linInt5Reg = value;
                RaisePropertyChanged(() => LinInt5Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 6.
        /// </summary>
        public string LinInt6Reg
        {
            get { return _linInt6Reg; }
            set
            {
                _linInt6Reg = value;
                RaisePropertyChanged(() => LinInt6Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 7.
        /// </summary>
        public string LinInt7Reg
        {
            get { return _linInt7Reg; }
            set
            {
                _linInt7Reg = value;
                RaisePropertyChanged(() => LinInt7Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 8.
        /// </summary>
        public string LinInt8Reg
        {
            get { return _linInt8Reg; }
            set
            {
                _linInt8Reg = value;
                RaisePropertyChanged(() => LinInt8Reg);
            }
        }

        /// <summary>
        /// Register value (hex) of linearisation point 9.
        /// </summary>
        public string LinInt9Reg
        {
            get { return _linInt9Reg; }
            set
            {
                _linInt9Reg = value;
                RaisePropertyChanged(() => LinInt9Reg);
            }
        }

        #endregion Results
    }
}
