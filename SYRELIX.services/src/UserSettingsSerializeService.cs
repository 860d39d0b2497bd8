/*
 * Saves and loads the manager's UserSettings as XML and turns failures into a SerializationResult
 * with a success flag and a message instead of throwing. Saving creates the target folder and
 * overwrites any existing file. Loading replaces the manager's settings only when deserialization
 * finishes. If the default configuration file is missing, a bundled default is copied there first.
 * Most messages are localized resource strings, while copy and generic load errors carry the
 * exception text.
 */
using System.Security;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Data;
using SYRELIX.services.Interfaces;
using System.Xml.Serialization;
using System;
using System.Security.Permissions;
using System.Windows;
using System.IO;

namespace SYRELIX.services
{
    public class UserSettingsSerializeService : IUserSettingsSerializeService
    {
        private readonly IManager _manager;
        private readonly ILocalizationService _localizationService;

        public UserSettingsSerializeService(IManager manager,
            ILocalizationService localizationService,
            IMessageService messageService)
        {
            // messageService is only checked for null and is not stored.
            Watcher.AssertNotNull(() => manager, () => localizationService, () => messageService);

            _manager = manager;
            _localizationService = localizationService;
        }

        #region ISerializationService Members

        public SerializationResult SerializeUserSettings(String fileLocation)
        {
            if (String.IsNullOrEmpty(fileLocation))
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileLocationIsEmpty"));

            int pos = fileLocation.LastIndexOf('\\');
            if (pos > 0)
                Directory.CreateDirectory(fileLocation.Substring(0, pos));

            FileStream file = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(UserSettings));
                // FileMode.Create truncates an existing file or creates a new one before writing.
                using (file = new FileStream(fileLocation, FileMode.Create))
                {
                    xs.Serialize(file, _manager.Settings.UserSettings);
                }
            }
            catch (SecurityException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.Security"));
            }
            catch (DirectoryNotFoundException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.DirectoryNotFound"));
            }
            catch (PathTooLongException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.PathTooLong"));
            }
            catch (UnauthorizedAccessException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.UnauthorizedAccess"));
            }
            catch (Exception)
            {
                // Any other exception, including XML serializer errors, gets the generic localized
                // message. The specific catches above each map to their own message.
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.UserSettingsException"));
            }
            finally
            {
                if (file != null)
                    file.Close();
            }

            return new SerializationResult(true, null);
        }

        public SerializationResult DeserializeUserSettings(String fileLocation)
        {
            if (String.IsNullOrEmpty(fileLocation))
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileLocationIsEmpty"));

            // Only the default path gets a fallback; any other missing file is reported as not
            // found.
            if (!File.Exists(fileLocation))
                if (fileLocation != _manager.DefaultConfigFilePath)
                    return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileNotFound"));
                else
                {
                       try
                       {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileLocation));
                        // The relative source path resolves against the current working directory,
                        // and an existing target is overwritten.
                        File.Copy(".\\Resources\\UserSettings.cfgx" ,fileLocation,true);
                       }
                       catch(Exception ex)
                       {
                        // This message is plain English, not localized, and includes the exception
                        // text.
                        return new SerializationResult(false, "Failed copying the default configuration file: " + ex.Message);
                       }  
                     
                }

            FileStream file = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(UserSettings));
                // FileShare.None denies other opens while reading, so a file already in use fails
                // into the generic catch.
                using (file = File.Open(fileLocation, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Assignment happens only after a complete deserialize, so any failure leaves
                    // the previous settings in place.
                    _manager.Settings.UserSettings = (UserSettings)xs.Deserialize(file);
                }
            }
            catch (DirectoryNotFoundException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.DirectoryNotFound"));
            }
            catch (FileNotFoundException)
            {
                return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileNotFound"));
            }
            catch (Exception ex)
            {                
                // Generic failures such as malformed XML return the exception message prefixed
                // with a fixed file label.
                return new SerializationResult(false, "UserSettings.xml:\r\n" + ex.Message);
            }
            finally
            {
                if (file != null)
                    file.Close();
            }

            return new SerializationResult(true, null);
        }

        #endregion
    }
}
