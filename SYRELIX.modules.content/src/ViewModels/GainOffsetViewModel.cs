/*
 * Holds the bindable state for a view of gain, offset, AGC and transmitter-current settings. Each
 * register-like quantity has a slider integer plus separate hexadecimal, decimal and binary
 * strings, along with tooltips, visibility and enable flags, and ICommand slots for increment,
 * decrement, refresh and text-changed actions. The class never converts between these forms and
 * never runs a command: other code writes the values and assigns the commands, and each setter
 * stores the value and raises a change notification so a bound view re-reads it. Only two values
 * are derived here: TxCurrentLabel, which follows the decimal display flag and is re-announced
 * through UpdateLabels from several setters, and AgcEnabled, which is its own flag combined with
 * MeasurementNotRunning.
 */
using System.Windows.Input;
using SYRELIX.infrastructure;
using Microsoft.Practices.Prism.Commands;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Every setter calls the inherited RaisePropertyChanged with a lambda that names the property,
    /// so a rename carries through to the notification instead of leaving a stale string. No setter
    /// compares the old and new values, so assigning an unchanged value still raises a notification
    /// and makes bound controls refresh.
    /// </summary>
    public class GainOffsetViewModel : ViewModelBase
    {
        /// <summary>
        /// Number-base display flags. Nothing here keeps IsHex, IsBin and IsDec mutually exclusive:
        /// setting one leaves the other two as they were, so the code that switches the base has to
        /// clear the others itself.
        /// </summary>
        private bool _isHex;
        private bool _isBin;
        /// <summary>
        /// These flags have no initializer and so start false, unlike the group of flags near the
        /// end of the class that start true.
        /// </summary>
        private bool _sinCosOffsetVisibility;
        private bool _masterGainBoostVisiblity;
        private bool _refreshAgcVisibility;
        private bool _agcValueVisibility;
        private bool _txCurrentHexIsReadOnly;
        private bool _txCurrentDecIsReadOnly;
        private bool _txCurrentBinIsReadOnly;
        private bool _txCurrentIncrementIsEnabled;
        private bool _txCurrentDecrementIsEnabled;
        private bool _txCurrentButtonIsChecked;
        /// <summary>
        /// Stored and exposed for binding only; no member of the class applies the mask to any
        /// value.
        /// </summary>
        private uint _mask;
        /// <summary>
        /// Unsigned, while the MasterGainSlider it sits beside is a signed int; neither setter
        /// checks the slider against this maximum.
        /// </summary>
        private uint _masterGainSliderMax;
        /// <summary>
        /// Selection indices and slider positions are plain ints with no range checks in their
        /// setters. Negative or too-large values are stored as given.
        /// </summary>
        private int _chargePumpIndex;
        private int _agcControlIndex;
        private int _masterGainBoostIndex;
        private int _masterGainSlider;
        private int _fineGainR1Slider;
        private int _fineGainR2Slider;
        private int _offsetR1Slider;
        private int _offsetR2Slider;
        /// <summary>
        /// TxFrequency and the offset range are doubles. The offset range is not tied to the
        /// integer offset sliders anywhere in this class.
        /// </summary>
        private double _txFrequency;
        private double _offsetMin;
        private double _offsetMax;
        /// <summary>
        /// Tooltip texts have no initializer and start null, unlike the value strings at the end of
        /// the class, which start as "" or "0".
        /// </summary>
        private string _txCurrentToolTip;
        private string _r1CoilOffsetToolTip;
        private string _r2CoilOffsetToolTip;
        private string _r1FineGainToolTip;
        private string _r2FineGainToolTip;
        private string _agcValueToolTip;
        private string _masterGainToolTip;
        /// <summary>
        /// Command slots start null. A control bound to one of them has nothing to execute until
        /// outside code assigns a command through the matching property.
        /// </summary>
        private ICommand _refreshAgcCommand;
        private ICommand _txCurrentIncrementCommand;
        private ICommand _txCurrentDecrementCommand;
        private ICommand _masterGainIncrementCommand;
        private ICommand _masterGainDecrementCommand;
        private ICommand _intCyclesIncrementCommand;
        private ICommand _intCyclesDecrementCommand;
        private ICommand _fineGainR1IncrementCommand;
        private ICommand _fineGainR1DecrementCommand;
        private ICommand _fineGainR2IncrementCommand;
        private ICommand _fineGainR2DecrementCommand;
        private ICommand _offsetR1IncrementCommand;
        private ICommand _offsetR1DecrementCommand;
        private ICommand _offsetR2IncrementCommand;
        private ICommand _offsetR2DecrementCommand;
        private ICommand _sinCompensationIncrementCommand;
        private ICommand _sinCompensationDecrementCommand;
        private ICommand _cosCompensationIncrementCommand;
        private ICommand _cosCompensationDecrementCommand;
        private ICommand _sinCompensationTextBoxChangedCommand;
        private ICommand _cosCompensationTextBoxChangedCommand;
        private int _systemConfiguration3Slider;
        private int _systemConfiguration4Slider;
        private ICommand _systemConfiguration3IncrementCommand;
        private ICommand _systemConfiguration3DecrementCommand;
        private ICommand _systemConfiguration4IncrementCommand;
        private ICommand _systemConfiguration4DecrementCommand;
        private ICommand _getTXFrequencyCommand;

        /// <summary>
        /// Offset range published for binding. Nothing in the class clamps OffsetR1Slider or
        /// OffsetR2Slider to OffsetMin and OffsetMax, or checks that OffsetMin stays below
        /// OffsetMax.
        /// </summary>
        public double OffsetMin
        {
            get
            {
                return _offsetMin;
            }
            set
            {
                _offsetMin = value;
                RaisePropertyChanged(() => OffsetMin);
            }
        }

        public double OffsetMax
        {
            get
            {
                return _offsetMax;
            }
            set
            {
                _offsetMax = value;
                RaisePropertyChanged(() => OffsetMax);
            }
        }

        /// <summary>
        /// Starts true through the _txFrequencyVisibility initializer near the end of the class.
        /// </summary>
        public bool TxFrequencyVisibility
        {
            get
            {
                return _txFrequencyVisibility;
            }
            set
            {
                _txFrequencyVisibility = value;
                RaisePropertyChanged(() => TxFrequencyVisibility);
            }
        }

        /// <summary>
        /// The tooltip properties are set only from outside and start null, so a bound tooltip
        /// shows nothing until code assigns a text.
        /// </summary>
        public string TxCurrentToolTip
        {
            get
            {
                return _txCurrentToolTip;
            }
            set
            {
                _txCurrentToolTip = value;
                RaisePropertyChanged(() => TxCurrentToolTip);
            }
        }

        public string R1CoilOffsetToolTip
        {
            get
            {
                return _r1CoilOffsetToolTip;
            }
            set
            {
                _r1CoilOffsetToolTip = value;
                RaisePropertyChanged(() => R1CoilOffsetToolTip);
            }
        }

        public string R2CoilOffsetToolTip
        {
            get
            {
                return _r2CoilOffsetToolTip;
            }
            set
            {
                _r2CoilOffsetToolTip = value;
                RaisePropertyChanged(() => R2CoilOffsetToolTip);
            }
        }

        public string R1FineGainToolTip
        {
            get
            {
                return _r1FineGainToolTip;
            }
            set
            {
                _r1FineGainToolTip = value;
                RaisePropertyChanged(() => R1FineGainToolTip);
            }
        }

        public string R2FineGainToolTip
        {
            get
            {
                return _r2FineGainToolTip;
            }
            set
            {
                _r2FineGainToolTip = value;
                RaisePropertyChanged(() => R2FineGainToolTip);
            }
        }

        public string AGCValueToolTip
        {
            get
            {
                return _agcValueToolTip;
            }
            set
            {
                _agcValueToolTip = value;
                RaisePropertyChanged(() => AGCValueToolTip);
            }
        }

        public string MasterGainToolTip
        {
            get
            {
                return _masterGainToolTip;
            }
            set
            {
                _masterGainToolTip = value;
                RaisePropertyChanged(() => MasterGainToolTip);
            }
        }

        /// <summary>
        /// Read-only with no backing field and no notification: it always reports false, whatever
        /// else changes in the view model.
        /// </summary>
        public bool Gain2Visibility
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The class never assigns TxFrequency itself. It changes only when outside code sets it,
        /// and every set raises a notification even if the number is the same.
        /// </summary>
        public double TxFrequency
        {
            get
            {
                return _txFrequency;
            }
            set
            {
                _txFrequency = value;
                RaisePropertyChanged(() => TxFrequency);
            }
        }

        /// <summary>
        /// The setter raises a notification, so a command assigned after the view has bound is
        /// still picked up by the binding.
        /// </summary>
        public ICommand GetTXFrequencyCommand
        {
            get
            {
                return _getTXFrequencyCommand;
            }
            set
            {
                _getTXFrequencyCommand = value;
                RaisePropertyChanged(() => GetTXFrequencyCommand);
            }
        }


        /// <summary>
        /// SystemConfiguration3Hex, Dec and Bin are three independent strings. Setting one does not
        /// update the others or SystemConfiguration3Slider, so code that changes the underlying
        /// value must set all of them to keep the displays consistent.
        /// </summary>
        public string SystemConfiguration3Hex
        {
            get
            {
                return _systemConfiguration3Hex;
            }
            set
            {
                _systemConfiguration3Hex = value;
                RaisePropertyChanged(() => SystemConfiguration3Hex);
            }
        }

        /// <summary>
        /// Starts true through its field initializer, as does AgcControlVisibility below.
        /// </summary>
        public bool ChargePumpAndCycleVisibility
        {
            get
            {
                return _chargePumpAndCycleVisibility;
            }
            set
            {
                _chargePumpAndCycleVisibility = value;
                RaisePropertyChanged(() => ChargePumpAndCycleVisibility);
            }
        }

        public bool AgcControlVisibility
        {
            get
            {
                return _agcControlVisibility;
            }
            set
            {
                _agcControlVisibility = value;
                RaisePropertyChanged(() => AgcControlVisibility);
            }
        }

        /// <summary>
        /// Starts false because its field has no initializer.
        /// </summary>
        public bool SinCosOffsetVisibility
        {
            get
            {
                return _sinCosOffsetVisibility;
            }
            set
            {
                _sinCosOffsetVisibility = value;
                RaisePropertyChanged(() => SinCosOffsetVisibility);
            }
        }

        /// <summary>
        /// Like the Hex form above, SystemConfiguration3Dec is a separate string with no parsing or
        /// validation; any text, including non-numeric text, is stored as given.
        /// </summary>
        public string SystemConfiguration3Dec
        {
            get
            {
                return _systemConfiguration3Dec;
            }
            set
            {
                _systemConfiguration3Dec = value;
                RaisePropertyChanged(() => SystemConfiguration3Dec);
            }
        }

        public string SystemConfiguration3Bin
        {
            get
            {
                return _systemConfiguration3Bin;
            }
            set
            {
                _systemConfiguration3Bin = value;
                RaisePropertyChanged(() => SystemConfiguration3Bin);
            }
        }

        /// <summary>
        /// SystemConfiguration4 follows the same pattern as SystemConfiguration3: three unlinked
        /// strings plus a separate slider.
        /// </summary>
        public string SystemConfiguration4Hex
        {
            get
            {
                return _systemConfiguration4Hex;
            }
            set
            {
                _systemConfiguration4Hex = value;
                RaisePropertyChanged(() => SystemConfiguration4Hex);
            }
        }

        public string SystemConfiguration4Dec
        {
            get
            {
                return _systemConfiguration4Dec;
            }
            set
            {
                _systemConfiguration4Dec = value;
                RaisePropertyChanged(() => SystemConfiguration4Dec);
            }
        }

        public string SystemConfiguration4Bin
        {
            get
            {
                return _systemConfiguration4Bin;
            }
            set
            {
                _systemConfiguration4Bin = value;
                RaisePropertyChanged(() => SystemConfiguration4Bin);
            }
        }


        /// <summary>
        /// The slider integers for SystemConfiguration3 and SystemConfiguration4 are not derived
        /// from or written back to their Hex, Dec and Bin strings; keeping them in step is up to
        /// whoever sets them.
        /// </summary>
        public int SystemConfiguration3Slider
        {
            get
            {
                return _systemConfiguration3Slider;
            }
            set
            {
                _systemConfiguration3Slider = value;
                RaisePropertyChanged(() => SystemConfiguration3Slider);

            }
        }

        public int SystemConfiguration4Slider
        {
            get
            {
                return _systemConfiguration4Slider;
            }
            set
            {
                _systemConfiguration4Slider = value;
                RaisePropertyChanged(() => SystemConfiguration4Slider);

            }
        }





        /// <summary>
        /// Increment and decrement command slots for the two system-configuration values. Like
        /// every command here they are only stored; what a step does is decided by the assigned
        /// command.
        /// </summary>
        public ICommand SystemConfiguration3IncrementCommand
        {
            get
            {
                return _systemConfiguration3IncrementCommand;
            }
            set
            {
                _systemConfiguration3IncrementCommand = value;
                RaisePropertyChanged(() => SystemConfiguration3IncrementCommand);
            }
        }

        public ICommand SystemConfiguration3DecrementCommand
        {
            get
            {
                return _systemConfiguration3DecrementCommand;
            }
            set
            {
                _systemConfiguration3DecrementCommand = value;
                RaisePropertyChanged(() => SystemConfiguration3DecrementCommand);
            }
        }

        public ICommand SystemConfiguration4IncrementCommand
        {
            get
            {
                return _systemConfiguration4IncrementCommand;
            }
            set
            {
                _systemConfiguration4IncrementCommand = value;
                RaisePropertyChanged(() => SystemConfiguration4IncrementCommand);
            }
        }

        public ICommand SystemConfiguration4DecrementCommand
        {
            get
            {
                return _systemConfiguration4DecrementCommand;
            }
            set
            {
                _systemConfiguration4DecrementCommand = value;
                RaisePropertyChanged(() => SystemConfiguration4DecrementCommand);
            }
        }


        /// <summary>
        /// After storing the value, the setter calls UpdateLabels, which re-announces
        /// TxCurrentLabel. That label depends only on _isDec, so a new mask value itself never
        /// changes the label text.
        /// </summary>
        public uint Mask
        {
            get
            {
                return _mask;
            }
            set
            {
                _mask = value;
                RaisePropertyChanged(() => Mask);
                UpdateLabels();
            }
        }

        /// <summary>
        /// The setter also calls UpdateLabels. MasterGainSlider is not clamped to this value when
        /// either one changes.
        /// </summary>
        public uint MasterGainSliderMax
        {
            get
            {
                return _masterGainSliderMax;
            }
            set
            {
                _masterGainSliderMax = value;
                RaisePropertyChanged(() => MasterGainSliderMax);
                UpdateLabels();
            }
        }

        /// <summary>
        /// The setter stores the index and calls UpdateLabels. No range check is made against any
        /// list of boost options.
        /// </summary>
        public int MasterGainBoostIndex
        {
            get
            {
                return _masterGainBoostIndex;
            }
            set
            {
                _masterGainBoostIndex = value;
                RaisePropertyChanged(() => MasterGainBoostIndex);
                UpdateLabels();
            }
        }

        /// <summary>
        /// Switching the display from decimal to hex means setting IsHex true and IsDec false. Only
        /// the IsDec change alters TxCurrentLabel, which then reads "Tx Bias Current" without the
        /// unit; both setters re-announce the label.
        /// </summary>
        public bool IsHex
        {
            get
            {
                return _isHex;
            }
            set
            {
                _isHex = value;
                RaisePropertyChanged(() => IsHex);
                UpdateLabels();
            }
        }

        /// <summary>
        /// Calls UpdateLabels like IsHex. With IsBin true and IsDec still true, the label keeps its
        /// unit, because only _isDec is consulted.
        /// </summary>
        public bool IsBin
        {
            get
            {
                return _isBin;
            }
            set
            {
                _isBin = value;
                RaisePropertyChanged(() => IsBin);
                UpdateLabels();
            }
        }

        /// <summary>
        /// _isDec starts true, so the label first reads "Tx Bias Current [µA]" until IsDec is set
        /// false.
        /// </summary>
        public bool IsDec
        {
            get
            {
                return _isDec;
            }
            set
            {
                _isDec = value;
                RaisePropertyChanged(() => IsDec);
                UpdateLabels();
            }
        }


        /// <summary>
        /// The property name is spelled MasterGainBoostVisiblity, and bindings must use that exact
        /// spelling. Its setter also calls UpdateLabels.
        /// </summary>
        public bool MasterGainBoostVisiblity
        {
            get
            {
                return _masterGainBoostVisiblity;
            }
            set
            {
                _masterGainBoostVisiblity = value;
                RaisePropertyChanged(() => MasterGainBoostVisiblity);
                UpdateLabels();
            }
        }


        /// <summary>
        /// Starts true through its field initializer, and calls UpdateLabels on every set.
        /// </summary>
        public bool MasterGainVisibility
        {
            get
            {
                return _masterGainVisibility;
            }
            set
            {
                _masterGainVisibility = value;
                RaisePropertyChanged(() => MasterGainVisibility);
                UpdateLabels();
            }
        }

        /// <summary>
        /// Unlike AgcValueVisibility below, this setter does not call UpdateLabels.
        /// </summary>
        public bool RefreshAgcVisibility
        {
            get
            {
                return _refreshAgcVisibility;
            }
            set
            {
                _refreshAgcVisibility = value;
                RaisePropertyChanged(() => RefreshAgcVisibility);
            }
        }

        /// <summary>
        /// Starts false. Its setter re-announces TxCurrentLabel through UpdateLabels, although the
        /// label text does not depend on this flag.
        /// </summary>
        public bool AgcValueVisibility
        {
            get
            {
                return _agcValueVisibility;
            }
            set
            {
                _agcValueVisibility = value;
                RaisePropertyChanged(() => AgcValueVisibility);
                UpdateLabels();
            }
        }

        /// <summary>
        /// TxCurrentLabel is computed and has no setter of its own, so raising its notification
        /// here is the only way a binding learns that its text may have changed. Several setters
        /// above call this method for that reason. A new computed label would need its own
        /// RaisePropertyChanged line added here.
        /// </summary>
        private void UpdateLabels()
        {
            RaisePropertyChanged(() => TxCurrentLabel);
        }

        /// <summary>
        /// The µA unit appears only while _isDec is true; IsHex and IsBin are not consulted. For
        /// example, with IsDec true the label is "Tx Bias Current [µA]", and with IsDec false it is
        /// "Tx Bias Current".
        /// </summary>
        public string TxCurrentLabel
        {
            get
            {
                if (_isDec)
                {
                    return "Tx Bias Current [µA]";
                }
                else
                {
                    return "Tx Bias Current";
                }
            }
        }



        /// <summary>
        /// TxCurrentHex, Dec and Bin start as "" and are stored without parsing. Setting one leaves
        /// the other two unchanged.
        /// </summary>
        public string TxCurrentHex
        {
            get
            {
                return _txCurrentHex;
            }
            set
            {
                _txCurrentHex = value;
                RaisePropertyChanged(() => TxCurrentHex);
            }
        }

        public string TxCurrentDec
        {
            get
            {
                return _txCurrentDec;
            }
            set
            {
                _txCurrentDec = value;
                RaisePropertyChanged(() => TxCurrentDec);
            }
        }

        public string TxCurrentBin
        {
            get
            {
                return _txCurrentBin;
            }
            set
            {
                _txCurrentBin = value;
                RaisePropertyChanged(() => TxCurrentBin);
            }
        }

        /// <summary>
        /// The read-only flags start false, so bound text boxes stay editable until outside code
        /// sets them true. Each base has its own flag, so a caller can lock some bases and leave
        /// others open.
        /// </summary>
        public bool TxCurrentHexIsReadOnly
        {
            get
            {
                return _txCurrentHexIsReadOnly;
            }
            set
            {
                _txCurrentHexIsReadOnly = value;
                RaisePropertyChanged(() => TxCurrentHexIsReadOnly);
            }
        }

        public bool TxCurrentDecIsReadOnly
        {
            get
            {
                return _txCurrentDecIsReadOnly;
            }
            set
            {
                _txCurrentDecIsReadOnly = value;
                RaisePropertyChanged(() => TxCurrentDecIsReadOnly);
            }
        }

        public bool TxCurrentBinIsReadOnly
        {
            get
            {
                return _txCurrentBinIsReadOnly;
            }
            set
            {
                _txCurrentBinIsReadOnly = value;
                RaisePropertyChanged(() => TxCurrentBinIsReadOnly);
            }
        }

        /// <summary>
        /// The step-button enable flags start false. They are separate from any CanExecute logic of
        /// the TxCurrent commands, and this class does not link the two.
        /// </summary>
        public bool TxCurrentIncrementIsEnabled
        {
            get
            {
                return _txCurrentIncrementIsEnabled;
            }
            set
            {
                _txCurrentIncrementIsEnabled = value;
                RaisePropertyChanged(() => TxCurrentIncrementIsEnabled);
            }
        }

        public bool TxCurrentDecrementIsEnabled
        {
            get
            {
                return _txCurrentDecrementIsEnabled;
            }
            set
            {
                _txCurrentDecrementIsEnabled = value;
                RaisePropertyChanged(() => TxCurrentDecrementIsEnabled);
            }
        }

        /// <summary>
        /// TxCurrent step commands. Whether a step is allowed is decided by
        /// TxCurrentIncrementIsEnabled and TxCurrentDecrementIsEnabled, by the command assigned, or
        /// by both.
        /// </summary>
        public ICommand TxCurrentIncrementCommand
        {
            get
            {
                return _txCurrentIncrementCommand;
            }
            set
            {
                _txCurrentIncrementCommand = value;
                RaisePropertyChanged(() => TxCurrentIncrementCommand);
            }
        }

        public ICommand TxCurrentDecrementCommand
        {
            get
            {
                return _txCurrentDecrementCommand;
            }
            set
            {
                _txCurrentDecrementCommand = value;
                RaisePropertyChanged(() => TxCurrentDecrementCommand);
            }
        }

        /// <summary>
        /// Master gain step commands. Nothing here moves MasterGainSlider or the MasterGain strings
        /// when they run.
        /// </summary>
        public ICommand MasterGainIncrementCommand
        {
            get
            {
                return _masterGainIncrementCommand;
            }
            set
            {
                _masterGainIncrementCommand = value;
                RaisePropertyChanged(() => MasterGainIncrementCommand);
            }
        }

        public ICommand MasterGainDecrementCommand
        {
            get
            {
                return _masterGainDecrementCommand;
            }
            set
            {
                _masterGainDecrementCommand = value;
                RaisePropertyChanged(() => MasterGainDecrementCommand);
            }
        }

        /// <summary>
        /// Paired in the view state with RefreshAgcVisibility, which starts false. The command is
        /// null until assigned.
        /// </summary>
        public ICommand RefreshAgcCommand
        {
            get
            {
                return _refreshAgcCommand;
            }
            set
            {
                _refreshAgcCommand = value;
                RaisePropertyChanged(() => RefreshAgcCommand);
            }
        }

        /// <summary>
        /// Step commands for the values shown through the IntCycles strings further down; the class
        /// does not change those strings itself.
        /// </summary>
        public ICommand IntCyclesIncrementCommand
        {
            get
            {
                return _intCyclesIncrementCommand;
            }
            set
            {
                _intCyclesIncrementCommand = value;
                RaisePropertyChanged(() => IntCyclesIncrementCommand);
            }
        }

        public ICommand IntCyclesDecrementCommand
        {
            get
            {
                return _intCyclesDecrementCommand;
            }
            set
            {
                _intCyclesDecrementCommand = value;
                RaisePropertyChanged(() => IntCyclesDecrementCommand);
            }
        }

        /// <summary>
        /// Step commands for the two fine-gain channels, R1 and R2. Each channel also has its own
        /// slider and Hex, Dec and Bin strings.
        /// </summary>
        public ICommand FineGainR1IncrementCommand
        {
            get
            {
                return _fineGainR1IncrementCommand;
            }
            set
            {
                _fineGainR1IncrementCommand = value;
                RaisePropertyChanged(() => FineGainR1IncrementCommand);
            }
        }

        public ICommand FineGainR1DecrementCommand
        {
            get
            {
                return _fineGainR1DecrementCommand;
            }
            set
            {
                _fineGainR1DecrementCommand = value;
                RaisePropertyChanged(() => FineGainR1DecrementCommand);
            }
        }

        public ICommand FineGainR2IncrementCommand
        {
            get
            {
                return _fineGainR2IncrementCommand;
            }
            set
            {
                _fineGainR2IncrementCommand = value;
                RaisePropertyChanged(() => FineGainR2IncrementCommand);
            }
        }

        public ICommand FineGainR2DecrementCommand
        {
            get
            {
                return _fineGainR2DecrementCommand;
            }
            set
            {
                _fineGainR2DecrementCommand = value;
                RaisePropertyChanged(() => FineGainR2DecrementCommand);
            }
        }

        /// <summary>
        /// Step commands for the two offset channels. Any stepping they perform is not bounded by
        /// OffsetMin or OffsetMax inside this class.
        /// </summary>
        public ICommand OffsetR1IncrementCommand
        {
            get
            {
                return _offsetR1IncrementCommand;
            }
            set
            {
                _offsetR1IncrementCommand = value;
                RaisePropertyChanged(() => OffsetR1IncrementCommand);
            }
        }

        public ICommand OffsetR1DecrementCommand
        {
            get
            {
                return _offsetR1DecrementCommand;
            }
            set
            {
                _offsetR1DecrementCommand = value;
                RaisePropertyChanged(() => OffsetR1DecrementCommand);
            }
        }

        public ICommand OffsetR2IncrementCommand
        {
            get
            {
                return _offsetR2IncrementCommand;
            }
            set
            {
                _offsetR2IncrementCommand = value;
                RaisePropertyChanged(() => OffsetR2IncrementCommand);
            }
        }

        public ICommand OffsetR2DecrementCommand
        {
            get
            {
                return _offsetR2DecrementCommand;
            }
            set
            {
                _offsetR2DecrementCommand = value;
                RaisePropertyChanged(() => OffsetR2DecrementCommand);
            }
        }

        /// <summary>
        /// Sin and cos compensation step commands. Those values are shown only as decimal strings,
        /// SinCompensationDec and CosCompensationDec.
        /// </summary>
        public ICommand SinCompensationIncrementCommand
        {
            get
            {
                return _sinCompensationIncrementCommand;
            }
            set
            {
                _sinCompensationIncrementCommand = value;
                RaisePropertyChanged(() => SinCompensationIncrementCommand);
            }
        }

        public ICommand SinCompensationDecrementCommand
        {
            get
            {
                return _sinCompensationDecrementCommand;
            }
            set
            {
                _sinCompensationDecrementCommand = value;
                RaisePropertyChanged(() => SinCompensationDecrementCommand);
            }
        }

        public ICommand CosCompensationIncrementCommand
        {
            get
            {
                return _cosCompensationIncrementCommand;
            }
            set
            {
                _cosCompensationIncrementCommand = value;
                RaisePropertyChanged(() => CosCompensationIncrementCommand);
            }
        }

        public ICommand CosCompensationDecrementCommand
        {
            get
            {
                return _cosCompensationDecrementCommand;
            }
            set
            {
                _cosCompensationDecrementCommand = value;
                RaisePropertyChanged(() => CosCompensationDecrementCommand);
            }
        }

        /// <summary>
        /// Text-changed command slots, separate from the step commands; this class invokes none of
        /// them.
        /// </summary>
        public ICommand SinCompensationTextBoxChangedCommand
        {
            get
            {
                return _sinCompensationTextBoxChangedCommand;
            }
            set
            {
                _sinCompensationTextBoxChangedCommand = value;
                RaisePropertyChanged(() => SinCompensationTextBoxChangedCommand);
            }
        }

        public ICommand CosCompensationTextBoxChangedCommand
        {
            get
            {
                return _cosCompensationTextBoxChangedCommand;
            }
            set
            {
                _cosCompensationTextBoxChangedCommand = value;
                RaisePropertyChanged(() => CosCompensationTextBoxChangedCommand);
            }
        }

        /// <summary>
        /// Index of the charge pump selection, stored without checks. Its visibility flag,
        /// ChargePumpAndCycleVisibility, starts true.
        /// </summary>
        public int ChargePumpIndex
        {
            get
            {
                return _chargePumpIndex;
            }
            set
            {
                _chargePumpIndex = value;
                RaisePropertyChanged(() => ChargePumpIndex);
            }
        }

        /// <summary>
        /// The IntCycles strings start as "". Setting one base does not update the others.
        /// </summary>
        public string IntCyclesHex
        {
            get
            {
                return _intCyclesHex;
            }
            set
            {
                _intCyclesHex = value;
                RaisePropertyChanged(() => IntCyclesHex);
            }
        }

        public string IntCyclesDec
        {
            get
            {
                return _intCyclesDec;
            }
            set
            {
                _intCyclesDec = value;
                RaisePropertyChanged(() => IntCyclesDec);
            }
        }

        public string IntCyclesBin
        {
            get
            {
                return _intCyclesBin;
            }
            set
            {
                _intCyclesBin = value;
                RaisePropertyChanged(() => IntCyclesBin);
            }
        }

        /// <summary>
        /// The MasterGain strings are kept apart from MasterGainSlider and MasterGainSliderMax,
        /// with no synchronisation between them here.
        /// </summary>
        public string MasterGainHex
        {
            get
            {
                return _masterGainHex;
            }
            set
            {
                _masterGainHex = value;
                RaisePropertyChanged(() => MasterGainHex);
            }
        }

        public string MasterGainDec
        {
            get
            {
                return _masterGainDec;
            }
            set
            {
                _masterGainDec = value;
                RaisePropertyChanged(() => MasterGainDec);
            }
        }

        public string MasterGainBin
        {
            get
            {
                return _masterGainBin;
            }
            set
            {
                _masterGainBin = value;
                RaisePropertyChanged(() => MasterGainBin);
            }
        }

        /// <summary>
        /// The AGC value strings are filled only from outside; RefreshAgcCommand, when assigned, is
        /// a separate slot and does not write them within this class.
        /// </summary>
        public string AgcHex
        {
            get
            {
                return _agcHex;
            }
            set
            {
                _agcHex = value;
                RaisePropertyChanged(() => AgcHex);
            }
        }

        public string AgcDec
        {
            get
            {
                return _agcDec;
            }
            set
            {
                _agcDec = value;
                RaisePropertyChanged(() => AgcDec);
            }
        }

        public string AgcBin
        {
            get
            {
                return _agcBin;
            }
            set
            {
                _agcBin = value;
                RaisePropertyChanged(() => AgcBin);
            }
        }

        /// <summary>
        /// The getter combines two flags, so the result can differ from what was last assigned.
        /// With _agcEnabled true and a measurement running (MeasurementNotRunning false) it returns
        /// false, and it returns true again once MeasurementNotRunning is set back to true, without
        /// AgcEnabled being set again. The setter stores only _agcEnabled.
        /// </summary>
        public bool AgcEnabled
        {
            get
            {
                return _agcEnabled && _measurementNotRunning;
            }
            set
            {
                _agcEnabled = value;
                RaisePropertyChanged(() => AgcEnabled);
            }
        }

        /// <summary>
        /// Shares its backing field with LastKnownAgcControlIndex below.
        /// </summary>
        public int AgcControlIndex
        {
            get
            {
                return _agcControlIndex;
            }
            set
            {
                _agcControlIndex = value;
                RaisePropertyChanged(() => AgcControlIndex);
            }
        }

        /// <summary>
        /// State of the button that writes the TX options. Each change makes the presenter commit
        /// the TX options register to the NVM.
        /// </summary>
        public bool TxCurrentButtonIsChecked
        {
            get
            {
                return _txCurrentButtonIsChecked;
            }
            // The setter only stores the state and notifies; the class takes no other action when
            // the button state changes.
            set
            {
                _txCurrentButtonIsChecked = value;
                RaisePropertyChanged(() => TxCurrentButtonIsChecked);
            }
        }

        /// <summary>
        /// Returns the same _agcControlIndex field that AgcControlIndex reads, not a separately
        /// saved earlier value. It has no setter, and the AgcControlIndex setter raises a
        /// notification only for AgcControlIndex, so a binding to this property is not told when
        /// the value changes.
        /// </summary>
        public int LastKnownAgcControlIndex
        {
            get
            {
                return _agcControlIndex;
            }
        }

        /// <summary>
        /// Starts true through its field initializer. Nothing in the class reads it besides its own
        /// getter.
        /// </summary>
        public bool AGCMonitoringEnabled
        {
            get
            {
                return _agcMonitoringEnabled;
            }
            set
            {
                _agcMonitoringEnabled = value;
                RaisePropertyChanged(() => AGCMonitoringEnabled);
            }
        }

        /// <summary>
        /// The FineGainR1 and FineGainR2 strings start as "" and are not linked to FineGainR1Slider
        /// or FineGainR2Slider.
        /// </summary>
        public string FineGainR1Hex
        {
            get
            {
                return _fineGainR1Hex;
            }
            set
            {
                _fineGainR1Hex = value;
                RaisePropertyChanged(() => FineGainR1Hex);
            }
        }

        public string FineGainR1Dec
        {
            get
            {
                return _fineGainR1Dec;
            }
            set
            {
                _fineGainR1Dec = value;
                RaisePropertyChanged(() => FineGainR1Dec);
            }

        }

        public string FineGainR1Bin
        {
            get
            {
                return _fineGainR1Bin;
            }
            set
            {
                _fineGainR1Bin = value;
                RaisePropertyChanged(() => FineGainR1Bin);
            }
        }

        public string FineGainR2Hex
        {
            get
            {
                return _fineGainR2Hex;
            }
            set
            {
                _fineGainR2Hex = value;
                RaisePropertyChanged(() => FineGainR2Hex);
            }
        }

        public string FineGainR2Dec
        {
            get
            {
                return _fineGainR2Dec;
            }
            set
            {
                _fineGainR2Dec = value;
                RaisePropertyChanged(() => FineGainR2Dec);
            }
        }

        public string FineGainR2Bin
        {
            get
            {
                return _fineGainR2Bin;
            }
            set
            {
                _fineGainR2Bin = value;
                RaisePropertyChanged(() => FineGainR2Bin);
            }
        }

        /// <summary>
        /// The OffsetR1 and OffsetR2 strings start as "". Like every value string here they are
        /// stored as text, with no check against OffsetMin or OffsetMax.
        /// </summary>
        public string OffsetR1Hex
        {
            get
            {
                return _offsetR1Hex;
            }
            set
            {
                _offsetR1Hex = value;
                RaisePropertyChanged(() => OffsetR1Hex);
            }
        }

        public string OffsetR1Dec
        {
            get
            {
                return _offsetR1Dec;
            }
            set
            {
                _offsetR1Dec = value;
                RaisePropertyChanged(() => OffsetR1Dec);
            }
        }

        public string OffsetR1Bin
        {
            get
            {
                return _offsetR1Bin;
            }
            set
            {
                _offsetR1Bin = value;
                RaisePropertyChanged(() => OffsetR1Bin);
            }
        }

        public string OffsetR2Hex
        {
            get
            {
                return _offsetR2Hex;
            }
            set
            {
                _offsetR2Hex = value;
                RaisePropertyChanged(() => OffsetR2Hex);
            }
        }

        public string OffsetR2Dec
        {
            // Same behaviour as the other accessors, written on one line.
            get { return _offsetR2Dec; }
            set
            {
                _offsetR2Dec = value;
                RaisePropertyChanged(() => OffsetR2Dec);
            }
        }

        /// <summary>
        /// Sin and cos compensation exist only in decimal form and start as "0", unlike the other
        /// value strings, which start empty.
        /// </summary>
        public string SinCompensationDec
        {
            get
            {
                return _sinCompensationDec;
            }
            set
            {
                _sinCompensationDec = value;
                RaisePropertyChanged(() => SinCompensationDec);
            }
        }

        public string CosCompensationDec
        {
            get
            {
                return _cosCompensationDec;
            }
            set
            {
                _cosCompensationDec = value;
                RaisePropertyChanged(() => CosCompensationDec);
            }
        }

        /// <summary>
        /// OffsetR2Bin completes the OffsetR2 triple; setting it does not touch OffsetR2Hex or
        /// OffsetR2Dec.
        /// </summary>
        public string OffsetR2Bin
        {
            get
            {
                return _offsetR2Bin;

            }
            set
            {
                _offsetR2Bin = value;
                RaisePropertyChanged(() => OffsetR2Bin);
            }
        }

        /// <summary>
        /// The slider integers for master gain, fine gain and offset store any int. None of them
        /// updates the matching Hex, Dec or Bin strings.
        /// </summary>
        public int MasterGainSlider
        {
            get
            {
                return _masterGainSlider;
            }
            set
            {
                _masterGainSlider = value;
                RaisePropertyChanged(() => MasterGainSlider);
            }
        }

        public int FineGainR1Slider
        {
            get
            {
                return _fineGainR1Slider;
            }
            set
            {
                _fineGainR1Slider = value;
                RaisePropertyChanged(() => FineGainR1Slider);
            }
        }

        public int FineGainR2Slider
        {
            get
            {
                return _fineGainR2Slider;
            }
            set
            {
                _fineGainR2Slider = value;
                RaisePropertyChanged(() => FineGainR2Slider);
            }
        }

        public int OffsetR1Slider
        {
            get
            {
                return _offsetR1Slider;
            }
            set
            {
                _offsetR1Slider = value;
                RaisePropertyChanged(() => OffsetR1Slider);
            }
        }

        public int OffsetR2Slider
        {
            get
            {
                return _offsetR2Slider;
            }
            set
            {
                _offsetR2Slider = value;
                RaisePropertyChanged(() => OffsetR2Slider);
            }
        }

        /// <summary>
        /// The setter also raises a notification for AgcEnabled, whose getter reads
        /// _measurementNotRunning. Without that second notification, controls bound to AgcEnabled
        /// would keep the state they had before the measurement started or stopped.
        /// </summary>
        public bool MeasurementNotRunning
        {
            get
            {
                return _measurementNotRunning;
            }
            set
            {
                _measurementNotRunning = value;
                RaisePropertyChanged(() => MeasurementNotRunning);
                RaisePropertyChanged(() => AgcEnabled);
            }
        }

        /// <summary>
        /// Flags that start true. Every other bool field in the class has no initializer and starts
        /// false. The true _isDec is why the view begins with the unit in TxCurrentLabel.
        /// </summary>
        private bool _isDec = true;
        private bool _chargePumpAndCycleVisibility = true;
        private bool _agcControlVisibility = true;
        private bool _txFrequencyVisibility = true;
        private bool _masterGainVisibility = true;
        private bool _agcEnabled = true;
        private bool _measurementNotRunning = true;
        private bool _agcMonitoringEnabled = true;

        /// <summary>
        /// The value strings start as "" rather than null, so bound text boxes begin blank. The
        /// compensation values start as "0".
        /// </summary>
        private string _fineGainR1Hex = "";
        private string _fineGainR1Bin = "";
        private string _fineGainR1Dec = "";
        private string _offsetR1Hex = "";
        private string _offsetR1Bin = "";
        private string _offsetR1Dec = "";
        private string _fineGainR2Hex = "";
        private string _fineGainR2Bin = "";
        private string _fineGainR2Dec = "";
        private string _offsetR2Hex = "";
        private string _offsetR2Bin = "";
        private string _offsetR2Dec = "";
        private string _sinCompensationDec = "0";
        private string _cosCompensationDec = "0";

        /// <summary>
        /// IntCycles, MasterGain, AGC and TxCurrent strings also start empty, and each is filled
        /// only by outside code.
        /// </summary>
        private string _intCyclesHex = "";
        private string _intCyclesBin = "";
        private string _intCyclesDec = "";
        private string _masterGainHex = "";
        private string _masterGainBin = "";
        private string _masterGainDec = "";
        private string _agcHex = "";
        private string _agcBin = "";
        private string _agcDec = "";
        private string _txCurrentHex = "";
        private string _txCurrentBin = "";
        private string _txCurrentDec = "";
        /// <summary>
        /// The system-configuration strings start empty, while their slider integers start at 0, so
        /// the two forms disagree until outside code sets both.
        /// </summary>
        private string _systemConfiguration3Hex = "";
        private string _systemConfiguration3Bin = "";
        private string _systemConfiguration3Dec = "";
        private string _systemConfiguration4Hex = "";
        private string _systemConfiguration4Bin = "";
        private string _systemConfiguration4Dec = "";
    }
}
