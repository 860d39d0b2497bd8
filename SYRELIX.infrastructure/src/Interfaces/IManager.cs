namespace SYRELIX.infrastructure.Interfaces
{
    /// <summary>
    /// manager for configuration, boardcomunicator
    /// </summary>
    public interface IManager
    {
        /// <summary>
        /// common configration
        /// </summary>
        domain.Settings Settings { get; set; }

        /// <summary>
        /// peh design is connected
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Read-only here, so callers can get the default configuration file path but cannot change
        /// it through this interface.
        /// </summary>
        string DefaultConfigFilePath { get; }
    }
}
