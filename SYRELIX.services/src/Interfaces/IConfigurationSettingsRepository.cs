/*
 * Provides the ConfigurationSettings object through one Get call.
 */
using SYRELIX.domain;

namespace SYRELIX.services.Interfaces
{
    public interface IConfigurationSettingsRepository
    {
        ConfigurationSettings Get();
    }
}
