/*
 * Exposes the manager's settings as CurrentSettings, reading them from the manager on every access
 * rather than keeping its own reference.
 */
namespace SYRELIX.services
{
    using SYRELIX.domain;
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.services.Interfaces;

	/// <summary>
	/// 'Handles the tracking of settings.
	/// </summary>
	public class SettingsService : ISettingsService
    {
        #region ** fields
        private IManager _manager;
        #endregion

        #region ** constructor
        public SettingsService(IManager manager)
        {
            Watcher.AssertNotNull(() => manager);

            _manager = manager;
        }
        #endregion

        #region ** methods
        /// <summary>
        /// Each get goes to the manager, so a Settings object the manager replaces is seen at once.
        /// </summary>
        public Settings CurrentSettings { get { return _manager.Settings; } }
        #endregion
    }
}
