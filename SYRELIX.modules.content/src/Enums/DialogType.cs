namespace SYRELIX.modules.content
{
    /// <summary>
    /// Start folders of the file dialogs opened from the menu banner, as the type codes that
    /// IDialogService takes (1 profiles, 2 memory dumps). Constants rather than an enum, because
    /// the dialog service takes a plain int.
    /// </summary>
    public static class DialogType
    {
        /// <summary>
        /// A device description file (*.xml, *.evk): starts in the profiles folder, which holds the
        /// description files of the sensors.
        /// </summary>
        public const int OpenFile = 1;

        /// <summary>
        /// Saving a memory dump: starts in the memory dumps folder.
        /// </summary>
        public const int SaveFile = 2;

        /// <summary>
        /// Loading a memory dump: starts in the memory dumps folder.
        /// </summary>
        public const int LoadFile = 2;
    }
}
