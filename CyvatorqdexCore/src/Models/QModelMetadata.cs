/*
 * Metadata record for a document, built as a group so that it sits in the model tree under its
 * parent. The constructor creates every collection and both date ranges, so none of them is null
 * on a fresh instance. Single text, image, URI and string values stay null, and DateTime values
 * stay at DateTime.MinValue until they are set. Most setters are internal, so outside this
 * assembly only Title and the contents of the lists can change.
 */
using System;
using System.Collections.Generic;
using QUri = System.Uri;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines the metadata specification of the system. Based largely off of the Dublin Core element set <a href="http://dublincore.org/documents/dces/">http://dublincore.org/documents/dces/</a>
    /// </summary>
    public class QModelMetadata : QModelGroup, IQModelMetadata
    {
        /// <summary>
        /// Only a parent constructor is declared, and the base constructor rejects a null parent.
        /// </summary>
        public QModelMetadata(IQModel parent)
            : base(parent)
        {
            Available = new QDateRange();
            // The text lists hold models, while the relation lists below hold System.Uri values
            // under the QUri alias.
            BibliographicCitations = new List<IQModelText>();
            Contributors = new List<IQModelText>();
            IsReferencedBy = new List<QUri>();
            IsRequiredBy = new List<QUri>();
            IsVersionOf = new List<QUri>();
            References = new List<QUri>();
            Relation = new List<QUri>();
            Replaces = new List<QUri>();
            Requires = new List<QUri>();
            Valid = new QDateRange();
        }

#region IQModelMetadata properties

        /// <summary>
        /// Single-valued text entries are models rather than strings, and they start as null.
        /// </summary>
        public IQModelText Abstract { get; internal set; }
        public IQModelText AccessRights { get; internal set; }
        public IQModelText AccrualMethod { get; internal set; }
        public IQModelText AccrualPeriodicity { get; internal set; }
        public IQModelText AccrualPolicy { get; internal set; }
        public IQModelText AlternativeTitle { get; internal set; }
        public IQModelText Audience { get; internal set; }
        public QDateRange Available { get; internal set; }
        /// <summary>
        /// These two lists have private setters, so the instances created in the constructor are
        /// used for the object's whole lifetime; the URI lists can be replaced from within the
        /// assembly.
        /// </summary>
        public IList<IQModelText> BibliographicCitations { get; private set; }
        public IQModelText ConformsTo { get; internal set; }
        public IList<IQModelText> Contributors { get; private set; }
        public IQModelImage CoverImage { get; internal set; }
        public string Coverage { get; internal set; }
        /// <summary>
        /// DateTime is a value type, so an unset date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Created { get; internal set; }
        public IQModelText Creator { get; internal set; }
        public DateTime Date { get; internal set; }
        public DateTime DateAccepted { get; internal set; }
        public DateTime DateCopyrighted { get; internal set; }
        public DateTime DateSubmitted { get; internal set; }
        public IQModelText Description { get; internal set; }
        public IQModelText EducationLevel { get; internal set; }
        public string Extent { get; internal set; }
        public string Format { get; internal set; }
        public QUri HasFormat { get; internal set; }
        public QUri HasPart { get; internal set; }
        public QUri HasVersion { get; internal set; }
        public string Identifier { get; internal set; }
        public IQModelText InstructionalMethod { get; internal set; }
        public QUri IsFormatOf { get; internal set; }
        public QUri IsPartOf { get; internal set; }
        public IList<QUri> IsReferencedBy { get; internal set; }
        public QUri IsReplacedBy { get; internal set; }
        public IList<QUri> IsRequiredBy { get; internal set; }
        public DateTime Issued { get; internal set; }
        public IList<QUri> IsVersionOf { get; internal set; }
        public string Language { get; internal set; }
        public IQModelText License { get; internal set; }
        public IQModelText Mediator { get; internal set; }
        public IQModelText Medium { get; internal set; }
        public DateTime Modified { get; internal set; }
        public IQModelText Provenance { get; internal set; }
        public IQModelText Publisher { get; internal set; }
        public IList<QUri> References { get; internal set; }
        public IList<QUri> Relation { get; internal set; }
        public IList<QUri> Replaces { get; internal set; }
        public IList<QUri> Requires { get; internal set; }
        public IQModelText Rights { get; internal set; }
        public IQModelText RightsHolder { get; internal set; }
        public QUri Source { get; internal set; }
        public IQModelText Spatial { get; internal set; }
        public IQModelText Subject { get; internal set; }
        public IQModelText Temporal { get; internal set; }
        /// <summary>
        /// This is the only property with a public setter; QModelDocument.ReferenceString reads its
        /// Text and falls back to the name when Title is null.
        /// </summary>
        public IQModelText Title { get; set; }
        public string Type { get; internal set; }
        public QDateRange Valid { get; internal set; }
        /// <summary>
        /// This is System.Version, and it is null until assigned.
        /// </summary>
        public Version Version { get; internal set; }
#endregion

    }
}
