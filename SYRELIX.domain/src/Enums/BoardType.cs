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
        RX66,
        /// <summary>
        /// Same value as Unknown: the name the board discovery starts from before it matches an id.
        /// </summary>
        Undefined = Unknown,
        /// <summary>
        /// Comboard on USB HID 0426:1234, or its bootloader 0426:B71D.
        /// </summary>
        EVKHidDevice = RX66 + 1,
        /// <summary>
        /// Comboard on USB HID 045B:5678, or its serial (COM port) bootloader.
        /// </summary>
        EVKHidDevice2,
        /// <summary>
        /// Board whose first sensor module the initialization always selects.
        /// </summary>
        IPS_manual
    }
}
