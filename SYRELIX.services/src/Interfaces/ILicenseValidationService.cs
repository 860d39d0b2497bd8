/*
 * Records license acceptance and gives generated or current license hashes as ints.
 */
namespace SYRELIX.services.Interfaces
{
    public interface ILicenseValidationService
    {
        void SetLicense(bool accepted);

        int GenerateLicenseHash();

        int GetCurrentLicenseHash();
    }
}
