/*
 * Entry points of the nested DocumentParser: three Parse overloads open a reader from a stream, a
 * URI string or a TextReader, store it in the shared reader field, run ParseDocumentRoot and
 * return the root field. Exceptions of the listed parser type propagate untouched, and any other
 * exception is wrapped in a QParserException and handed to IssueError. A paginator whose hooks do
 * nothing is also declared here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public partial class QDocumentParser : IQParser
    {
        #region Document Parser

        private partial class DocumentParser : QDocumentParserBase
        {
            static readonly Uri cyvatorUri = new Uri("http://www.cyvator.com");
            static readonly Uri defaultStreamUri = new Uri("tcpip://localhost:18000");
            static readonly char[] matrixColumnSeparator = { ' ' };


            /// <summary>
            /// Every hook is empty, so document, section, header, footer and page-break events are
            /// accepted and ignored.
            /// </summary>
            class DummyPaginator : IQPaginator
            {
                public void StartDocument(IQModelDocument document)
                {
                }

                public void EndDocument(IQModelDocument document)
                {
                }

                public void StartSection(IQModelSection section)
                {
                }

                public void EndSection(IQModelSection section)
                {
                }

                public void StartSectionElement(IQModel element)
                {
                }

                public void EndSectionElement(IQModel element)
                {
                }

                public void StartHeader(IQModelHeader header)
                {
                }

                public void EndHeader(IQModelHeader header)
                {
                }

                public void StartFooter(IQModelHeader footer)
                {
                }

                public void EndFooter(IQModelHeader footer)
                {
                }

                public void PageBreak()
                {
                }

                /// <summary>
                /// These get-only auto-properties have no setter or initializer, so all three read
                /// as null.
                /// </summary>
                public IList<IQModelPage> Pages { get; }
                public IQModelPage CurrentPage { get; }
                public Dictionary<IQBindable, WeakReference<IQPage>> PageMap { get; }
            }

            /// <summary>
            /// Parses from a raw stream; neither uri nor documentUri is assigned here.
            /// </summary>
            public QDocumentRoot Parse(Stream stream)
            {
                #region Implementation

                try
                {
                    // The reader lives in a field so ParseDocumentRoot can use it; the using block
                    // disposes it even when parsing throws.
                    using (reader = GetDocumentReader(stream))
                        ParseDocumentRoot();
                }
                catch (QParserException)
                {
                    // A bare throw keeps the original stack trace of parser errors.
                    throw;
                }
                catch (Exception ex)
                {
                    // The source context is empty because a stream carries no location.
                    IssueError(new QParserException(new QSourceContext(), ex.Message, ex));
                }

                return root;

                #endregion
            }

            /// <summary>
            /// Parses the document at the given URI and records that URI for later lookups.
            /// </summary>
            public QDocumentRoot Parse(string uri)
            {
                #region Implementation

                try
                {
                    using (reader = GetDocumentReader(uri))
                    {
                        // Both fields are set after the reader opens and before parsing, so
                        // ParseDocumentRoot can read them.
                        documentUri = uri;
                        this.uri = uri;
                        ParseDocumentRoot();
                    }
                }
                catch (QSourceException)
                {
                    // Only QSourceException passes through unchanged here.
                    throw;
                }
                catch (Exception ex)
                {
                    // The context carries the URI so the reported error names the document.
                    IssueError(new QParserException(new QSourceContext(uri, 8772L), ex.Message, ex));
                }

                return root;

                #endregion
            }

            /// <summary>
            /// The caller supplies the URI separately because a TextReader has none; documentUri is
            /// not assigned.
            /// </summary>
            public QDocumentRoot Parse(TextReader textReader, string uri)
            {
                #region Implementation

                try
                {
                    using (reader = GetDocumentReader(textReader))
                    {
                        this.uri = uri;
                        ParseDocumentRoot();
                    }

                }
                catch (QParserException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The context is empty even though uri is known.
                    IssueError(new QParserException(new QSourceContext(), ex.Message, ex));
                }

                return root;

                #endregion
            }
        }

        #endregion
    }
}
