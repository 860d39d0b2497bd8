/*
 * Records license acceptance as an integer in the application settings. SetLicense stores the hash
 * from GenerateLicenseHash when the license is accepted and 0 when it is not, then saves the
 * settings. GetCurrentLicenseHash reads back the stored value.
 */
using System;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Properties;

namespace SYRELIX.services
{
  public class LicenseValidationService : ILicenseValidationService
  {
    #region - Constructors -

    public LicenseValidationService(IManager manager)
    {
      Watcher.AssertNotNull(() => manager);

      _manager = manager;
    }

    #endregion
    #region - ILicenseValidationService Members -

    /// <summary>
    /// Sets whether the user has accepted the License or not.
    /// </summary>
    public void SetLicense(bool accepted)
    {
      // Saving right after assigning persists the change beyond the current run.
      Settings.Default.LicenseHash = accepted ? GenerateLicenseHash() : 0;
      Settings.Default.Save();
    }

    #endregion

    #region - Members -

    private readonly IManager _manager;

    #endregion

    #region - ILicenseValidationService Members -

    /// <summary>
    /// Gets the stored license hash.
    /// </summary>
    public int GetCurrentLicenseHash()
    {
      return Settings.Default.LicenseHash;
    }

    #endregion

    #region - IHashService Members -

    public int GenerateLicenseHash()
    {
      // Concat with a single argument yields the machine name's own text, so the hash depends only
      // on Environment.MachineName.
      return String.Concat(Environment.MachineName).GetHashCode();
    }

    #endregion
  }
}
