/*
 * Saves the manager's Settings object to an XML file at a path the caller gives, loads it back,
 * and rewrites a single XML node in place. Both serialize methods report their outcome as a
 * SerializationResult instead of throwing. The result holds a success flag and a localized message
 * looked up by resource key. Specific file-system exceptions map to their own keys, and anything
 * else falls to a generic key. A successful load replaces _manager.Settings with a whole new
 * object. The serializer and stream live in fields that both methods reuse rather than in locals,
 * so they are state shared by every call on one instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Data;
using SYRELIX.services.Interfaces;
using System.IO;
using System.Xml.Serialization;
using SYRELIX.domain;

namespace SYRELIX.services
{
  public class ConfigurationSettingsSerializeService : IConfigurationSettingsSerializeService
  {
    #region - Members -

    private XmlSerializer _serializer;
    /// <summary>
    /// Closed both by the using block and by each finally block; closing a FileStream that is
    /// already closed does nothing.
    /// </summary>
    private FileStream _stream;
    private readonly IManager _manager;
    private readonly ILocalizationService _localizationService;
    private IObjectCloneService _objectCloneService;

    #endregion

    #region - Constructors -

    public ConfigurationSettingsSerializeService(IManager         manager,
                                                 ILocalizationService localizationService,
                                                 IObjectCloneService  objectCloneService)
    {
      Watcher.AssertNotNull(() => manager);
      Watcher.AssertNotNull(() => localizationService);
      Watcher.AssertNotNull(() => objectCloneService);

      _manager             = manager;
      _localizationService = localizationService;
      _objectCloneService  = objectCloneService;
    }

    #endregion

    #region - IConfigurationSettingsSerializeService Members -

    public SerializationResult SerializeConfigurationSettings(string fileLocation)
    {
      // A null or empty path fails before any file-system call.
      if (string.IsNullOrEmpty(fileLocation))
      {
        return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileLocationIsEmpty"));
      }

      // LastIndexOfAny returns -1 for a bare file name, in which case there is no folder to create.
      int pos = fileLocation.LastIndexOfAny(new[] { '\\', '/' });
      // Using pos > 0 also skips a separator at index 0. For "/s.xml", pos is 0 and no folder is
      // created. For "C:\cfg\s.xml", pos is 6 and "C:\cfg" is created. This call sits outside the
      // try, so exceptions from CreateDirectory reach the caller instead of becoming a
      // SerializationResult.
      if (pos > 0)
      {
        Directory.CreateDirectory(fileLocation.Substring(0, pos));
      }
      try
      {
        _serializer = new XmlSerializer(typeof (Settings));
        // FileMode.Create truncates an existing file or creates a new one, so a failed write can
        // leave a partial file behind.
        using (_stream = new FileStream(fileLocation, FileMode.Create))
        {
          _serializer.Serialize(_stream, _manager.Settings);
        }
      }
      catch (System.Security.SecurityException)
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
        return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.ConfigurationSettingsException"));
      }
      finally
      {
        // On the very first call this field is null if the FileStream constructor threw. On later
        // calls it may still hold the previous, already closed stream.
        if (_stream != null)
        {
          _stream.Close();
        }
      }

      // Reached only when the write finished without any handler returning.
      return new SerializationResult(true, null);
    }

    public SerializationResult DeserializeConfigurationSettings(string fileLocation)
    {
      if (string.IsNullOrEmpty(fileLocation))
      {
        return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileLocationIsEmpty"));
      }

      // This check gives a specific message up front; the FileNotFoundException handler still
      // covers a file removed between the check and the open.
      if (!File.Exists(fileLocation))
      {
        return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.FileDoesNotExist"));
      }

      try
      {
        _serializer = new XmlSerializer(typeof (Settings));
        // FileShare.None makes other attempts to open the file fail while it is being read.
        using (_stream = File.Open(fileLocation, FileMode.Open, FileAccess.Read, FileShare.None))
        {
          // A file whose root element does not match Settings, or that is malformed, throws inside
          // Deserialize. The assignment never runs in that case, so the manager keeps its previous
          // Settings and the bare catch returns the generic message.
          _manager.Settings = (Settings)_serializer.Deserialize(_stream);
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
      catch
      {
        return new SerializationResult(false, _localizationService.GetResourceString("SettingsSerializeService.ConfigurationSettingsException"));
      }
      finally
      {
        if (_stream != null)
        {
          _stream.Close();
        }
      }

      return new SerializationResult(true, null);
    }


    /// <summary>
    /// Loads the file, finds the first node matching the XPath in nodeName (for example
    /// "/Settings/Port"), replaces its text with value.ToString(), and saves the file. If no node
    /// matches, the document is saved unchanged. Exceptions from loading or saving are not caught
    /// and reach the caller.
    /// </summary>
    public void SetSingleXmlNode(string filePath, string nodeName, object value)
    {
      System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
      // A null resolver stops the document from fetching external resources such as DTDs while
      // loading.
      doc.XmlResolver = null;
      doc.Load(filePath);
      System.Xml.XmlNode node = doc.SelectSingleNode(nodeName);

      if (node != null)
      {
        node.InnerText = value.ToString();
      }
      doc.Save(filePath);        
    }

    #endregion
  }
}
