namespace SYRELIX.services.Enums
{
    /// <summary>
    /// Selects which log file an entry goes to; Custom pairs with a caller-given path.
    /// </summary>
    public enum LogDestination
    {
        Normal,
        Error,
        Calibration,
        Custom,
        /// <summary>
        /// The communication log and the calibration log.
        /// </summary>
        Both,
        /// <summary>
        /// Names the screens use for the caller's file.
        /// </summary>
        File = Custom,
        Csv = Custom
    }
}
