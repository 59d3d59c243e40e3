namespace Cyvator.qdex.Core.Style
{
    /// <summary>
    /// Simple class to distribute the colours in the UI with a centralised place to set the colour.
    /// </summary>
    /// <remarks>
    /// All Colors in the UI must be retrieved from this Theme class.
    /// </remarks>
    public static class QTheme
    {
        #region ColorTheme

        /// <summary>
        /// Colour scheme of the theme.
        /// </summary>
        private const uint QDEX_PRIMARY_COLOR = 0xFFD64526;
        /// <summary>
        /// Each constant is a 32-bit ARGB value, with alpha in the top byte. Every one here uses
        /// 0xFF, which is fully opaque.
        /// </summary>
        private const uint QDEX_SECONDARY_COLOR = 0xFF5BC0EB;
        private const uint QDEX_TERTIARY_COLOR = 0xFFFDE74C;
        private const uint QDEX_QUARTERNARY_COLOR = 0xFF9BC53D;
        private const uint QDEX_QUINARY_COLOR = 0xFFFA7921;

        #endregion

        /// <summary>
        /// Primary color  of the theme.
        /// </summary>
        public static QColor PrimaryColor { get => (QColor)QDEX_PRIMARY_COLOR; }

        /// <summary>
        /// Secondary (2nd in order of precedence) color of the theme.
        /// </summary>
        public static QColor SecondaryColor { get => (QColor)QDEX_SECONDARY_COLOR; }

        /// <summary>
        /// Tertiary (3rd in order of precedence) color of the theme.
        /// </summary>
        public static QColor TertiaryColor { get => (QColor)QDEX_TERTIARY_COLOR; }

        /// <summary>
        /// Quarternary (4th in order of precedence) color of the theme.
        /// </summary>
        public static QColor QuarternaryColor { get => (QColor)QDEX_QUARTERNARY_COLOR; }

        /// <summary>
        /// Quintary (5th in order of precedence) color of the theme.
        /// </summary>
        public static QColor QuintaryColor { get => (QColor)QDEX_QUINARY_COLOR; }
        
        /// <summary>
        /// Accent color that is to be used in overlays.
        /// </summary>
        public static QColor AccentColor { get => PrimaryColor; }

        /// <summary>
        /// Color to use in delete button on Library.
        /// </summary>
        public static QColor LibraryDeleteButtonColor { get => (QColor)0xFFE74C3C; }

        /// <summary>
        /// Color to use in update button on Library.
        /// </summary>
        public static QColor LibraryUpdateButtonColor { get => (QColor)0xFF3498DB; }

        /// <summary>
        /// Color to use in update and open button on Library.
        /// </summary>
        public static QColor LibraryUpdateAndOpenButtonColor { get => (QColor)0xFF2ECC71; }
        
        /// <summary>
        /// Color used for links.
        /// </summary>
        public static QColor LinkColor { get => SecondaryColor; }
        
        /// <summary>
        /// Color used for cross references.
        /// </summary>
        public static QColor CrossReferenceColor { get => PrimaryColor; }
        
        /// <summary>
        /// Color used for callouts.
        /// </summary>
        public static QColor CalloutColor { get => QuarternaryColor; }
    }
}
