/*
 * Holds per-session GUI state: the selected product, the last tab, offset text, the output range
 * and one nested settings object per presenter. The constructor fills every property either from a
 * literal or from a private default getter. Getters that return lists, arrays or objects build a
 * new instance on each read, so separate SessionSettings never share a collection through their
 * defaults.
 */
using System.Collections.Generic;

namespace SYRELIX.domain
{
   public class SessionSettings
   {
       /// <summary>
       /// The constructor reads each default getter once, so each property gets its own new object.
       /// Replacing a property later does not affect any other instance.
       /// </summary>
       public SessionSettings()
        {
            ConfigureCorePresenter_ChoosenMemoryType = DefaultConfigureCorePresenter_ChoosenMemoryType;
            LinearInterpolationPresenter = DefaultLinearInterpolationPresenter;
            CommandConsolePresenter_historyCommands = DefaultCommandConsolePresenter_historyCommands;
            AmplitudeOffsetPresenter = DefaultAmplitudeOffsetPresenter;
            OneStepCalibrationPresenter = DefaultOneStepCalibrationPresenter;
            // The output range starts at 0.0 to 100.0. This matches OutMin and OutMax in the
            // one-step calibration defaults.
            OutputConfigStartPoint = 0.0;
            OutputConfigEndPoint = 100.0;
            OutputConfigPointsAre = 0; //0 - less than; 1 - no more than
            // DeviceName starts empty, so no product counts as selected until a
            // ConfigurationSettings name is stored here.
            DeviceName = "";
            ConfigureLastTab = 0;
            // The compensation offsets are parsed as integers, so they start as "0", not empty.
            sinOffset = "0";
            cosOffset = "0";
        }

       /// <summary>
       /// Product selected in the GUI, one of the ConfigurationSettings.Device_* names.
       /// </summary>
       public string DeviceName
       {
           get;
           set;
       }

       /// <summary>
       /// Number of the configuration tab shown last.
       /// </summary>
       public uint ConfigureLastTab
       {
           get;
           set;
       }

       /// <summary>
       /// Sine and cosine offset compensation, as decimal text.
       /// </summary>
       public string sinOffset
       {
           get;
           set;
       }

       public string cosOffset
       {
           get;
           set;
       }

       /// <summary>
       /// The memory type is kept as a plain int, and its default getter gives 0.
       /// </summary>
       public int ConfigureCorePresenter_ChoosenMemoryType 
       {
           get;
           set;
       }

       public LinearInterpolationPresenterSessionSettings LinearInterpolationPresenter
       {
           get;
           set;
       }

       public List<string> CommandConsolePresenter_historyCommands
       {
           get;
           set;
       }

       public AmplitudeOffsetPresenterSettings AmplitudeOffsetPresenter
       {
           get;
           set;
       }
              
       public OneStepCalibrationPresenterSessionSettings OneStepCalibrationPresenter
       {
           get;
           set;
       }
       public double OutputConfigStartPoint
       {
           get;
           set;
       }
       public double OutputConfigEndPoint
       {
           get;
           set;
       }

       /// <summary>
       /// The setter accepts any int, not only the two codes listed in the constructor.
       /// </summary>
       public int OutputConfigPointsAre
       {
           get;
           set;
       }

       private int DefaultConfigureCorePresenter_ChoosenMemoryType
        {
            get { return 0; }
        }

       private OneStepCalibrationPresenterSessionSettings DefaultOneStepCalibrationPresenter
        {
            get {
                // The calibration defaults are a linear output from 0.0 to 100.0 with a positive
                // slope, no clamps, VDD of 5.0 and an empty CSV path. None of the analog, PWM or
                // SENT outputs is selected.
                return new OneStepCalibrationPresenterSessionSettings { CsvFilePath = "", ApplyClamps = false,
                    OutMax = 100.0, OutMin = 0.0, SpaSlopePositive = true, Pos0ReverseSlope = false,
                    OutModLinear = true, UseAnalog = false, UsePWM = false, UseSENT = false, VDD = 5.0 };
            }
        }

       private LinearInterpolationPresenterSessionSettings DefaultLinearInterpolationPresenter
        {
            get
            {
                // motionRange is 360 and measuredValues is a new array of nine zeros. Its length
                // is fixed at creation, so a caller needing a different count must assign a new
                // array.
                return new LinearInterpolationPresenterSessionSettings { motionRange = 360, measuredValues = new double[9] };
            }
        }

       private List<string> DefaultCommandConsolePresenter_historyCommands
        {
            get
            {
                return new List<string>();
            }
        }

       private AmplitudeOffsetPresenterSettings DefaultAmplitudeOffsetPresenter
       {
           get
           {
               // Both point lists start empty rather than null, so callers can add to them or
               // count them directly; horizontalAxisMax starts at 0.
               return new AmplitudeOffsetPresenterSettings { sinePoints = new List<int>(), cosinePoints = new List<int>(), horizontalAxisMax = 0 };
           }
       }
    }

   /// <summary>
   /// Sine and cosine points are kept in two separate int lists. Nothing here ties their lengths
   /// together.
   /// </summary>
   public class AmplitudeOffsetPresenterSettings
   {
       public List<int> sinePoints
       {
           get;
           set;
       }

       public List<int> cosinePoints
       {
           get;
           set;
       }

       public double horizontalAxisMax
       {
           get;
           set;
       }
   }

   public class LinearInterpolationPresenterSessionSettings
   {
       public double motionRange
       {
           get;
           set;
       }

       public double[] measuredValues
       {
           get;
           set;
       }
   }

    /// <summary>
    /// Options for one-step calibration. UseAnalog, UsePWM and UseSENT are independent booleans, so
    /// this class does not require exactly one output to be chosen.
    /// </summary>
    public class OneStepCalibrationPresenterSessionSettings
    {
        public string CsvFilePath
        {
            get;
            set;
        }

        public bool SpaSlopePositive
        {
            get;
            set;
        }

        public bool Pos0ReverseSlope
        {
            get;
            set;
        }

        public bool OutModLinear
        {
            get;
            set;
        }

        public bool ApplyClamps
        {
            get;
            set;
        }

        public double OutMin
        {
            get;
            set;
        }

        public double OutMax
        {
            get;
            set;
        }

        public bool UseAnalog
        {
            get;
            set;
        }

        /// <summary>
        /// Supply voltage, which defaults to 5.0 in SessionSettings.
        /// </summary>
        public double VDD
        {
            get;
            set;
        }

        public bool UsePWM
        {
            get;
            set;
        }

        public bool UseSENT
        {
            get;
            set;
        }
    }
}
