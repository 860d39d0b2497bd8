/*
 * Backs a wizard page for setting up the TX current. It exposes circuit parameters as doubles,
 * each with a text twin for a text box, plus a combo-box mode selection, visibility flags for each
 * mode's controls, a plot model, and commands assigned from outside. The text setters accept comma
 * or dot decimals and parse them with the invariant culture; when PredictionModeVisibility is
 * true, some inputs are clamped or overridden. Choosing a mode index first updates SelectModeName
 * and then executes ChangeTXCurrentSetupModeCommand, so both the combo box items and that command
 * must be assigned before any index is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.services;
using OxyPlot;

namespace SYRELIX.modules.content.ViewModels
{
    public class WizardTXCurrentSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Display strings that Type returns for the two values of _SingleModule.
        /// </summary>
        static string SingleDesign = "Single";
        static string DualDesign = "Redundant";
        /// <summary>
        /// The visibility flags all start false; nothing in this class changes them except their
        /// own setters.
        /// </summary>
        private int _selectModeIndex;
        private bool _selectModeVisibilty;
        private bool _manualModeVisibility;
        private bool _automaticModeVisibility;
        private bool _predictionModeVisibility;
        private bool _calculateTxCurrentButtonVisibility;
        private bool _stopTXCalibrationButtonVisibility;
        private bool _automaticTXNoticeVisibility;
        private double _L;
        private double _Q;
        private double _Fexc;
        private double _VDD;
        private double _C;
        /// <summary>
        /// Defaults to false, so until a setter runs, DualModule reads true and Type returns
        /// "Redundant".
        /// </summary>
        private bool _SingleModule;
        private String _selectModeName;
        private double _Ibias;
        private double _TXCurrent;
        /// <summary>
        /// Starting values used until input arrives: R starts at 2.0 and deltaVI at 350.0, and the
        /// DeltaVIStr setter never lets deltaVI drop below 250.
        /// </summary>
        private double _R = 2.0;
        private bool _WriteButtonIsEnabled;
        private double _deltaVI = 350.0;
        /// <summary>
        /// The Q input starts visible and the R and C inputs hidden.
        /// </summary>
        private bool _QVisibility = true;
        private bool _R_CVisibility = false;
        private ICommand _CalculateButtonCommand;
        private ICommand _WriteButtonCommand;
        private ICommand _ChangeTXCurrentSetupModeCommand;
        private ObservableCollection<string> _tXCalibrationModeComboBoxItemSource;
        private PlotModel _plotModel;

        /// <summary>
        /// SelectModeIndex reads entries by position, so their order must match the indexes the
        /// combo box reports.
        /// </summary>
        public ObservableCollection<string> TXCalibrationModeComboBoxItemSource  
        { 
            get
            {                
                return _tXCalibrationModeComboBoxItemSource;
            }
            set
            {
                _tXCalibrationModeComboBoxItemSource = value;
                RaisePropertyChanged(() => this.TXCalibrationModeComboBoxItemSource);
            }
        }

        public PlotModel PlotModel
        {
            get { return _plotModel; }
            set
            {
                // Assigning the same PlotModel instance again raises no notification; only a
                // different reference does.
                if (_plotModel != value)
                {
                    _plotModel = value;
                    RaisePropertyChanged(() => this.PlotModel);
                }
            }
        }

        public bool WriteButtonIsEnabled
        {
            get
            {                
                return _WriteButtonIsEnabled;
            }
            set
            {
                _WriteButtonIsEnabled = value;
                RaisePropertyChanged(() => this.WriteButtonIsEnabled);
            }
        }
        public bool QVisibility 
        {
            get {               
                return _QVisibility; 
            }
            set
            {
                _QVisibility = value;
                RaisePropertyChanged(() => this.QVisibility);                
            }
        }

        public bool R_CVisibility
        {
            get { return _R_CVisibility; }
            set
            {
                _R_CVisibility = value;
                RaisePropertyChanged(() => this.R_CVisibility);
            }
        }
        public int SelectModeIndex
        {
            get
            {                
                return _selectModeIndex;
            }
            set
            {
                // Index 2 forces Fexc to 3.5 through the Fexc property, so the Fexc and FexcStr
                // notifications fire before SelectModeIndex's own.
                if (value == 2)
                {
                    Fexc = 3.5;
                }

                _selectModeIndex = value;                
                RaisePropertyChanged(() => this.SelectModeIndex);
                
                // A negative index, such as the -1 a combo box reports when its selection clears,
                // skips the name update but still reaches the command below.
                if (SelectModeIndex >= 0)
                {
                    // Indexes into TXCalibrationModeComboBoxItemSource, so the collection must be
                    // assigned and must hold an entry at this index; a null entry is replaced by
                    // "Manual".
                    _selectModeName = TXCalibrationModeComboBoxItemSource[SelectModeIndex];
                    if (_selectModeName == null)
                    {
                        _selectModeName = "Manual";
                    }
                    RaisePropertyChanged(() => this.SelectModeName);
                }               
                // Runs on every assignment, including repeats of the same index and negative ones,
                // and passes this view model as the parameter; the command has to be assigned
                // before the first index is set.
                ChangeTXCurrentSetupModeCommand.Execute(this);                                
            }
        }          
        public bool SelectModeVisibilty
        {
            get
            {                
                return _selectModeVisibilty;
            }
            set
            {
                _selectModeVisibilty = value;                
                RaisePropertyChanged(() => this.SelectModeVisibilty);
            }            
        }
        public bool ManualModeVisibility
        {
            get
            {                
                return _manualModeVisibility;
            }
            set
            {
                _manualModeVisibility = value;
                RaisePropertyChanged(() => this.ManualModeVisibility);
            }
        }
        public bool AutomaticModeVisibility
        {
            get
            {
                return _automaticModeVisibility;
            }
            set
            {
                _automaticModeVisibility = value;                
                RaisePropertyChanged(() => this.AutomaticModeVisibility);
            }
        }
        public bool PredictionModeVisibility
        {
            get
            {
                return _predictionModeVisibility;
            }
            set
            {
                _predictionModeVisibility = value;
                RaisePropertyChanged(() => this.PredictionModeVisibility);
            }
        }

        public bool CalculateTxCurrentButtonVisibility
        {
            get
            {
                return _calculateTxCurrentButtonVisibility;
            }
            set
            {
                _calculateTxCurrentButtonVisibility = value;
                RaisePropertyChanged(() => this.CalculateTxCurrentButtonVisibility);
            }
        }
        public bool StopTXCalibrationButtonVisibility
        {
            get
            {
                return _stopTXCalibrationButtonVisibility;
            }
            set
            {
                _stopTXCalibrationButtonVisibility = value;
                RaisePropertyChanged(() => this.StopTXCalibrationButtonVisibility);
            }
        }
        public bool AutomaticTXNoticeVisibility
        {
            get
            {
                return _automaticTXNoticeVisibility;
            }
            set
            {
                _automaticTXNoticeVisibility = value;
                RaisePropertyChanged(() => this.AutomaticTXNoticeVisibility);
            }
        }
        public ICommand ChangeTXCurrentSetupModeCommand
        {
            get
            {
                return _ChangeTXCurrentSetupModeCommand;
            }

            set
            {
                _ChangeTXCurrentSetupModeCommand = value;
                RaisePropertyChanged(() => ChangeTXCurrentSetupModeCommand);
            }
        }
        public ICommand CalculateButtonCommand
        {
            get
            {
                return _CalculateButtonCommand;
            }

            set
            {
                _CalculateButtonCommand = value;
                RaisePropertyChanged(() => CalculateButtonCommand);
            }
        }
        public ICommand WriteButtonCommand
        {
            get
            {
                return _WriteButtonCommand;
            }

            set
            {
                _WriteButtonCommand = value;
                RaisePropertyChanged(() => WriteButtonCommand);
            }
        }       
        /// <summary>
        /// Returns the name of the currently selected mode in the combobox
        /// </summary>
        public String SelectModeName
        {
            get
            {
                // Has no setter and changes only inside SelectModeIndex, so it stays null until a
                // non-negative index is chosen.
                return _selectModeName;
            }
        }
        /// <summary>
        /// Sets the TextBox text that is bound to it
        /// </summary>
        public String LStr       
        {
            //bind the text box string to a string
            get
            {                
                // Formats with the current culture, so the box may show a comma as the decimal
                // separator; the setter's comma replacement lets that text parse back.
                return _L.ToString();
            }

            set {
                try
                {

                    // Commas become dots, so "12,5" parses as 12.5 under the invariant culture.
                    string putString = value.Replace(",", ".");
                    // In prediction mode the value is clamped to the range 1 to 15: "20" stores 15
                    // and "0.2" stores 1.
                    if (PredictionModeVisibility)
                    {
                        double tempDouble = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                        if (tempDouble > 15.0)
                        {
                            _L = 15.0;
                        }
                        else if (tempDouble < 1.0)
                        {
                            _L = 1.0;
                        }
                        else
                        {
                            _L = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        _L = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                    }
                }
                catch { }
                // Text that does not parse leaves _L unchanged, but both notifications still fire,
                // so the box is rewritten with the stored value, clamped values included.
                RaisePropertyChanged(() => this.L);
                RaisePropertyChanged(() => this.LStr);
            }
        }   
        /// <summary>
        /// Sets the TextBox text that is bound to it
        /// </summary>
        public String QStr
        {
            get
            {
                return _Q.ToString();
            }

            //if set a Double that cannot be converted (i.e. an empty string) sets the value back to
            //what it was before + and raises a RaisePropertyChanged for the binding - only works for 
            //strings format not for double
            set
            {
                try
                {

                    string putString = value.Replace(",", ".");
                    _Q = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Reached when the text does not parse, an empty string for example: _Q keeps
                    // its previous value and these notifications put it back into the box. A
                    // successful parse only stores _Q and raises no notification.
                    RaisePropertyChanged(()=>this.Q);
                    RaisePropertyChanged(()=>this.QStr);   
                }              
            }
        }
        public String R_LStr
        {
            get
            {
                return _R.ToString();
            }
            set
            {
                try
                {

                    string putString = value.Replace(",", ".");
                    // In prediction mode R is clamped to 0.5 to 15. Out-of-range input goes
                    // through the R property, so "20" stores 15 and raises the R and R_LStr
                    // notifications, showing the clamped value. In-range input such as "3" goes
                    // straight into _R with no notification.
                    if (PredictionModeVisibility)
                    {
                        double tempDouble = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                        if (tempDouble > 15.0)
                        {
                            R = 15.0;
                        }
                        else if (tempDouble < 0.5)
                        {
                            R = 0.5;
                        }
                        else
                        {
                            _R = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        _R = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                    }
                }
                catch 
                {
                    // Text that does not parse keeps the previous _R, and these notifications
                    // rewrite the box with it.
                    RaisePropertyChanged(() => this.R);
                    RaisePropertyChanged(() => this.R_LStr); 
                }               
            }
        }
            /// <summary>
        /// Sets the TextBox text that is bound to it
        /// </summary>
        public String C_TXStr
        {
            //if set a Double that cannot be converted (i.e. an empty string) sets the value back to
            //what it was before + and raises a RaisePropertyChanged for the binding - only works for 
            //strings format not for double
            get
            {
                return _C.ToString();
            }
            set
            {
                try
                {

                    string putString = value.Replace(",", ".");
                    // Handled the same way as QStr: there is no range check, and notifications are
                    // raised only when parsing fails.
                    _C = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                }
                catch
                {
                    RaisePropertyChanged(()=>this.C);
                    RaisePropertyChanged(()=>this.C_TXStr);   
                }
               
            }
        }

        /// <summary>
        /// Sets the TextBox text that is bound to it
        /// </summary>
        public String FexcStr
        {
            get
            {
                return _Fexc.ToString();
            }

            set {
                try
                {
                    string putString = value.Replace(",", ".");
                    // In prediction mode the typed text is ignored and Fexc is forced to 3.5, even
                    // when the text would not parse; the notifications below then show 3.5 in the
                    // box.
                    if(PredictionModeVisibility)
                    {
                        _Fexc = 3.5;
                    }
                    else
                    {
                        _Fexc = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                    }                    
                }
                catch { }
                // Raised on every set, so a failed parse puts the stored value back into the box.
                RaisePropertyChanged(() => this.Fexc);
                RaisePropertyChanged(() => this.FexcStr);
            }
        }
        
        /// <summary>
        /// Sets the TextBox text that is bound to it
        /// </summary>
        public String DeltaVIStr
        {
            get
            {
                return _deltaVI.ToString();
            }

            set {
                try
                {
                    string putString = value.Replace(",", ".");
                    // Only values of 250 or more are stored, with no upper bound. "200" or text
                    // that does not parse leaves _deltaVI as it was (350 at start), and the
                    // notification below restores the box.
                    if (Convert.ToDouble(putString, CultureInfo.InvariantCulture) >= 250)
                    {
                        _deltaVI = Convert.ToDouble(putString, CultureInfo.InvariantCulture);
                    }
                }
                catch { }                                
                RaisePropertyChanged(() => this.DeltaVIStr);   
            }
        }   
        /// <summary>
        /// Return the value of L
        /// </summary>
        public double L  
        {
            // boiler plate bind double to a double
            get
            {
                return _L;
            }
            set
            {
                // Stores without the clamp LStr applies in prediction mode, and notifies both L
                // and LStr so the numeric and text bindings agree.
                _L = value;
                RaisePropertyChanged(() => this.L);
                RaisePropertyChanged(() => this.LStr);
            }
        }  
        public double Q
        {
            // boiler plate bind double to a double
            get
            {
                return _Q;
            }
            set
            {
                // Notifies the text twin as well, so a value set in code also appears in the text
                // box.
                _Q = value;
                RaisePropertyChanged(() => this.Q);
                RaisePropertyChanged(() => this.QStr);
            }
        }
        public double R
        {
            // boiler plate bind double to a double
            get
            {
                return _R;
            }
            set
            {
                // Used by the R_LStr clamp; notifying R_LStr is what makes the clamped value
                // visible.
                _R = value;
                RaisePropertyChanged(() => this.R);
                RaisePropertyChanged(() => this.R_LStr);
            }
        }
        public double C 
        {
            // boiler plate bind double to a double
            get
            {
                return _C;
            }
            set
            {
                _C = value;
                RaisePropertyChanged(() => this.C);
                RaisePropertyChanged(() => this.C_TXStr);
            }
        }
        public double Fexc
        {
            // boiler plate bind double to a double
            get
            {                
                return _Fexc;
            }
            set
            {
                // Has no prediction-mode override; SelectModeIndex uses this setter to force 3.5.
                _Fexc = value;
                RaisePropertyChanged(() => this.Fexc);
                RaisePropertyChanged(() => this.FexcStr);
            }
        }       
        public double VDD
        {
            // boiler plate bind double to a double
            get
            {
                return _VDD;
            }
            set
            {
                // VDD, Ibias and TXCurrent have no text twin, so each raises only its own
                // notification.
                _VDD = value;
                RaisePropertyChanged(() => this.VDD);
            }
        } 
        public double Ibias
        {
            // boiler plate bind double to a double
            get
            {
                return _Ibias;
            }
            set
            {
                _Ibias = value;
                RaisePropertyChanged(() => this.Ibias);
            }
        } 
        public double TXCurrent
        {
            // boiler plate bind double to a double
            get
            {
                return _TXCurrent;
            }
            set
            {
                _TXCurrent = value;
                RaisePropertyChanged(() => this.TXCurrent);
            }
        }  
        /// <summary>
        /// boiler plate bind boolen to a boolen -- used for the radio button designations
        /// </summary>     
        public Boolean SingleModule
        {
            // boiler plate bind boolen to a boolen -- used for the radio button designations
            get
            {
                return _SingleModule;
            }
            set
            {
                // Single and dual share _SingleModule, so each setter notifies SingleModule,
                // DualModule and Type, since all three derive from that one field.
                _SingleModule = value;
                RaisePropertyChanged(() => this.SingleModule);
                RaisePropertyChanged(() => this.DualModule);
                RaisePropertyChanged(() => this.Type);
            }
        }
        /// <summary>
        /// boiler plate bind boolen to a boolen -- used for the radio button designations
        /// </summary>    
        public Boolean DualModule
        {
            // boiler plate bind boolen to a boolen -- used for the radio button designations
            get
            {
                return ! _SingleModule;
            }
            set
            {
                // Stores the inverse, so checking a radio button bound to DualModule sets
                // SingleModule to false.
                _SingleModule = ! value;
                RaisePropertyChanged(() => this.SingleModule);
                RaisePropertyChanged(() => this.DualModule);
                RaisePropertyChanged(() => this.Type);
            }           
        }
        /// <summary>
        /// property to translate _SingleModule using the class Boolen variable names
        /// </summary>         
        public String Type
        {       
            get
            {
                // Derived only from _SingleModule: true gives "Single" and false gives
                // "Redundant".
                if (_SingleModule)
                {
                    return SingleDesign;
                }
                else
                {
                    return DualDesign;
                }

            }
            // Assignments are discarded; Type changes only through SingleModule or DualModule.
            set 
            {
                       
            }
        }
    }    
}
