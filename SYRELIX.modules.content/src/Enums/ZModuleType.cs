namespace SYRELIX.modules.content
{
    /// <summary>
    /// Module numbers that IZEvkitComm.GetSelectedModule returns. The two-pin module is module 0,
    /// whose signals the ADC reads on channel 1.
    /// </summary>
    public enum ZModuleType
    {
        TYPE_2pin = 0
    }
}
