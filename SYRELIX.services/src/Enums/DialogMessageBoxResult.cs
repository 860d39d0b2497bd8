namespace SYRELIX.services.Enums
{
    /// <summary>
    /// None is the result when no button choice was recorded.
    /// </summary>
    public enum DialogMessageBoxResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        /// <summary>
        /// Spelling the screens use.
        /// </summary>
        OK = Ok
    }
}
