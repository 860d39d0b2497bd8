/*
 * Exposes the user settings held by the manager. Get reads them through the manager on every call,
 * and the constructor rejects a null manager.
 */
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.services.Interfaces;

namespace SYRELIX.services
{
    public class UserSettingsRepository : IUserSettingsRepository
    {
        private readonly IManager _manager;

        public UserSettingsRepository(IManager manager)
        {
            Watcher.AssertNotNull(() => manager);
            _manager = manager;
        }

        public UserSettings Get()
        {
            return _manager.Settings.UserSettings;
        }
    }
}
