namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// The mass-storage (MSDCOM) board link that the other version of the program registers; no
    /// member of it is called.
    /// </summary>
    public interface IMSDCOMService
    {
    }
}
