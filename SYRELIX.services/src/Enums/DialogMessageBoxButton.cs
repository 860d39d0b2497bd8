namespace SYRELIX.services.Enums
{
    /// <summary>
    /// Button sets the dialog service can show, independent of WPF types.
    /// </summary>
    public enum DialogMessageBoxButton
    {
        Ok,
        OkCancel,
        YesNoCancel,
        YesNo,
        /// <summary>
        /// Spellings the screens use.
        /// </summary>
        OK = Ok,
        OKCancel = OkCancel
    }
}
