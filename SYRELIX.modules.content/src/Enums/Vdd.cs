namespace SYRELIX.modules.content
{
    /// <summary>
    /// Sensor supply voltages, with the values IZEvkitComm.GetSelectedVdd returns for them.
    /// </summary>
    public enum Vdd
    {
        Value5v0 = 1,
        Value3v3 = 2
    }
}
