namespace SYRELIX.modules.content
{
    /// <summary>
    /// Payloads of ReadClickEvent that say which memory image the listeners re-read.
    /// </summary>
    public enum READALL_NAV_TYPES
    {
        /// <summary>
        /// The memory images of the loaded description file, the payload (1) the other wizards
        /// publish after writing a register.
        /// </summary>
        FILE_MEMORY = 1
    }
}
