using System;
using System.IO;
using System.Xml.Linq;
using SYRELIX.services.Interfaces;

namespace SYRELIX.services
{
  /// <summary>
  /// Loads chip description files. The packed .evk form of a description has no format given in
  /// the program, so no stream is taken for one and none is packed.
  /// </summary>
  public class XmlReaderService : IXmlReaderService
  {
    #region - Implements IXmlReaderService -

    /// <summary>
    /// Returns the parsed document, or null when the file is missing or not well-formed XML.
    /// </summary>
    public XDocument GetXml(string filename)
    {
      try
      {
        return XDocument.Load(filename);
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// No stream is recognised as a packed .evk description: the format is unknown.
    /// </summary>
    public bool CheckEVK(Stream inStream)
    {
      return false;
    }

    /// <summary>
    /// Nothing is packed and nothing is written to the output: the .evk format is unknown.
    /// </summary>
    public bool Pack(Stream inStream, Stream outStream)
    {
      return false;
    }

    #endregion
  }
}
