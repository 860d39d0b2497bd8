/*
 * Holds the per-user display and behaviour choices of the GUI. Settings creates one UserSettings,
 * and its constructor fills each property from a matching Default getter. The getters for the
 * presenter objects and CommSettings build a new object on every read, so each UserSettings gets
 * its own nested objects. The other classes here are plain get/set holders with no checks, each
 * held by one UserSettings property. Any rule between their fields, such as a pair of options
 * where only one is true, is kept by whoever writes them, not by these classes.
 */
namespace SYRELIX.domain
{
   public class UserSettings
   {
        /// <summary>
        /// The assignments do not depend on each other, because no default getter reads another
        /// property. Their order can change freely, and a caller that sets properties after
        /// construction replaces these defaults.
        /// </summary>
        public UserSettings()
        {
            Language = DefaultLanguage;
            OutputConfigPresenter_ApplyClamps = DefaultOutputConfigPresenter_ApplyClamps;
            OutputPresenter = DefaultOutputPresenter;
            CORDICPresenter = DefaultCORDICPresenter;
            SENTPresenter = DefaultSENTPresenter;
            LinearInterpolationPresenter = DefaultLinearInterpolationPresenter;
            CommandConsolePresenter_ScriptSourcePath = DefaultCommandConsolePresenter_ScriptSourcePath;
            MenuBannerPresenter = DefaultMenuBannerPresenter;
            CommSettings = DefaultCommSettings;
        }

       /// <summary>
       /// Starts as a new CommunicationSettings from its parameterless constructor, so its initial
       /// values are whatever that constructor sets.
       /// </summary>
       public CommunicationSettings CommSettings
       {
           get;
           set;
       }

       /// <summary>
       /// Built on each read, so two UserSettings instances never share one CommunicationSettings,
       /// and changing one leaves the other alone.
       /// </summary>
       private CommunicationSettings DefaultCommSettings
       {
           get
           {
               return new CommunicationSettings();
           }
       }

       /// <summary>
       /// Starts as DefaultLanguage, "en-us". Nothing here checks that a new value is a known
       /// culture name.
       /// </summary>
       public string Language
       {
           get;
           set;
       }

       /// <summary>
       /// Public, unlike the other defaults in this class, so code outside it can read the fallback
       /// language "en-us".
       /// </summary>
       public string DefaultLanguage
       {
            get { return "en-us"; }
       }
      
       /// <summary>
       /// Starts false, so clamps are off until changed. It is separate from the session-level
       /// OneStepCalibrationPresenter.ApplyClamps, and neither one updates the other.
       /// </summary>
       public bool OutputConfigPresenter_ApplyClamps    
       {
           get;
           set;  
       }

       private bool DefaultOutputConfigPresenter_ApplyClamps        
        { 
            get
            {
                return false; 
            } 
        }

       /// <summary>
       /// The whole object can be replaced. If a caller sets it to null, readers get null, because
       /// defaults are applied only in the constructor.
       /// </summary>
       public OutputPresenterSettings OutputPresenter
       {
           get;
           set;
       }

       private OutputPresenterSettings DefaultOutputPresenter
       {
           get
           {
               // A fresh object on every read, so changing a UserSettings instance never changes
               // the defaults. Output 1 is enabled and output 2 is not. Both show percent, use the
               // linear choice with a MaxAngle of 360, and start in hex. Within each pair of
               // options, only one is set to true.
               return new OutputPresenterSettings()
               {
                   Output1Checked = true,
                   Output2Checked = false,

                   Output1Percent = true,
                   Output1Raw = false,
                   Output2Percent = true,
                   Output2Raw = false,

                   ChooseLinearIsChecked = true,
                   Choose360IsChecked = false,

                   MaxAngle = 360,

                   NumberOfTargets = 1,

                   SaveToFileBool = false,
                   DestinationPath = null,

                   Output1IsHex = true,
                   Output2IsHex = true,

                   // The signals of output 1 are drawn and those of output 2 are not, like the
                   // Output1Checked/Output2Checked pair. A TimeSpan of 0 lets the output screen
                   // choose its own window.
                   ShowSin1 = true,
                   ShowCos1 = true,
                   ShowSinn1 = true,
                   ShowCosn1 = true,
                   ShowPos1 = true,
                   ShowSin2 = false,
                   ShowCos2 = false,
                   ShowSinn2 = false,
                   ShowCosn2 = false,
                   ShowPos2 = false,
                   TimeSpan = 0,
                   UseTrigger = false
               };
           }
       }

       /// <summary>
       /// Same rule as OutputPresenter: only the constructor applies the defaults, and replacing
       /// the object replaces every channel flag at once.
       /// </summary>
       public CORDICPresenterSettings CORDICPresenter
       {
           get;
           set;
       }

