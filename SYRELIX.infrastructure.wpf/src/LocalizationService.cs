using System.Windows;

namespace SYRELIX.infrastructure.wpf
{
    public interface ILocalizationService
    {
        /// <summary>
        /// Retrieves the string that is mapped to the provided resource key by
        /// the current localization xaml.
        /// </summary>
        string GetResourceString(string resourceKey);
    }

    public class LocalizationService : ILocalizationService
    {
        public string GetResourceString(string resourceKey)
        {
            // Without a running WPF application there is nothing to search, so this returns an
            // empty string instead of throwing.
            if (Application.Current == null)
            {
                return string.Empty;
            }

            object foundReference = Application.Current.TryFindResource(resourceKey);

            // A missing key also yields an empty string, so callers cannot tell it apart from the
            // no-application case.
            if (foundReference != null)
            {
                return foundReference.ToString();
            }

            return string.Empty;
        }
    }
}
