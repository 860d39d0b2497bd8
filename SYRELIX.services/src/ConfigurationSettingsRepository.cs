/*
 * Implements IConfigurationSettingsRepository over an IManager that the constructor requires to be
 * non-null and keeps in a field; Get returns a ConfigurationSettings reference.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.domain;
using SYRELIX.services.Interfaces;

namespace SYRELIX.services
{
  public class ConfigurationSettingsRepository : IConfigurationSettingsRepository
  {
    #region - Members -

    private readonly IManager _manager;

    #endregion

    #region - Constructors -

    public ConfigurationSettingsRepository(IManager manager)
    {
      // Null checking here makes a missing dependency fail at construction time.
      Watcher.AssertNotNull(() => manager);

      _manager = manager;
    }

    #endregion

    #region - Interface Implementations
    public ConfigurationSettings Get()
    {
      return null;
    }

    #endregion
  }

}