       private CORDICPresenterSettings DefaultCORDICPresenter
       {
           get
           {
               // Normalised and linear are on, raw and rotated are off. All seven signal channels
               // are enabled and shown in hex. DestinationPath is null while saving to file is
               // off.
               return new CORDICPresenterSettings()
               {
                   EnNormIsChecked = true,
                   EnRawIsChecked = false,
                   EnLinIsChecked = true,
                   EnRotIsChecked = false,

                   SineEnable = true,
                   CosineEnable = true,
                   AgcGainEnable = true,
                   MagEnable = true,
                   SpatialEnable = true,
                   Pos0Enable = true,
                   Pos1Enable = true,

                   SaveToFileBool = false,
                   DestinationPath = null,

                   SineIsHex = true,
                   CosineIsHex = true,
                   MagIsHex = true,
                   AgcGainIsHex = true,
                   SpatialIsHex = true,
                   Pos0IsHex = true,
                   Pos1IsHex = true
               };
           }
       }

       /// <summary>
       /// Holds only the save-to-file choice and the hex display flags for the five SENT fields.
       /// </summary>
       public SENTPresenterSettings SENTPresenter
       {
           get;
           set;
       }

       private SENTPresenterSettings DefaultSENTPresenter
       {
           get
           {
               // Every SENT field is shown in hex by default. Saving to file is off and
               // DestinationPath is null.
               return new SENTPresenterSettings()
               {
                   SaveToFileBool = false,
                   DestinationPath = null,

                   ValueIsHex = true,
                   StatusIsHex = true,
                   CounterIsHex = true,
                   InvertedIsHex = true,
                   CRCIsHex = true
               };
           }
       }

       /// <summary>
       /// Display choices only. The measured values and motion range for the same screen live in
       /// SessionSettings.LinearInterpolationPresenter, a different type.
       /// </summary>
       public LinearInterpolationPresenterSettings LinearInterpolationPresenter
       {
           get;
           set;
       }

       private LinearInterpolationPresenterSettings DefaultLinearInterpolationPresenter
       {
           get
           {
               // For spatial, Pos0 and Pos1 alike, degrees is on, raw is off and hex is on.
               return new LinearInterpolationPresenterSettings()
               {
                   EnSpatialDegreesIsChecked = true,
                   EnSpatialRawIsChecked = false,
                   SpatialIsHex = true,

                   EnPos0DegreesIsChecked = true,
                   EnPos0RawIsChecked = false,
                   Pos0IsHex = true,

                   EnPos1DegreesIsChecked = true,
                   EnPos1RawIsChecked = false,
                   Pos1IsHex = true
               };
           }
       }

       /// <summary>
       /// Starts as null, so readers must check for null before using it as a path.
       /// </summary>
       public string CommandConsolePresenter_ScriptSourcePath
       {
           get;
           set;
       }

       /// <summary>
       /// Null rather than empty means no script source path is set; readers must handle null.
       /// </summary>
       private string DefaultCommandConsolePresenter_ScriptSourcePath
       {
           get
           {
               return null;
           }
       }
      
       /// <summary>
       /// Holds the three toggles of the menu banner, which start with VCOM off and both write
       /// options on.
       /// </summary>
       public MenuBannerPresenterSettings MenuBannerPresenter
       {
           get;
           set;
       }

       private MenuBannerPresenterSettings DefaultMenuBannerPresenter
       {
           get
           {
               // VCOM starts off, while reset-on-write and auto SWR write start on.
               return new MenuBannerPresenterSettings()
               {
                   IsVCOMEnabled = false,
                   ResetOnWriteEnabled = true,
                   EnableAutoSWRWriteIsChecked = true
               };
           }
       }
   }

   /// <summary>
   /// Each option pair, such as Output1Percent and Output1Raw or ChooseLinearIsChecked and
   /// Choose360IsChecked, is two independent bools. Nothing here stops both from being true or both
   /// false, so code that sets one must also set its partner.
   /// </summary>
   public class OutputPresenterSettings
   {
       public bool Output1Checked
       {
           get;
           set;
       }
       public bool Output2Checked
       {
           get;
           set;
       }

       public bool Output1Percent
       {
           get;
           set;
       }
       public bool Output1Raw
       {
           get;
           set;
       }

       public bool Output2Percent
       {
           get;
           set;
       }
       public bool Output2Raw
       {
           get;
           set;
       }

       public bool ChooseLinearIsChecked
       {
           get;
           set;
       }
       public bool Choose360IsChecked
       {
           get;
           set;
       }

       /// <summary>
       /// Starts at 360 in DefaultOutputPresenter. Any double is accepted, including zero or a
       /// negative value.
       /// </summary>
       public double MaxAngle
       {
           get;
           set;
       }

       /// <summary>
       /// Starts at 1. Nothing here rejects zero or a negative count.
       /// </summary>
       public int NumberOfTargets
       {
           get;
           set;
       }

       /// <summary>
       /// Saving defaults to off with DestinationPath null. Nothing here requires a path once
       /// saving is turned on, so code that writes a file must handle a null DestinationPath.
       /// </summary>
       public bool SaveToFileBool
       {
           get;
           set;
       }

       public string DestinationPath
       {
           get;
           set;
       }

       /// <summary>
       /// True means the value of that output is shown in hex. Both outputs start in hex.
       /// </summary>
       public bool Output1IsHex
       {
           get;
           set;
       }
       public bool Output2IsHex
       {
           get;
           set;
       }

