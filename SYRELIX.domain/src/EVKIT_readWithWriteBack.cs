/*
 * Plain settings holders whose constructors seed each writable property of their own class from
 * fixed defaults. ScriptSettings gives three script slots a name and an empty path. Settings
 * builds one user, session and configuration object, so none of its three sections starts as null.
 * ConfigurationSettings starts the UART baud rate at 19200 and exposes fixed product names.
 * SettingsPage has no constructor and holds an index, value, address and description.
 */
using System;

namespace SYRELIX.domain
{
    public class ScriptSettings
    {
   
        /// <summary>
        /// Copies the private defaults into the public properties, so a new instance has the names
        /// Script1 to Script3 and empty, not null, paths.
        /// </summary>
        public ScriptSettings()
        {
            ScriptName1 = DefaultScriptName1;
            ScriptName2 = DefaultScriptName2;
            ScriptName3 = DefaultScriptName3;

            PathToScript1 = DefaultPathToScript1;
            PathToScript2 = DefaultPathToScript2;
            PathToScript3 = DefaultPathToScript3;
        }

        /// <summary>
        /// Each default is a getter that returns a literal, so every read yields the same value and
        /// it cannot be changed at runtime; only the public properties change.
        /// </summary>
        private string DefaultScriptName1
        {
            get { return "Script1"; }
        }

        private string DefaultScriptName2
        {
            get { return "Script2"; }
        }

        private string DefaultScriptName3
        {
            get { return "Script3"; }
        }

        private string DefaultPathToScript1
        {
            get { return ""; }
        }

        private string DefaultPathToScript2
        {
            get { return ""; }
        }

        private string DefaultPathToScript3
        {
            get { return ""; }
        }

        public string ScriptName1 
        {
            get;
            set;
        }

        public string PathToScript1
        {
            get;
            set;
        }

        public string ScriptName2
        {
            get;
            set;
        }

        public string PathToScript2
        {
            get;
            set;
        }

        public string ScriptName3
        {
            get;
            set;
        }

        public string PathToScript3
        {
            get;
            set;
        }
    }

    public class Settings
    {
        /// <summary>
        /// Because all three sections are created here, callers can read a section of a fresh
        /// Settings without a null check. Assigning one of the properties replaces that section as
        /// a whole.
        /// </summary>
        public Settings()
        {
            this.UserSettings = new UserSettings();
            this.SessionSettings = new SessionSettings();
            this.ConfigurationSettings = new ConfigurationSettings();
        }
        public UserSettings UserSettings { get; set; }   
        public SessionSettings SessionSettings { get; set; }
        public ConfigurationSettings ConfigurationSettings { get; set; }
    }

    public class ConfigurationSettings
    {
        public ConfigurationSettings()
        {
            // A new configuration starts at 19200 baud, and the public setter lets a caller change
            // it afterward.
            BaudRate = DefaultBaudRate;
        }

        private static int DefaultBaudRate
        {
            get { return 19200; }
        }

        public int BaudRate { get; set; } // UART setting for configuration getting/setting

        /// <summary>
        /// Product names of the three sensors, as stored in SessionSettings.DeviceName and in the
        /// comboard firmware table. Read-only, so they are not written to a settings file.
        /// </summary>
        public string Device_IPS2200
        {
            get { return "IPS22X"; }
        }

        public string Device_IPS2550
        {
            get { return "IPS25X"; }
        }

        public string Device_RAA2P2551
        {
            get { return "IPS251"; }
        }
    }


    public class SettingsPage
    {
        public int Index
        {
            get;
            set;
        }

        public int Value
        {
            get;
            set;
        }

        /// <summary>
        /// HexAddress is an ordinary int; nothing here stores or formats it as hexadecimal text.
        /// </summary>
        public int HexAddress
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
