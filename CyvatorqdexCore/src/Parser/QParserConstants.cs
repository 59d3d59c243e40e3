namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Attribute names read by the style and mixed content elements of the parser. Unlike
    /// <see cref="QParserTags"/>, these are not element names, so IsTag does not see them.
    /// </summary>
    public static class QParserConstants
    {
        public const string AltTextAttribute = "alt";
        public const string BaselineAttribute = "baseline";
        /// <summary>
        /// Style elements are non-cascading unless this attribute says "true" or "1".
        /// </summary>
        public const string CascadingAttribute = "cascading";
        public const string ColorAttribute = "color";
        public const string CounterAttribute = "counter";
        public const string ImageAttribute = "image";
        public const string InspectAttribute = "inspect";
        public const string NameAttribute = "name";
        public const string NumberingModeAttribute = "mode";
        public const string PatternAttribute = "pattern";
        public const string PointsAttribute = "points";
        public const string ReferenceAttribute = "ref";
        public const string ScaleAttribute = "scale";
        public const string SourceAttribute = "src";
        public const string SuffixAttribute = "suffix";
        public const string TextAttribute = "text";
        public const string URLAttribute = "url";
    }
}
