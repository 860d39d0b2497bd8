namespace SYRELIX.modules.content
{
    /// <summary>
    /// Sensor supply voltages of the gain stage calibration, with the values
    /// IZEvkitComm.GetSelectedVdd returns for them.
    /// </summary>
    public enum VDD_MODES
    {
        VDD_5v0 = 1,
        VDD_3v3 = 2
    }
}
