/*
 * Loads an XML document by file name, checks a stream, and packs one stream into another.
 */
using System.IO;
using System.Xml.Linq;

namespace SYRELIX.services.Interfaces
{
    public interface IXmlReaderService
    {
        XDocument GetXml(string filename);

        bool CheckEVK(Stream inStream);

        bool Pack(Stream inStream, Stream outStream);
    }
}
