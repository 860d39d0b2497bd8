namespace SYRELIX.domain.Enums
{
    public enum BoardType
    {
        /// <summary>
        /// Zero is the default, so an unset BoardType reads as Unknown.
        /// </summary>
        Unknown = 0,
        MSDCOM,
        VCOM,
        PSOC,
        RX66
    }
}
