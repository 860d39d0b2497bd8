namespace SYRELIX.modules.content
{
    /// <summary>
    /// Status codes that IZEvkitComm.ReadRegister returns through its out parameter.
    /// </summary>
    public enum ERR_CODES
    {
        ZSUCCESS = 0
    }
}
