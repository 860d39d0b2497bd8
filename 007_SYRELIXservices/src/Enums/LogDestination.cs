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
        Custom
    }
}
