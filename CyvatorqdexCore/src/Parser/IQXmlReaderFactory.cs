using Cyvator.qdex.Core.Utilities;
using System.IO;
using System.Xml;

namespace Cyvator.qdex.Core.Parser
{

  /// <summary>
  /// This class is used to register and create instances of XmlReader based on 
  /// the provided schemaID.
  /// </summary>
  public interface IQXmlReaderFactory
  {

    /// <summary>
    /// Registers an XSD with the XmlReaderFactory for validating an XML file.
    /// </summary>
    /// <param name="schemaStream">
    /// A FileInputStream to the XML schema to register.
    /// </param>
    /// <returns>
    /// The schemaID for the registered XML schema to use in the createParser method.
    /// </returns>
    int RegisterSchema( Stream schemaStream );

    /// <summary>
    /// Registers a schema from one or more URLs and returns a single schemaID for use with Create.
    /// Because of params, a call with no URLs also compiles. An ID from either RegisterSchema
    /// overload is released through UnregisterSchema, and every Create overload takes the same kind
    /// of ID.
    /// </summary>
    int RegisterSchema( params string[] urls );

    /// <summary>
    /// Unregisters an XSD with the XmlReaderFactory for validating an XML file.
    /// </summary>
    /// <param name="schemaID">
    /// The schemaID the XSD is registered agains.
    /// </param>
    /// <returns>
    /// True if the schema was successfully removed.
    /// </returns>
    bool UnregisterSchema( int schemaID );

    /// <summary>
    /// Creates a new XmlReader instance at a given URL.
    /// </summary>
    /// <param name="url">
    /// The URL to read from (e.g. "http://example.com", "file://C...", "ftp://example.org")
    /// </param>
    /// <param name="schemaID">
    /// SchemaID to validate the XML file against. 
    /// </param>
    /// <param name="nameTable">
    /// Optional name table to enable optimized XML parsing.
    /// </param>
    /// <param name="validationCallback">
    /// Optional delegate to bind to the reader to handler validation errors.
    /// </param>
    /// <returns>
    /// A new instance of the XML reader corresponding to the URL.
    /// </returns>
    XmlReader Create( string url, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null );

    /// <summary>
    /// Creates a new XmlReader instance for a given Stream.
    /// </summary>
    /// <param name="input">
    /// The stream to read from.
    /// </param>
    /// <param name="schemaID">
    /// SchemaID to validate the XML file against. 
    /// </param>
    /// <param name="nameTable">
    /// Optional name table to enable optimized XML parsing.
    /// </param>
    /// <param name="validationCallback">
    /// Optional delegate to bind to the reader to handler validation errors.
    /// </param>
    /// <returns>
    /// A new instance of the XML reader corresponding to the stream.
    /// </returns>
    XmlReader Create( Stream input, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null );

    /// <summary>
    /// Creates a new XmlReader instance for a given TextReader.
    /// </summary>
    /// <param name="input">
    /// The stream to read from.
    /// </param>
    /// <param name="schemaID">
    /// SchemaID to validate the XML file against. 
    /// </param>
    /// <param name="nameTable">
    /// Optional name table to enable optimized XML parsing.
    /// </param>
    /// <param name="validationCallback">
    /// Optional delegate to bind to the reader to handler validation errors.
    /// </param>
    /// <returns>
    /// A new instance of the XML reader corresponding to the input reader.
    /// </returns>
    XmlReader Create( TextReader input, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null );
  }

}
