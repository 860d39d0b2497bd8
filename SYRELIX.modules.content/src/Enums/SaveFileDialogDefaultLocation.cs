namespace SYRELIX.modules.content
{
    /// <summary>
    /// Start folder of the internal-values CSV save dialog, as the type code that IDialogService
    /// takes. Constants rather than an enum, because the dialog service takes a plain int.
    /// </summary>
    public static class SaveFileDialogDefaultLocation
    {
        /// <summary>
        /// The user's Documents folder.
        /// </summary>
        public const int DocumentsFolder = 4;
    }
}
