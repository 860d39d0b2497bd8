/*
 * Provides the UserSettings object through one Get call.
 */
using SYRELIX.domain;

namespace SYRELIX.services.Interfaces
{
    public interface IUserSettingsRepository
    {
        UserSettings Get();
    }
}
