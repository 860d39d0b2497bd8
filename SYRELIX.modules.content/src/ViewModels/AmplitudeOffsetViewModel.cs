/*
 * Holds the bindable state of the calibration screen: commands, button enables, R1/R2
 * coefficients, live sample readouts and the plot. Most setters return early when the value is
 * unchanged and otherwise raise PropertyChanged with the property's name. The presenter listens to
 * that event for the two overall values. The sample readouts and PlotModel raise on every write.
 */
using System.Windows.Input;
using SYRELIX.infrastructure;
using OxyPlot;
using SYRELIX.modules.content.ViewModels.Interfaces;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Has no logic of its own; the presenter sets every property and reacts only to R1OverallValue
    /// and R2OverallValue changes.
    /// </summary>
    public class AmplitudeOffsetViewModel : ViewModelBase, IAmplitudeOffsetViewModel
    {
		private ICommand _startCalibration;
        /// <summary>
        /// Bound to the calibration button; the presenter assigns a new DelegateCommand each time
        /// it initialises.
        /// </summary>
        public ICommand StartCalibration
        {
            get { return _startCalibration; }
            set
            {
                if (_startCalibration == value)
                    return;
                _startCalibration = value;
                RaisePropertyChanged("StartCalibration");
            }
        }

		private ICommand _continuousRead;
        public ICommand ContinuousRead
        {
            get { return _continuousRead; }
            set
            {
                if (_continuousRead == value)
                    return;
                _continuousRead = value;
                RaisePropertyChanged("ContinuousRead");
            }
        }
        /// <summary>
        /// Switches between the start and stop captions while a continuous read is running.
        /// </summary>
        private string _continuousReadLabel;
        public string ContinuousReadLabel
        {
            get
            {
                return _continuousReadLabel;
            }
            set
            {
                if (_continuousReadLabel == value)
                    return;
                _continuousReadLabel = value;
                RaisePropertyChanged("ContinuousReadLabel");
            }
        }

		/// <summary>
		/// Both enable flags follow the communication state set by the presenter; Read is also
		/// switched off during a calibration capture.
		/// </summary>
		private bool _enableCalibrationButton;
        public bool EnableCalibrationButton
        {
            get
            {
                return _enableCalibrationButton;
            }
            set
            {
                if (_enableCalibrationButton == value)
                    return;
                _enableCalibrationButton = value;
                RaisePropertyChanged("EnableCalibrationButton");
            }
        }

		private bool _enableReadButton;
        public bool EnableReadButton
        {
            get
            {
                return _enableReadButton;
            }
            set
            {
                if (_enableReadButton == value)
                    return;
                _enableReadButton = value;
                RaisePropertyChanged("EnableReadButton");
            }
        }

	
		/// <summary>
		/// Overall values are what the user edits: factor × offset with the phase-inversion sign
		/// removed. Factor 2 and offset -50 on an inverted channel therefore read 100.
		/// </summary>
		private int _r1OverallValue = 0;
        public int R1OverallValue
        {
            get
            {
                return _r1OverallValue;
            }
            set
            {
                // The early return matters here. The presenter writes the rounded overall value
                // back from inside its own change handler, and an unchanged value raises no second
                // notification.
                if (_r1OverallValue == value)
                    return;
                _r1OverallValue = value;
                RaisePropertyChanged("R1OverallValue");
            }
        }

		private int _r2OverallValue = 0;
        public int R2OverallValue
        {
            get
            {
                return _r2OverallValue;
            }
            set
            {
                if (_r2OverallValue == value)
                    return;
                _r2OverallValue = value;
                RaisePropertyChanged("R2OverallValue");
            }
        }

		/// <summary>
		/// Holds 2 or 4 once loaded; it stays 0 until the presenter reads the register collections.
		/// </summary>
		private int _r1MultiplicationFactorValue = 0;
        public int R1MultiplicationFactorValue
        {
            get
            {
                return _r1MultiplicationFactorValue;
            }
            set
            {
                if (_r1MultiplicationFactorValue == value)
                    return;
                _r1MultiplicationFactorValue = value;
                RaisePropertyChanged("R1MultiplicationFactorValue");
            }
        }

		private int _r2MultiplicationFactorValue = 0;
        public int R2MultiplicationFactorValue
        {
            get
            {
                return _r2MultiplicationFactorValue;
            }
            set
            {
                if (_r2MultiplicationFactorValue == value)
                    return;
                _r2MultiplicationFactorValue = value;
                RaisePropertyChanged("R2MultiplicationFactorValue");
            }
        }

		/// <summary>
		/// Ranges over -63..63 as decoded or clamped by the presenter and includes the inversion
		/// sign. It is packed as 7-bit sign-magnitude.
		/// </summary>
		private int _r1AmplitudeOffsetValue = 0;
        public int R1AmplitudeOffsetValue
        {
            get
            {
                return _r1AmplitudeOffsetValue;
            }
            set
            {
                if (_r1AmplitudeOffsetValue == value)
                    return;
                _r1AmplitudeOffsetValue = value;
                RaisePropertyChanged("R1AmplitudeOffsetValue");
            }
        }

		private int _r2AmplitudeOffsetValue = 0;
        public int R2AmplitudeOffsetValue
        {
            get
            {
                return _r2AmplitudeOffsetValue;
            }
            set
            {
                if (_r2AmplitudeOffsetValue == value)
                    return;
                _r2AmplitudeOffsetValue = value;
                RaisePropertyChanged("R2AmplitudeOffsetValue");
            }
        }

        /// <summary>
        /// The sample readouts have no equality check, so each redraw raises a notification even
        /// when the numbers repeat.
        /// </summary>
        private int _cosineValue;
        public int CosineValue
        {
            get
            {
                return _cosineValue;
            }
            set
            {
                _cosineValue = value;
                RaisePropertyChanged("CosineValue");
            }
        }

        private int _cosineMax;
        public int CosineMax
        {
            get
            {
                return _cosineMax;
            }
            set
            {
                _cosineMax = value;
                RaisePropertyChanged("CosineMax");
            }
        }

        private int _cosineMin;
        public int CosineMin
        {
            get
            {
                return _cosineMin;
            }
            set
            {
                _cosineMin = value;
                RaisePropertyChanged("CosineMin");
            }
        }

        private int _sineValue;
        public int SineValue
        {
            get
            {
                return _sineValue;
            }
            set
            {
                _sineValue = value;
                RaisePropertyChanged("SineValue");
            }
        }

        private int _sineMax;
        public int SineMax
        {
            get
            {
                return _sineMax;
            }
            set
            {
                _sineMax = value;
                RaisePropertyChanged("SineMax");
            }
        }

        private int _sineMin;
        public int SineMin
        {
            get
            {
                return _sineMin;
            }
            set
            {
                _sineMin = value;
                RaisePropertyChanged("SineMin");
            }
        }
        

		/// <summary>
		/// Raised on every assignment so the view picks up the new model that each SetupGraph call
		/// creates.
		/// </summary>
		private PlotModel _plotModel;
		public PlotModel PlotModel
        {
            get
            {
				return _plotModel;
			}
			set
            {
                _plotModel = value;
				RaisePropertyChanged("PlotModel");
			}
        }

		/// <summary>
		/// Set to true after a capture that has at least two points per channel.
		/// </summary>
		private bool _measurementComplete;
		public bool MeasurementComplete
        {
			get
            {
				return _measurementComplete;
			}
			set
            {
                if (_measurementComplete == value)
                    return;
                _measurementComplete = value;
                RaisePropertyChanged("MeasurementComplete");
			}
        }

        /// <summary>
        /// R1Color is true when the channels are swapped and R2Color when they are not, so exactly
        /// one of them is set once the swap bit has been read.
        /// </summary>
        private bool _r1Color;
        public bool R1Color
        {
            get
            {
                return _r1Color;
            }
            set
            {
                if (_r1Color == value)
                    return;
                _r1Color = value;
                RaisePropertyChanged("R1Color");
            }
        }

        private bool _r2Color;
        public bool R2Color
        {
            get
            {
                return _r2Color;
            }
            set
            {
                if (_r2Color == value)
                    return;
                _r2Color = value;
                RaisePropertyChanged("R2Color");
            }
        }

        /// <summary>
        /// The localized channel name plus " (Sine)" or " (Cosine)", chosen by the swap bit.
        /// </summary>
        private string _r1Label;
        public string R1Label
        {
            get
            {
                return _r1Label;
            }
            set
            {
                if (_r1Label == value)
                    return;
                _r1Label = value;
                RaisePropertyChanged("R1Label");
            }
        }

        private string _r2Label;
        public string R2Label
        {
            get
            {
                return _r2Label;
            }
            set
            {
                if (_r2Label == value)
                    return;
                _r2Label = value;
                RaisePropertyChanged("R2Label");
            }
        }
    }
}
