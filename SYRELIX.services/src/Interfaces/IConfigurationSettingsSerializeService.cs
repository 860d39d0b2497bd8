/*
 * Saves and loads configuration settings at a file location, giving a SerializationResult; also
 * sets one XML node in a file.
 */
using SYRELIX.services.Data;

namespace SYRELIX.services.Interfaces
{
    public interface IConfigurationSettingsSerializeService
    {
        SerializationResult SerializeConfigurationSettings(string fileLocation);

        SerializationResult DeserializeConfigurationSettings(string fileLocation);

        void SetSingleXmlNode(string filePath, string nodeName, object value);
    }
}
