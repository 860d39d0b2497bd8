namespace SYRELIX.modules.content
{
    /// <summary>
    /// Start folder of the command console's script dialog, as the type code that IDialogService
    /// takes.
    /// </summary>
    public static class OpenFileMode
    {
        /// <summary>
        /// No special start folder.
        /// </summary>
        public const int Default = 0;
    }
}
