namespace SYRELIX.services.Data
{
    /// <summary>
    /// Result of a save file dialog: Result is true when the user confirmed a file name.
    /// </summary>
    public class SaveFileDialogResult
    {
        public string FileName { get; set; }

        public bool? Result { get; set; }
    }
}
