/*
 * Compares a remote XML update list with the built-in version constant and reports a newer release
 * that is not blacklisted through a callback. CheckForUpdate runs the check on a background task,
 * which stores its outcome in two shared fields. A continuation on the caller's synchronization
 * context then reads those fields, invokes the callback only on success and clears the flag.
 * NoUpdate adds declined versions to the persisted blacklist so later checks skip them. Every
 * failure is logged and treated as no update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Enums;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Properties;

namespace SYRELIX.services
{
    public class UpdateService : IUpdateService
    {
        /// <summary>
        /// Compared part by part with the newest listed version, so it must keep four numeric
        /// dot-separated parts.
        /// </summary>
        private const string CurrentVersion = "0.0.7.7";
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Starts as the configured address. Check may replace it, and the replacement then holds
        /// for all later checks.
        /// </summary>
        private string _updatePath = Settings.Default.UpdateListAddress;
        private const string UpdatePathTzm = "C:\\Users\\user01\\Documents\\Projekte\\XE.SLI2.EvKit\\SYRELIX\\EVK_INFO.xml";
        private bool _isUpdate;
        private UpdateInfo _updateInfo;
        private readonly ILocalizationService _localizationService;

        public UpdateService(ILoggerService loggerService,
                                     ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            _loggerService = loggerService;
        }

        public void CheckForUpdate(Action<UpdateInfo> callBack)
        {
            // FromCurrentSynchronizationContext needs a context on the calling thread, such as the
            // WPF UI thread. The callback then runs on that thread as well.
            Task.Factory.StartNew(UpdateTask).ContinueWith(x =>
            {
                if (_isUpdate)
                    callBack(_updateInfo);
                _isUpdate = false;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void UpdateTask()
        {
            _isUpdate = Check(out _updateInfo);
        }

        private bool Check(out UpdateInfo updateInfo)
        {
            // When the user's domain matches a fixed name and the local file exists, that file
            // replaces the configured address.
            if (Environment.UserDomainName == "TZM" && File.Exists(UpdatePathTzm))
                _updatePath = UpdatePathTzm;
            _loggerService.LogData(_updatePath, null, LogDestination.Normal, null);
            _loggerService.LogData(CurrentVersion, null, LogDestination.Normal, null);
            XmlSerializer serializer = new XmlSerializer(typeof(List<UpdateInfo>));
            // Gives the out value a non-null default for the early false returns.
            updateInfo = new UpdateInfo();

            Stream resStream;
            try
            {
                resStream = GetStream();
            }
            catch (Exception ex)
            {
                _loggerService.LogData(ex.Message, null, LogDestination.Normal, null);
                return false;
            }
            if (resStream == null)
            {
                _loggerService.LogData(_localizationService.GetResourceString("UpdateService.NoStream"), null, LogDestination.Normal, null);
                return false;
            }
            try
            {
                // Parse or comparison errors, such as a version that is not numeric, end in the
                // catch below and count as no update.
                bool result = Check(ref updateInfo, serializer, resStream);
                if (result)
                    _loggerService.LogData(_localizationService.GetResourceString("UpdateService.NoUpdate") + CurrentVersion + _localizationService.GetResourceString("UpdateService.NewVersion") + updateInfo.NewVersion, null, LogDestination.Normal, null);
                else
                    _loggerService.LogData(_localizationService.GetResourceString("UpdateService.NoUpdate") + CurrentVersion, null, LogDestination.Normal, null);
                return result;
            }
            catch (Exception ex)
            {
                _loggerService.LogData(ex.Message, null, LogDestination.Normal, null);
                return false;
            }
        }

        /// <summary>
        /// Adds the declined version to the persisted blacklist, so later checks return false for
        /// exactly that string. Save errors are only logged.
        /// </summary>
        public void NoUpdate(string version)
        {
            try
            {
                Settings.Default.UpdateBlackList.Add(version);
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                _loggerService.LogData(ex.Message, null, LogDestination.Normal, null);
            }
        }

        private static bool Check(ref UpdateInfo updateInfo, XmlSerializer serializer, Stream resStream)
        {
            List<UpdateInfo> demoUpdateList = (List<UpdateInfo>)serializer.Deserialize(resStream);
            // Chooses the entry with the highest Id, taking the first one when Ids tie. List order
            // and version text play no part in the choice.
            updateInfo = demoUpdateList.Find((UpdateInfo uI) => uI.Id == demoUpdateList.Max(x => x.Id));

            // A blacklisted version, or one equal to the current version, is never offered.
            if (Settings.Default.UpdateBlackList.Contains(updateInfo.NewVersion))
                return false;
            if (string.Equals(CurrentVersion, updateInfo.NewVersion))
                return false;
            var currentSplited = CurrentVersion.Split('.');
            var newSplited = updateInfo.NewVersion.Split('.');

            if (int.Parse(currentSplited[0]) < int.Parse(newSplited[0]))
                return true;
            if (int.Parse(currentSplited[0]) == int.Parse(newSplited[0]))
            {
                if (int.Parse(currentSplited[1]) < int.Parse(newSplited[1]))
                    return true;
                if (int.Parse(currentSplited[1]) == int.Parse(newSplited[1]))
                {
                    if (int.Parse(currentSplited[2]) < int.Parse(newSplited[2]))
                        return true;
                    if (int.Parse(currentSplited[2]) == int.Parse(newSplited[2]))
                        if (int.Parse(currentSplited[3]) < int.Parse(newSplited[3]))
                            return true;
                }
            }
            return false;
        }

        private Stream GetStream()
        {
			// WebRequest.Create accepts http URIs as well as local file paths, so the override
			// file can be read the same way.
			return WebRequest.Create(_updatePath).GetResponse().GetResponseStream();
        }
    }
}
