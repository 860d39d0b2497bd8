using System;
using System.IO;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Holds the live settings shared by every service and screen, and the connection flag.
    /// </summary>
    public class Manager : IManager
    {
        /// <summary>
        /// Starts with default settings; the bootstrapper then loads the user settings from
        /// <see cref="DefaultConfigFilePath"/> over them.
        /// </summary>
        public Manager()
        {
            Settings = new domain.Settings();
            IsConnected = false;
        }

        /// <summary>
        /// common configration
        /// </summary>
        public domain.Settings Settings { get; set; }

        /// <summary>
        /// peh design is connected
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The user-settings file, per user beside the log folder:
        /// %APPDATA%\Elmerex\IPS2550\UserSettings.xml. It is loaded at start and saved at shutdown.
        /// </summary>
        public string DefaultConfigFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Elmerex", "IPS2550", "UserSettings.xml");
            }
        }
    }
}
