namespace SYRELIX.services.Data
{
    /// <summary>
    /// Result of an open file dialog: Result is true when the user chose a file; FileNames holds
    /// every chosen file when multi-select is on.
    /// </summary>
    public class OpenFileDialogResult
    {
        public bool? Result { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; set; }
    }
}
