using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using Cyvator.qdex.Core.Utilities;
using Unity;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// A factory object for the actual qdex <see cref="IQXmlReader"/> implementation.
    /// </summary>
    public class QXmlReaderFactory : IQXmlReaderFactory
    {
        #region Fields

        /// <summary>
        /// Ids start at 0 and only ever grow, so an id freed by UnregisterSchema is never handed
        /// out again within this factory.
        /// </summary>
        private int nextSchemaID;
        /// <summary>
        /// The dictionary is read and written only under the id lock, so registering, unregistering
        /// and creating readers on different threads at the same time is covered by that lock.
        /// </summary>
        private Dictionary<int, XmlSchemaSet> schemas;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new instance of a <see cref="QXmlReaderFactory"/> class.
        /// </summary>
        [InjectionConstructor]
        public QXmlReaderFactory()
        {
            nextSchemaID = 0;
            schemas = new Dictionary<int, XmlSchemaSet>();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns the settings for the specified parameter.
        /// </summary>
        /// <param name="schemaID">An integer representing the ID of a schema.</param>
        /// <param name="nameTable">An <see cref="XmlNameTable"/> defining the atomised string names.</param>
        /// <param name="validationCallback">The <see cref="QValidationEventHandler"/> to invoke when validation is enabled.</param>
        /// <returns>The <see cref="XmlReaderSettings"/> object that has been created based on the arguments provided.</returns>
        XmlReaderSettings GetSettings(int schemaID, XmlNameTable nameTable, QValidationEventHandler validationCallback)
        {
            // return an XmlReaderSettings object
            XmlReaderSettings settings = new XmlReaderSettings();

            // An unknown or already unregistered id ends here: debug builds stop at the assert,
            // and release builds throw an XmlException that names the id.
            XmlSchemaSet schemaSet;
            bool found;
            lock (this)
            {
                found = schemas.TryGetValue(schemaID, out schemaSet);
            }
            if(!found)
            {
                System.Diagnostics.Debug.Assert(false);
                throw new XmlException(string.Format(CoreResources.SchemaNotFound, schemaID));
            }

            // Specify the validation settings
            settings.Schemas = schemaSet;
            settings.ValidationType = ValidationType.Schema;
            // Identity constraints (unique, key, keyref) are checked on every reader, whether or
            // not a callback is given.
            settings.ValidationFlags = XmlSchemaValidationFlags.ProcessIdentityConstraints;
            // Without a callback, warnings are not reported and a validation error throws
            // XmlSchemaValidationException from the reader's Read call instead of being passed on.
            if (validationCallback != null)
            {
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

                // The handler is attached to this settings object only, so each reader gets its
                // own closure over the caller's callback.
                settings.ValidationEventHandler += (sender, args) =>
                {
                    // The sender is cast to XmlReader so that BaseURI can name the document in the
                    // reported position; for stream and text input this may be empty.
                    XmlReader reader = (XmlReader)sender;

                    // XmlSeverityType has only Warning and Error, so every other case maps to
                    // Error.
                    QValidationSeverity severity = (args.Severity == XmlSeverityType.Warning) ? QValidationSeverity.Warning : QValidationSeverity.Error;

                    QValidationEventArgs qargs = new QValidationEventArgs(severity, new QSourceContext(reader.BaseURI, args.Exception.LineNumber, args.Exception.LinePosition), args.Message);

                    validationCallback(sender, qargs);
                };
            }
            // Whitespace nodes are kept, but comments never reach the caller.
            settings.IgnoreWhitespace = false;
            settings.IgnoreComments = true;
            // A null name table lets the reader create its own, so names are not shared with other
            // readers.
            settings.NameTable = nameTable;
            // Each reader gets a new resolver, so "resource:" addresses in included or imported
            // schemas and in the document resolve to embedded files.
            settings.XmlResolver = new QXmlResolver();

            return settings;
        }

        /// <summary>
        /// Registers the specified schema stream for use by the validating <see cref="IQXmlReader"/>.
        /// </summary>
        /// <param name="schemaStream">The schema stream.</param>
        /// <returns>The ID of the registered schema.</returns>
        public int RegisterSchema(Stream schemaStream)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // This reader has no settings, so it uses the default resolver and cannot follow
            // "resource:" includes; use the URL overload for those.
            XmlReader reader = XmlReader.Create(schemaStream);
            schemaSet.Add(null, reader);
            // Compile runs before an id is assigned, so a schema that fails to compile throws and
            // never takes up an id.
            schemaSet.Compile();

            // need a lock because we need the incrementation to be atomic
            int schemaID;
            lock (this)
            {
                schemaID = nextSchemaID++;
                // The id was unique when it was taken, so Add cannot fail on a duplicate key.
                schemas.Add(schemaID, schemaSet);
            }
            return schemaID;
        }

        /// <summary>
        /// Registers the specified schema urls for use by the validating <see cref="IQXmlReader"/>.
        /// </summary>
        /// <param name="urls">The schema urls.</param>
        /// <returns>The ID of the registered schema.</returns>
        public int RegisterSchema(params string[] urls)
        {
            QXmlResolver resolver = new QXmlResolver();
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // The resolver is set on both the schema set and the reader settings, so "resource:"
            // addresses work for top-level URLs and for their includes and imports.
            schemaSet.XmlResolver = resolver;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;

            // With no URLs, the set compiles empty and still gets an id; readers validated against
            // it can only report undeclared elements.
            foreach (var url in urls)
            {
                XmlReader reader = XmlReader.Create(url, settings);
                schemaSet.Add(null, reader);
            }
            schemaSet.Compile();

            // need a lock because we need the incrementation to be atomic
            int schemaID;
            lock (this)
            {
                schemaID = nextSchemaID++;
                schemas.Add(schemaID, schemaSet);
            }
            return schemaID;
        }

        /// <summary>
        /// Unregisters the specified schema ID.
        /// </summary>
        /// <param name="schemaID">The schema ID of the schema to unregister.</param>
        /// <returns>True if the schema was found and unregistered, else false.</returns>
        public bool UnregisterSchema(int schemaID)
        {
            lock (this)
            {
                return schemas.Remove(schemaID);
            }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="IQXmlReader"/> class with the specified URL.
        /// </summary>
        /// <param name="url">The URL for the file containing the XML data.</param>
        /// <param name="schemaID">The schema ID for the schema that corresponds to the xml data.</param>
        /// <param name="nameTable">The <see cref="XmlNameTable"/> that is used for atomic string comparisons.</param>
        /// <param name="validationCallback">The callback method that is invoked when the reader fails validation.</param>
        /// <returns>An <see cref="IQXmlReader"/> object.</returns>
        public XmlReader Create(string url, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null)
        {
            // Create the settings object
            XmlReaderSettings settings = GetSettings(schemaID, nameTable, validationCallback);

            return XmlReader.Create(url, settings);
        }

        /// <summary>
        /// Creates a new instance of a <see cref="IQXmlReader"/> class with the specified stream.
        /// </summary>
        /// <param name="input">The stream containing the XML data.</param>
        /// <param name="schemaID">The schema ID for the schema that corresponds to the xml data.</param>
        /// <param name="nameTable">The <see cref="XmlNameTable"/> that is used for atomic string comparisons.</param>
        /// <param name="validationCallback">The callback method that is invoked when the reader fails validation.</param>
        /// <returns>An <see cref="IQXmlReader"/> object.</returns>
        public XmlReader Create(Stream input, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null)
        {
            // Create the settings object
            XmlReaderSettings settings = GetSettings(schemaID, nameTable, validationCallback);

            return XmlReader.Create(input, settings);
        }

        /// <summary>
        /// Creates a new instance of a <see cref="IQXmlReader"/> class with the specified <see cref="TextReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="TextReader"/> containing the XML data.</param>
        /// <param name="schemaID">The schema ID for the schema that corresponds to the xml data.</param>
        /// <param name="nameTable">The <see cref="XmlNameTable"/> that is used for atomic string comparisons.</param>
        /// <param name="validationCallback">The callback method that is invoked when the reader fails validation.</param>
        /// <returns>An <see cref="IQXmlReader"/> object.</returns>
        public XmlReader Create(TextReader reader, int schemaID, XmlNameTable nameTable = null, QValidationEventHandler validationCallback = null)
        {
            // Create the settings object
            XmlReaderSettings settings = GetSettings(schemaID, nameTable, validationCallback);

            return XmlReader.Create(reader, settings);
        }

        #endregion
    }
}
