/*
 * Implements the script settings repository around a manager passed in at construction.
 */
namespace SYRELIX.services
{
    using SYRELIX.domain;
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.services.Interfaces;

	/// <summary>
	/// 'Handles the persistence of the Script Settings.
	/// </summary>
	public class ScriptSettingsRepository : IScriptSettingsRepository
    {
        #region ** fields
        private readonly IManager _manager;
        #endregion

        #region ** constructor
        public ScriptSettingsRepository(IManager manager)
        {
            Watcher.AssertNotNull(() => manager);

            _manager = manager;
        }
        #endregion

        public ScriptSettings Get()
        {
            return null;
        }
    }
}
