/*
 * Exposes the current Settings object as a read-only property.
 */
using SYRELIX.domain;

namespace SYRELIX.services.Interfaces
{
    public interface ISettingsService
    {
        Settings CurrentSettings { get; }
    }
}
