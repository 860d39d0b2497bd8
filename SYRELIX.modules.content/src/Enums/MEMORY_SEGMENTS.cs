namespace SYRELIX.modules.content
{
    /// <summary>
    /// Memory numbers of IZEvkitComm.ReadRegister and WriteRegister.
    /// </summary>
    public enum MEMORY_SEGMENTS
    {
        /// <summary>
        /// The non-volatile memory (FTP/NVM).
        /// </summary>
        eFTP = 0,

        /// <summary>
        /// The working registers (SRB).
        /// </summary>
        eSRB = 1
    }
}
