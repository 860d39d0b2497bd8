using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.localization.Interfaces;

namespace SYRELIX.localization
{
    /// <summary>
    /// Applies the language of the user settings: the thread cultures, and the string dictionary
    /// (Languages/&lt;tag&gt;.xaml in this assembly) merged into the application resources, where
    /// LocalizationService finds the strings.
    /// </summary>
    public class LanguageStartUpService : ILanguageStartUpService
    {
        #region ** fields

        /// <summary>
        /// The languages that have a string dictionary; the first one is the fallback.
        /// </summary>
        private static readonly string[] SupportedLanguages = { "en-US" };

        private const string DictionaryFolder = "/SYRELIX.localization;component/Languages/";

        private readonly IManager _manager;

        #endregion

        public LanguageStartUpService(IManager manager)
        {
            Watcher.AssertNotNull(() => manager);

            _manager = manager;
        }

        #region ILanguageStartUpService Members

        public void SetLanguage()
        {
            CultureInfo culture = GetCulture();
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Without a running WPF application there are no application resources to fill.
            if (Application.Current == null)
            {
                return;
            }

            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            foreach (var dictionary in mergedDictionaries.Where(IsStringDictionary).ToList())
            {
                mergedDictionaries.Remove(dictionary);
            }
            mergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri(DictionaryFolder + GetDictionaryLanguage(culture) + ".xaml", UriKind.Relative)
            });
        }

        public string GetLanguage()
        {
            return GetCulture().IetfLanguageTag;
        }

        #endregion

        #region ** helpers

        /// <summary>
        /// The culture named by UserSettings.Language; an empty or unknown name gives the settings'
        /// DefaultLanguage.
        /// </summary>
        private CultureInfo GetCulture()
        {
            var userSettings = _manager.Settings.UserSettings;
            try
            {
                if (!string.IsNullOrWhiteSpace(userSettings.Language))
                {
                    return CultureInfo.GetCultureInfo(userSettings.Language.Trim());
                }
            }
            catch (CultureNotFoundException)
            {
            }
            return CultureInfo.GetCultureInfo(userSettings.DefaultLanguage);
        }

        /// <summary>
        /// The dictionary of the culture itself, else of its neutral language (e.g. "en-GB" uses
        /// "en-US"), else the fallback.
        /// </summary>
        private static string GetDictionaryLanguage(CultureInfo culture)
        {
            string exact = SupportedLanguages.FirstOrDefault(l => string.Equals(l, culture.Name, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                return exact;
            }
            string sameLanguage = SupportedLanguages.FirstOrDefault(l => string.Equals(
                CultureInfo.GetCultureInfo(l).TwoLetterISOLanguageName, culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));
            return sameLanguage ?? SupportedLanguages[0];
        }

        private static bool IsStringDictionary(ResourceDictionary dictionary)
        {
            return dictionary.Source != null
                && dictionary.Source.OriginalString.StartsWith(DictionaryFolder, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
