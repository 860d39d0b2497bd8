/*
 * Saves the current user settings to the manager's default configuration path and, when that
 * fails, shows the serializer's error message to the user. The caller only gets a success flag.
 * The constructor rejects any null dependency.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Data;
using SYRELIX.services.Interfaces;
using SYRELIX.domain.Enums;

namespace SYRELIX.services
{
    public class ShutdownService : IShutdownService
    {
        private ILocalizationService _localizationService;
        private IMessageService _messageService;
        private IManager _manager;
        private IUserSettingsSerializeService _userSettingsSerializeService;

        public ShutdownService(ILocalizationService localizationService, IMessageService messageService,
            IManager manager, IUserSettingsSerializeService userSettingsSerializeService)
        {
            Watcher.AssertNotNull(() => messageService,
                () => localizationService, () => manager, () => userSettingsSerializeService);
            _messageService = messageService;
            _localizationService = localizationService;
            _manager = manager;
            _userSettingsSerializeService = userSettingsSerializeService;
        }

        public bool SaveConfiguration()
        {
            // The path is read from the manager on every call. Failures come back inside the
            // result and are not thrown.
            SerializationResult result = _userSettingsSerializeService.SerializeUserSettings(_manager.DefaultConfigFilePath);
            if (result.Success)
                return true;
            // The message is whatever the serializer put in the result, which is mostly a
            // localized string, shown with error severity.
            _messageService.ShowInformation(result.ErrorMessage, SeverityEnum.Error, true);
            return false;
        }
    }
}