       /// <summary>
       /// The suffix 1 or 2 ties each flag to output 1 or output 2. The defaults turn on all five
       /// for output 1 and all five for output 2 are off.
       /// </summary>
       public bool ShowSin1 { get; set; }
       public bool ShowSin2 { get; set; }
       public bool ShowCos1 { get; set; }
       public bool ShowCos2 { get; set; }
       public bool ShowSinn1 { get; set; }
       public bool ShowSinn2 { get; set; }
       public bool ShowCosn1 { get; set; }
       public bool ShowCosn2 { get; set; }
       public bool ShowPos1 { get; set; }
       public bool ShowPos2 { get; set; }

       /// <summary>
       /// Time window of the output plot, in samples.
       /// </summary>
       public int TimeSpan { get; set; }

       /// <summary>
       /// Starts false. Nothing in this class links it to TimeSpan.
       /// </summary>
       public bool UseTrigger { get; set; }
   }

   /// <summary>
   /// The four En*IsChecked flags are independent bools. The defaults turn on normalised and linear
   /// together, so more than one can be true at once.
   /// </summary>
   public class CORDICPresenterSettings
   {
       public bool EnNormIsChecked
       {
           get;
           set;
       }
       public bool EnRawIsChecked
       {
           get;
           set;
       }
       public bool EnLinIsChecked
       {
           get;
           set;
       }
       public bool EnRotIsChecked
       {
           get;
           set;
       }
       
       /// <summary>
       /// One flag per signal channel. All seven start true.
       /// </summary>
       public bool SineEnable
       {
           get;
           set;
       }
       public bool CosineEnable
       {
           get;
           set;
       }
       public bool AgcGainEnable
       {
           get;
           set;
       }
       public bool MagEnable
       {
           get;
           set;
       }
       public bool SpatialEnable
       {
           get;
           set;
       }
       public bool Pos0Enable
       {
           get;
           set;
       }
       public bool Pos1Enable
       {
           get;
           set;
       }

       /// <summary>
       /// Same rule as in OutputPresenterSettings: a null DestinationPath is allowed even when
       /// SaveToFileBool is true.
       /// </summary>
       public bool SaveToFileBool
       {
           get;
           set;
       }

       public string DestinationPath
       {
           get;
           set;
       }

       /// <summary>
       /// One hex flag for each of the seven channels, matching the *Enable flags by name. All
       /// start true.
       /// </summary>
       public bool SineIsHex
       {
           get;
           set;
       }
       public bool CosineIsHex
       {
           get;
           set;
       }
       public bool MagIsHex
       {
           get;
           set;
       }
       public bool AgcGainIsHex
       {
           get;
           set;
       }
       public bool SpatialIsHex
       {
           get;
           set;
       }
       public bool Pos0IsHex
       {
           get;
           set;
       }
       public bool Pos1IsHex
       {
           get;
           set;
       }
   }

   /// <summary>
   /// Holds no enable flags, only the save choice and the hex format of each SENT field.
   /// </summary>
   public class SENTPresenterSettings
   {
       public bool SaveToFileBool
       {
           get;
           set;
       }

       /// <summary>
       /// Starts as null while SaveToFileBool is false.
       /// </summary>
       public string DestinationPath
       {
           get;
           set;
       }

       public bool ValueIsHex
       {
           get;
           set;
       }
       public bool StatusIsHex
       {
           get;
           set;
       }
       public bool CounterIsHex
       {
           get;
           set;
       }
       public bool InvertedIsHex
       {
           get;
           set;
       }
       public bool CRCIsHex
       {
           get;
           set;
       }
   }

   /// <summary>
   /// Three groups of three flags, for spatial, Pos0 and Pos1, each with degrees, raw and hex.
   /// Nothing here keeps the degrees and raw flags of a group from both being true.
   /// </summary>
   public class LinearInterpolationPresenterSettings
   {
       public bool EnSpatialDegreesIsChecked
       {
           get;
           set;
       }
       public bool EnSpatialRawIsChecked
       {
           get;
           set;
       }
       public bool SpatialIsHex
       {
           get;
           set;
       }

       public bool EnPos0DegreesIsChecked
       {
           get;
           set;
       }
       public bool EnPos0RawIsChecked
       {
           get;
           set;
       }
       public bool Pos0IsHex
       {
           get;
           set;
       }
   
       public bool EnPos1DegreesIsChecked
       {
           get;
           set;
       }
       public bool EnPos1RawIsChecked
       {
           get;
           set;
       }
       public bool Pos1IsHex
       {
           get;
           set;
       }
   }

   /// <summary>
   /// All three toggles are independent bools with no checks.
   /// </summary>
   public class MenuBannerPresenterSettings
   {
       public bool IsVCOMEnabled
       {
           get;
           set;
       }

       public bool ResetOnWriteEnabled
       {
           get;
           set;
       }

       /// <summary>
       /// Starts true in DefaultMenuBannerPresenter, like ResetOnWriteEnabled.
       /// </summary>
       public bool EnableAutoSWRWriteIsChecked
       {
           get;
           set;
       }
   }
}
