namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Handles work needed before the application closes.
    /// </summary>
    public interface IShutdownService
    {
        /// <summary>
        /// Saves the settings of the application to the settings file.
        /// </summary>
        /// <returns>Whether saving the settings file was succesful or not.</returns>
        bool SaveConfiguration();
    }
}
