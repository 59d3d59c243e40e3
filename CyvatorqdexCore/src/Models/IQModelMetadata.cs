/*
 * Read-only metadata contract for a model group, with fields typed by kind. Descriptive text is
 * IQModelText, points in time are DateTime, links to other resources are Uri or IList of Uri, and
 * codes such as Format, Language and Type are strings.
 */
using System;
using System.Collections.Generic;

using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelMetadata : IQModelGroup, IQModelTitle
    {
        IQModelText Abstract { get; }
        IQModelText AccessRights { get; }
        IQModelText AccrualMethod { get; }
        IQModelText AccrualPeriodicity { get; }
        IQModelText AccrualPolicy { get; }
        IQModelText AlternativeTitle { get; }
        IQModelText Audience { get; }
        /// <summary>
        /// Available and Valid are QDateRange values, unlike the single DateTime date fields.
        /// </summary>
        QDateRange Available { get; }
        /// <summary>
        /// Multi-valued fields are declared as IList, while the singular fields hold one value
        /// each.
        /// </summary>
        IList<IQModelText> BibliographicCitations { get; }
        IQModelText ConformsTo { get; }
        IList<IQModelText> Contributors { get; }
        /// <summary>
        /// CoverImage is the only image-typed field.
        /// </summary>
        IQModelImage CoverImage { get; }
        string Coverage { get; }
        /// <summary>
        /// DateTime is a value type, so none of the date fields can be null.
        /// </summary>
        DateTime Created { get; }
        IQModelText Creator { get; }
        DateTime Date { get; }
        DateTime DateAccepted { get; }
        DateTime DateCopyrighted { get; }
        DateTime DateSubmitted { get; }
        IQModelText Description { get; }
        IQModelText EducationLevel { get; }
        String Extent { get; }
        String Format { get; }
        /// <summary>
        /// Relations to other resources are Uri values, and only some of them are lists.
        /// </summary>
        Uri HasFormat { get; }
        Uri HasPart { get; }
        Uri HasVersion { get; }
        String Identifier { get; }
        IQModelText InstructionalMethod { get; }
        Uri IsFormatOf { get; }
        Uri IsPartOf { get; }
        IList<Uri> IsReferencedBy { get; }
        Uri IsReplacedBy { get; }
        IList<Uri> IsRequiredBy { get; }
        DateTime Issued { get; }
        IList<Uri> IsVersionOf { get; }
        String Language { get; }
        IQModelText License { get; }
        IQModelText Mediator { get; }
        IQModelText Medium { get; }
        DateTime Modified { get; }
        IQModelText Provenance { get; }
        IQModelText Publisher { get; }
        IList<Uri> References { get; }
        IList<Uri> Relation { get; }
        IList<Uri> Replaces { get; }
        IList<Uri> Requires { get; }
        IQModelText Rights { get; }
        IQModelText RightsHolder { get; }
        Uri Source { get; }
        IQModelText Spatial { get; }
        IQModelText Subject { get; }
        IQModelText Temporal { get; }
        /// <summary>
        /// This declaration hides the settable Title of IQModelTitle, so through this interface
        /// Title can only be read.
        /// </summary>
        IQModelText Title { get; }
        String Type { get; }
        QDateRange Valid { get; }
        /// <summary>
        /// Typed as System.Version, not as a string.
        /// </summary>
        Version Version { get; }
    }
}
