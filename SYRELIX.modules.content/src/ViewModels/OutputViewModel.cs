/*
 * Holds the bindable state of the signal measurement screen: commands, an OxyPlot model, the
 * latest and per-period values for modules 1 and 2, visibility and draw switches, and start, stop,
 * trigger and logging options. Each value sits in a private field. Its setter writes the field and
 * then calls RaisePropertyChanged, with no validation and no check for an unchanged value. The one
 * derived value is IsSingleModule. It has no field of its own and is read as the negation of
 * _isDualModule, so the IsDualModule setter must announce both names. Apart from that pair, no
 * property keeps another in step; related flags are set one by one from outside.
 */
using OxyPlot;
using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the output measurement screen: the plot, the start and stop button, the trigger and
    /// logging options, the traces to draw and the latest values of module 1 and 2.
    /// </summary>
    public class OutputViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// All three command fields start null and are only ever filled by their setters. Until a
        /// command is assigned, its button or menu action has nothing to run.
        /// </summary>
        private ICommand _startMeasurement;
        private ICommand _clearValue;
        private ICommand _selectMeasurementSaveFileCommand;
        /// <summary>
        /// Replacing the PlotModel instance goes through this field and notifies bindings. Adding
        /// series or points to the existing model does not pass through here. OxyPlot shows such
        /// changes only after InvalidatePlot is called on the model.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// Each measured quantity is stored as a pair: suffix 1 for module 1 and suffix 2 for
        /// module 2. The module 2 fields exist even when IsDualModule is false. They keep whatever
        /// was last assigned, because nothing in this class clears them.
        /// </summary>
        private double _sin1;
        private double _sin2;
        private double _cos1;
        private double _cos2;
        /// <summary>
        /// Sinn and Cosn are stored apart from Sin and Cos, and each has its own draw flag and its
        /// own visibility flags further down.
        /// </summary>
        private double _sinn1;
        private double _sinn2;
        private double _cosn1;
        private double _cosn2;
        private double _position1;
        private double _position2;
        private double _magnitude1;
        private double _magnitude2;
        /// <summary>
        /// The per-period results use the same pairing per module as the live values. They start at
        /// 0 until a triggered measurement assigns them.
        /// </summary>
        private double _sinVpp1;
        private double _sinVpp2;
        private double _cosVpp1;
        private double _cosVpp2;
        private double _sinnVpp1;
        private double _sinnVpp2;
        private double _cosnVpp1;
        private double _cosnVpp2;
        private double _sinOffset1;
        private double _sinOffset2;
        private double _cosOffset1;
        private double _cosOffset2;
        private double _ampMismatch1;
        private double _ampMismatch2;
        /// <summary>
        /// These visibility switches are bools, unlike the string visibilities of the menu banner.
        /// A view binding them to Visibility therefore needs a converter.
        /// </summary>
        private bool _angleCheckBoxVisibility;
        private bool _angleCheckBoxVisibility2;
        private bool _angleLabelVisibility;
        private bool _angleTextBoxVisibility;
        private bool _angleTextBoxVisibility2;
        /// <summary>
        /// The R1, R2, R1N and R2N groups each have a separate check box, label and text box flag.
        /// Nothing here keeps a group consistent, so a text box can be shown while its label stays
        /// hidden if only one flag is set.
        /// </summary>
        private bool _r1CheckBoxVisibility;
        private bool _r1LabelVisibility;
        private bool _r1TextBoxVisibility;
        private bool _r2CheckBoxVisibility;
        private bool _r2LabelVisibility;
        private bool _r2TextBoxVisibility;
        private bool _r1NCheckBoxVisibility;
        private bool _r1NLabelVisibility;
        private bool _r1NTextBoxVisibility;
        private bool _r2NCheckBoxVisibility;
        private bool _r2NLabelVisibility;
        private bool _r2NTextBoxVisibility;
        private bool _triggerBorderVisibility;
        private bool _debugTextVisibility;
        /// <summary>
        /// Unlike the menu banner's labels, these strings have no initial value and start null.
        /// Code reading DestinationPath must expect null until a file has been chosen.
        /// </summary>
        private string _debugText;
        private string _r1Label;
        private string _r2Label;
        private string _enOutputText;
        private string _startStopButtonLabel;
        private string _startStopButtonTooltip;
        private string _destinationPath;
        /// <summary>
        /// BufferSize starts at 0, a plot window of no time at all, until it is assigned. As it is
        /// in ms, a value of 5000 gives a window of 5 s.
        /// </summary>
        private int _bufferSize;
        /// <summary>
        /// Starts at 1, so trigger mode has one period to show even before any assignment. Nothing
        /// here rejects 0 or a negative count.
        /// </summary>
        private int _numOfPeriods = 1;
        /// <summary>
        /// All draw flags start false, so no trace is selected until they are assigned.
        /// </summary>
        private bool _drawSin1;
        private bool _drawSin2;
        private bool _drawCos1;
        private bool _drawCos2;
        private bool _drawSinn1;
        private bool _drawSinn2;
        private bool _drawCosn1;
        private bool _drawCosn2;
        private bool _drawAngle1;
        private bool _drawAngle2;
        /// <summary>
        /// Starting false means IsSingleModule reads true from the outset, without any notification
        /// having been raised.
        /// </summary>
        private bool _isDualModule;
        /// <summary>
        /// Starts true, so controls bound to it read the screen as idle before any measurement.
        /// StartStopButtonEnabled starts false, so the start button stays disabled until something
        /// enables it.
        /// </summary>
        private bool _measurementNotRunning = true;
        private bool _startStopButtonEnabled;
        /// <summary>
        /// SaveToFileBool and SaveToFileIsEnabled are independent. Disabling the check box does not
        /// clear a true SaveToFileBool, so anything that decides whether to log must look at the
        /// flag itself.
        /// </summary>
        private bool _saveToFileBool;
        private bool _saveToFileIsEnabled;
        /// <summary>
        /// ShowDevice and TriggerDevice are two separate bools each, not one choice. This class
        /// lets both TriggerDevice flags be true, or both false, at the same time.
        /// </summary>
        private bool _showDevice1;
        private bool _showDevice2;
        private bool _triggerDevice1;
        private bool _triggerDevice2;
        /// <summary>
        /// UseHighRes keeps its value when UseTrigger is turned off. The two are separate flags,
        /// and this class does not make one depend on the other.
        /// </summary>
        private bool _useTrigger;
        private bool _useHighRes;
        private bool _showPeriodDetectCircle;
        private bool _showSignalB;
        private bool _isAnalog;
        #endregion fields

        #region properties
        /// <summary>
        /// Starts or stops the measurement.
        /// </summary>
        public ICommand StartMeasurement
        {
            // One command serves as both start and stop. Only MeasurementNotRunning,
            // StartStopButtonLabel and StartStopButtonTooltip can show which action comes next,
            // and each changes only when it is assigned.
            get { return _startMeasurement; }
            set
            {
                _startMeasurement = value;
                RaisePropertyChanged(() => StartMeasurement);
            }
        }

        /// <summary>
        /// Clears the values and the plot.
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
        /// Opens a save dialog to choose the CSV file.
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

        /// <summary>
        /// The plot of the measured signals.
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
        /// Latest values of the signals and the angle of module 1 and 2, in mV and degrees.
        /// </summary>
        public double Sin1
        {
            get { return _sin1; }
            set
            {
                // Each value setter notifies on every write, even when the value is unchanged. If
                // each sample writes Sin, Cos, Sinn, Cosn, Position and Magnitude for both
                // modules, that is 6 × 2 = 12 notifications per sample.
                _sin1 = value;
                RaisePropertyChanged(() => Sin1);
            }
        }

        public double Sin2
        {
            get { return _sin2; }
            set
            {
                _sin2 = value;
                RaisePropertyChanged(() => Sin2);
            }
        }

        public double Cos1
        {
            get { return _cos1; }
            set
            {
                _cos1 = value;
                RaisePropertyChanged(() => Cos1);
            }
        }

        public double Cos2
        {
            get { return _cos2; }
            set
            {
                _cos2 = value;
                RaisePropertyChanged(() => Cos2);
            }
        }

        public double Sinn1
        {
            get { return _sinn1; }
            set
            {
                _sinn1 = value;
                RaisePropertyChanged(() => Sinn1);
            }
        }

        public double Sinn2
        {
            get { return _sinn2; }
            set
            {
                _sinn2 = value;
                RaisePropertyChanged(() => Sinn2);
            }
        }

        public double Cosn1
        {
            get { return _cosn1; }
            set
            {
                _cosn1 = value;
                RaisePropertyChanged(() => Cosn1);
            }
        }

        public double Cosn2
        {
            get { return _cosn2; }
            set
            {
                _cosn2 = value;
                RaisePropertyChanged(() => Cosn2);
            }
        }

        /// <summary>
        /// Position and Magnitude follow the same pairing per module, and like the other values
        /// they are not checked against any range.
        /// </summary>
        public double Position1
        {
            get { return _position1; }
            set
            {
                _position1 = value;
                RaisePropertyChanged(() => Position1);
            }
        }

        public double Position2
        {
            get { return _position2; }
            set
            {
                _position2 = value;
                RaisePropertyChanged(() => Position2);
            }
        }

        public double Magnitude1
        {
            get { return _magnitude1; }
            set
            {
                _magnitude1 = value;
                RaisePropertyChanged(() => Magnitude1);
            }
        }

        public double Magnitude2
        {
            get { return _magnitude2; }
            set
            {
                _magnitude2 = value;
                RaisePropertyChanged(() => Magnitude2);
            }
        }

        /// <summary>
        /// Per-period results of the triggered measurement: peak-to-peak values and offsets in mV
        /// and the amplitude mismatch.
        /// </summary>
        public double SinVpp1
        {
            // These properties are only written from outside. No per-period value here is computed
            // from the live Sin, Cos, Sinn or Cosn values.
            get { return _sinVpp1; }
            set
            {
                _sinVpp1 = value;
                RaisePropertyChanged(() => SinVpp1);
            }
        }

        public double SinVpp2
        {
            get { return _sinVpp2; }
            set
            {
                _sinVpp2 = value;
                RaisePropertyChanged(() => SinVpp2);
            }
        }

        public double CosVpp1
        {
            get { return _cosVpp1; }
            set
            {
                _cosVpp1 = value;
                RaisePropertyChanged(() => CosVpp1);
            }
        }

        public double CosVpp2
        {
            get { return _cosVpp2; }
            set
            {
                _cosVpp2 = value;
                RaisePropertyChanged(() => CosVpp2);
            }
        }

        public double SinnVpp1
        {
            get { return _sinnVpp1; }
            set
            {
                _sinnVpp1 = value;
                RaisePropertyChanged(() => SinnVpp1);
            }
        }

        public double SinnVpp2
        {
            get { return _sinnVpp2; }
            set
            {
                _sinnVpp2 = value;
                RaisePropertyChanged(() => SinnVpp2);
            }
        }

        public double CosnVpp1
        {
            get { return _cosnVpp1; }
            set
            {
                _cosnVpp1 = value;
                RaisePropertyChanged(() => CosnVpp1);
            }
        }

        public double CosnVpp2
        {
            get { return _cosnVpp2; }
            set
            {
                _cosnVpp2 = value;
                RaisePropertyChanged(() => CosnVpp2);
            }
        }

        public double SinOffset1
        {
            get { return _sinOffset1; }
            set
            {
                _sinOffset1 = value;
                RaisePropertyChanged(() => SinOffset1);
            }
        }

        public double SinOffset2
        {
            get { return _sinOffset2; }
            set
            {
                _sinOffset2 = value;
                RaisePropertyChanged(() => SinOffset2);
            }
        }

        public double CosOffset1
        {
            get { return _cosOffset1; }
            set
            {
                _cosOffset1 = value;
                RaisePropertyChanged(() => CosOffset1);
            }
        }

        public double CosOffset2
        {
            get { return _cosOffset2; }
            set
            {
                _cosOffset2 = value;
                RaisePropertyChanged(() => CosOffset2);
            }
        }

        /// <summary>
        /// The amplitude mismatch has no unit stated in this class. It is held as given, one value
        /// per module.
        /// </summary>
        public double AmpMismatch1
        {
            get { return _ampMismatch1; }
            set
            {
                _ampMismatch1 = value;
                RaisePropertyChanged(() => AmpMismatch1);
            }
        }

        public double AmpMismatch2
        {
            get { return _ampMismatch2; }
            set
            {
                _ampMismatch2 = value;
                RaisePropertyChanged(() => AmpMismatch2);
            }
        }

        /// <summary>
        /// Which signal controls are shown; the presenter sets them by output mode and module count.
        /// </summary>
        public bool AngleCheckBoxVisibility
        {
            // The angle check box and text box have separate flags for the second module, but
            // there is only one angle label flag for both modules.
            get { return _angleCheckBoxVisibility; }
            set
            {
                _angleCheckBoxVisibility = value;
                RaisePropertyChanged(() => AngleCheckBoxVisibility);
            }
        }

        public bool AngleCheckBoxVisibility2
        {
            get { return _angleCheckBoxVisibility2; }
            set
            {
                _angleCheckBoxVisibility2 = value;
                RaisePropertyChanged(() => AngleCheckBoxVisibility2);
            }
        }

        public bool AngleLabelVisibility
        {
            get { return _angleLabelVisibility; }
            set
            {
                _angleLabelVisibility = value;
                RaisePropertyChanged(() => AngleLabelVisibility);
            }
        }

        public bool AngleTextBoxVisibility
        {
            get { return _angleTextBoxVisibility; }
            set
            {
                _angleTextBoxVisibility = value;
                RaisePropertyChanged(() => AngleTextBoxVisibility);
            }
        }

        public bool AngleTextBoxVisibility2
        {
            get { return _angleTextBoxVisibility2; }
            set
            {
                _angleTextBoxVisibility2 = value;
                RaisePropertyChanged(() => AngleTextBoxVisibility2);
            }
        }

        /// <summary>
        /// The R1 group's flags do not depend on R1Label. Its header text and its visibility are
        /// assigned separately.
        /// </summary>
        public bool R1CheckBoxVisibility
        {
            get { return _r1CheckBoxVisibility; }
            set
            {
                _r1CheckBoxVisibility = value;
                RaisePropertyChanged(() => R1CheckBoxVisibility);
            }
        }

        public bool R1LabelVisibility
        {
            get { return _r1LabelVisibility; }
            set
            {
                _r1LabelVisibility = value;
                RaisePropertyChanged(() => R1LabelVisibility);
            }
        }

        public bool R1TextBoxVisibility
        {
            get { return _r1TextBoxVisibility; }
            set
            {
                _r1TextBoxVisibility = value;
                RaisePropertyChanged(() => R1TextBoxVisibility);
            }
        }

        public bool R2CheckBoxVisibility
        {
            get { return _r2CheckBoxVisibility; }
            set
            {
                _r2CheckBoxVisibility = value;
                RaisePropertyChanged(() => R2CheckBoxVisibility);
            }
        }

        public bool R2LabelVisibility
        {
            get { return _r2LabelVisibility; }
            set
            {
                _r2LabelVisibility = value;
                RaisePropertyChanged(() => R2LabelVisibility);
            }
        }

        public bool R2TextBoxVisibility
        {
            get { return _r2TextBoxVisibility; }
            set
            {
                _r2TextBoxVisibility = value;
                RaisePropertyChanged(() => R2TextBoxVisibility);
            }
        }

        public bool R1NCheckBoxVisibility
        {
            get { return _r1NCheckBoxVisibility; }
            set
            {
                _r1NCheckBoxVisibility = value;
                RaisePropertyChanged(() => R1NCheckBoxVisibility);
            }
        }

        public bool R1NLabelVisibility
        {
            get { return _r1NLabelVisibility; }
            set
            {
                _r1NLabelVisibility = value;
                RaisePropertyChanged(() => R1NLabelVisibility);
            }
        }

        public bool R1NTextBoxVisibility
        {
            get { return _r1NTextBoxVisibility; }
            set
            {
                _r1NTextBoxVisibility = value;
                RaisePropertyChanged(() => R1NTextBoxVisibility);
            }
        }

        public bool R2NCheckBoxVisibility
        {
            get { return _r2NCheckBoxVisibility; }
            set
            {
                _r2NCheckBoxVisibility = value;
                RaisePropertyChanged(() => R2NCheckBoxVisibility);
            }
        }

        public bool R2NLabelVisibility
        {
            get { return _r2NLabelVisibility; }
            set
            {
                _r2NLabelVisibility = value;
                RaisePropertyChanged(() => R2NLabelVisibility);
            }
        }

        public bool R2NTextBoxVisibility
        {
            get { return _r2NTextBoxVisibility; }
            set
            {
                _r2NTextBoxVisibility = value;
                RaisePropertyChanged(() => R2NTextBoxVisibility);
            }
        }

        public bool TriggerBorderVisibility
        {
            get { return _triggerBorderVisibility; }
            set
            {
                _triggerBorderVisibility = value;
                RaisePropertyChanged(() => TriggerBorderVisibility);
            }
        }

        /// <summary>
        /// DebugTextVisibility and DebugText are independent. Hiding the text does not clear it,
        /// and setting text does not show it.
        /// </summary>
        public bool DebugTextVisibility
        {
            get { return _debugTextVisibility; }
            set
            {
                _debugTextVisibility = value;
                RaisePropertyChanged(() => DebugTextVisibility);
            }
        }

        public string DebugText
        {
            get { return _debugText; }
            set
            {
                _debugText = value;
                RaisePropertyChanged(() => DebugText);
            }
        }

        /// <summary>
        /// Header of the R1 value column.
        /// </summary>
        public string R1Label
        {
            // This header starts null, so the column shows no heading until it is assigned.
            get { return _r1Label; }
            set
            {
                _r1Label = value;
                RaisePropertyChanged(() => R1Label);
            }
        }

        /// <summary>
        /// Header of the R2 value column.
        /// </summary>
        public string R2Label
        {
            get { return _r2Label; }
            set
            {
                _r2Label = value;
                RaisePropertyChanged(() => R2Label);
            }
        }

        public string EnOutputText
        {
            get { return _enOutputText; }
            set
            {
                _enOutputText = value;
                RaisePropertyChanged(() => EnOutputText);
            }
        }

        /// <summary>
        /// The label and tooltip of the start and stop button are plain strings, not derived from
        /// MeasurementNotRunning. They change only when assigned.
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
        /// Path of the CSV file the measurement is logged to.
        /// </summary>
        public string DestinationPath
        {
            // Holds only the path. Setting it neither checks nor creates the file, and it does not
            // switch SaveToFileBool on.
            get { return _destinationPath; }
            set
            {
                _destinationPath = value;
                RaisePropertyChanged(() => DestinationPath);
            }
        }

        /// <summary>
        /// Time window of the scrolling plot in ms.
        /// </summary>
        public int BufferSize
        {
            // No lower or upper limit is enforced, so 0 or a negative window is accepted as
            // written.
            get { return _bufferSize; }
            set
            {
                _bufferSize = value;
                RaisePropertyChanged(() => BufferSize);
            }
        }

        /// <summary>
        /// Number of signal periods shown in trigger mode.
        /// </summary>
        public int NumOfPeriods
        {
            // Accepts any int. The starting value of 1 is the only value this class itself
            // provides.
            get { return _numOfPeriods; }
            set
            {
                _numOfPeriods = value;
                RaisePropertyChanged(() => NumOfPeriods);
            }
        }

        /// <summary>
        /// Which traces are drawn; each change is saved in the user settings.
        /// </summary>
        public bool DrawSin1
        {
            // Each draw flag only records a choice. Turning one on or off does not add or remove
            // series in PlotModel here.
            get { return _drawSin1; }
            set
            {
                _drawSin1 = value;
                RaisePropertyChanged(() => DrawSin1);
            }
        }

        public bool DrawSin2
        {
            get { return _drawSin2; }
            set
            {
                _drawSin2 = value;
                RaisePropertyChanged(() => DrawSin2);
            }
        }

        public bool DrawCos1
        {
            get { return _drawCos1; }
            set
            {
                _drawCos1 = value;
                RaisePropertyChanged(() => DrawCos1);
            }
        }

        public bool DrawCos2
        {
            get { return _drawCos2; }
            set
            {
                _drawCos2 = value;
                RaisePropertyChanged(() => DrawCos2);
            }
        }

        public bool DrawSinn1
        {
            get { return _drawSinn1; }
            set
            {
                _drawSinn1 = value;
                RaisePropertyChanged(() => DrawSinn1);
            }
        }

        public bool DrawSinn2
        {
            get { return _drawSinn2; }
            set
            {
                _drawSinn2 = value;
                RaisePropertyChanged(() => DrawSinn2);
            }
        }

        public bool DrawCosn1
        {
            get { return _drawCosn1; }
            set
            {
                _drawCosn1 = value;
                RaisePropertyChanged(() => DrawCosn1);
            }
        }

        public bool DrawCosn2
        {
            get { return _drawCosn2; }
            set
            {
                _drawCosn2 = value;
                RaisePropertyChanged(() => DrawCosn2);
            }
        }

        /// <summary>
        /// The angle traces have their own draw flags, apart from the signal traces, one per
        /// module.
        /// </summary>
        public bool DrawAngle1
        {
            get { return _drawAngle1; }
            set
            {
                _drawAngle1 = value;
                RaisePropertyChanged(() => DrawAngle1);
            }
        }

        public bool DrawAngle2
        {
            get { return _drawAngle2; }
            set
            {
                _drawAngle2 = value;
                RaisePropertyChanged(() => DrawAngle2);
            }
        }

        /// <summary>
        /// True when both modules of a dual comboard are measured.
        /// </summary>
        public bool IsDualModule
        {
            // Returns the stored field. IsSingleModule reads the same field and negates it.
            get { return _isDualModule; }
            set
            {
                // The field is written first, so both notifications below report values that
                // already agree with each other.
                _isDualModule = value;
                RaisePropertyChanged(() => IsDualModule);
                // IsSingleModule has no setter and no field, so it is never announced on its own.
                // Without this line, bindings to IsSingleModule would keep showing the value from
                // before the change.
                RaisePropertyChanged(() => IsSingleModule);
            }
        }

        public bool MeasurementNotRunning
        {
            get { return _measurementNotRunning; }
            set
            {
                // Kept apart from StartStopButtonEnabled. A running measurement does not disable
                // the button through this class.
                _measurementNotRunning = value;
                RaisePropertyChanged(() => MeasurementNotRunning);
            }
        }

        public bool StartStopButtonEnabled
        {
            get { return _startStopButtonEnabled; }
            set
            {
                // Starts false and is changed only by assignment. It does not follow
                // MeasurementNotRunning.
                _startStopButtonEnabled = value;
                RaisePropertyChanged(() => StartStopButtonEnabled);
            }
        }

        /// <summary>
        /// True to log the measurement to the CSV file.
        /// </summary>
        public bool SaveToFileBool
        {
            // Holds the logging choice even when DestinationPath is still null. Pairing the two is
            // left to whoever reads them.
            get { return _saveToFileBool; }
            set
            {
                _saveToFileBool = value;
                RaisePropertyChanged(() => SaveToFileBool);
            }
        }

        public bool SaveToFileIsEnabled
        {
            get { return _saveToFileIsEnabled; }
            set
            {
                _saveToFileIsEnabled = value;
                RaisePropertyChanged(() => SaveToFileIsEnabled);
            }
        }

        public bool ShowDevice1
        {
            get { return _showDevice1; }
            set
            {
                _showDevice1 = value;
                RaisePropertyChanged(() => ShowDevice1);
            }
        }

        public bool ShowDevice2
        {
            get { return _showDevice2; }
            set
            {
                _showDevice2 = value;
                RaisePropertyChanged(() => ShowDevice2);
            }
        }

        /// <summary>
        /// Which module the trigger follows.
        /// </summary>
        public bool TriggerDevice1
        {
            // Setting one trigger flag does not clear the other, so a caller choosing module 1
            // must also set TriggerDevice2 false itself.
            get { return _triggerDevice1; }
            set
            {
                _triggerDevice1 = value;
                RaisePropertyChanged(() => TriggerDevice1);
            }
        }

        public bool TriggerDevice2
        {
            get { return _triggerDevice2; }
            set
            {
                _triggerDevice2 = value;
                RaisePropertyChanged(() => TriggerDevice2);
            }
        }

        /// <summary>
        /// True for the triggered (per period) measurement instead of the scrolling one.
        /// </summary>
        public bool UseTrigger
        {
            // Switching UseTrigger changes neither NumOfPeriods nor BufferSize. Both keep their
            // last values for when the other mode is used again.
            get { return _useTrigger; }
            set
            {
                _useTrigger = value;
                RaisePropertyChanged(() => UseTrigger);
            }
        }

        /// <summary>
        /// True for the high resolution trigger mode.
        /// </summary>
        public bool UseHighRes
        {
            get { return _useHighRes; }
            set
            {
                _useHighRes = value;
                RaisePropertyChanged(() => UseHighRes);
            }
        }

        /// <summary>
        /// True while the signal period is being detected.
        /// </summary>
        public bool ShowPeriodDetectCircle
        {
            // Starts false and stays as assigned. Nothing here turns it off when the measurement
            // stops.
            get { return _showPeriodDetectCircle; }
            set
            {
                _showPeriodDetectCircle = value;
                RaisePropertyChanged(() => ShowPeriodDetectCircle);
            }
        }

        public bool ShowSignalB
        {
            // Starts false, and is changed only by assignment.
            get { return _showSignalB; }
            set
            {
                _showSignalB = value;
                RaisePropertyChanged(() => ShowSignalB);
            }
        }

        /// <summary>
        /// True when the sensor output is analog.
        /// </summary>
        public bool isAnalog
        {
            // The notification names the property exactly as declared, isAnalog, so listeners
            // match that name.
            get { return _isAnalog; }
            set
            {
                _isAnalog = value;
                RaisePropertyChanged(() => isAnalog);
            }
        }

        /// <summary>
        /// True when only one module is measured, the opposite of IsDualModule.
        /// </summary>
        public bool IsSingleModule
        {
            // Computed on every read, so it always agrees with _isDualModule. A change is
            // announced only when it goes through the IsDualModule setter. Writing _isDualModule
            // directly would update both values silently.
            get { return !_isDualModule; }
        }
        #endregion properties
    }
}
