/*
 * Saves and loads user settings at a file location, returning a SerializationResult.
 */
using SYRELIX.services.Data;

namespace SYRELIX.services.Interfaces
{
    public interface IUserSettingsSerializeService
    {
        SerializationResult SerializeUserSettings(string fileLocation);

        SerializationResult DeserializeUserSettings(string fileLocation);
    }
}
