/*
 * Provides the ScriptSettings object through one Get call.
 */
using SYRELIX.domain;

namespace SYRELIX.services.Interfaces
{
    public interface IScriptSettingsRepository
    {
        ScriptSettings Get();
    }
}
