namespace SYRELIX.localization.Interfaces
{
    /// <summary>
    /// Applies the user's language at start: thread cultures and the string dictionary that
    /// ILocalizationService.GetResourceString reads.
    /// </summary>
    public interface ILanguageStartUpService
    {
        /// <summary>
        /// Sets the thread cultures from UserSettings.Language and merges that language's string
        /// dictionary into the application resources, replacing one merged before.
        /// </summary>
        void SetLanguage();

        /// <summary>
        /// Gets the IETF language tag of the language in use, e.g. "en-US".
        /// </summary>
        string GetLanguage();
    }
}
