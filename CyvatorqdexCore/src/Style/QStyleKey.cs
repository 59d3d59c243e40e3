/*
 * Numbers the style keys in one uint space. Keys 1 to 27, and 88 to 90, carry a QStyleType
 * attribute naming the value type stored under them. Keys 28 to 85 name predefined style sets such
 * as Pages or Tables. Counters and CounterIncrements carry no type, and UserDefined sits far above
 * every built-in key.
 */
namespace Cyvator.qdex.Core.Style
{
    public enum QStyleKey : uint
    {
        None = 0,

        /// <summary>
        /// QStyleType gives each key's value type: AspectRatio and the margins hold floats, colors
        /// hold QColor, and flags such as Bold hold bool.
        /// </summary>
        [QStyleType(typeof(float))]
        AspectRatio = 1,

        [QStyleType(typeof(QColor))]
        BackgroundColor = 2,

        [QStyleType(typeof(bool))]
        Bold = 3,

        [QStyleType(typeof(QColor))]
        BorderColor = 4,

        [QStyleType(typeof(float))]
        BorderThickness = 5,

        [QStyleType(typeof(string))]
        FontName = 6,

        [QStyleType(typeof(float))]
        FontSize = 7,

        /// <summary>
        /// Footer and Header both store a QModelHeader, not a string or a style set.
        /// </summary>
        [QStyleType(typeof(Models.QModelHeader))]
        Footer = 8,

        [QStyleType(typeof(QColor))]
        ForegroundColor = 9,

        [QStyleType(typeof(Models.QModelHeader))]
        Header = 10,

        [QStyleType(typeof(QHorizontalAlignment))]
        HorizontalAlignment = 11,

        [QStyleType(typeof(bool))]
        Italic = 12,

        [QStyleType(typeof(float))]
        LineThickness = 13,

        [QStyleType(typeof(float))]
        MarginBottom = 14,

        [QStyleType(typeof(float))]
        MarginLeft = 15,

        [QStyleType(typeof(float))]
        MarginRight = 16,

        [QStyleType(typeof(float))]
        MarginTop = 17,

        [QStyleType(typeof(QNumbering))]
        Numbering = 18,

        [QStyleType(typeof(bool))]
        Subscript = 19,

        [QStyleType(typeof(bool))]
        Superscript = 20,

        [QStyleType(typeof(QTextAlignment))]
        TextAlignment = 21,

        [QStyleType(typeof(bool))]
        Underline = 22,

        [QStyleType(typeof(bool))]
        UseNativeStyles = 23,

        [QStyleType(typeof(bool))]
        SquareBorder = 24,

        [QStyleType(typeof(QVerticalAlignment))]
        VerticalAlignment = 25,

        [QStyleType(typeof(QVisibility))]
        Visibility = 26,

        [QStyleType(typeof(float))]
        WidthPercentage = 27,

        /// <summary>
        /// Ends the keys that carry a QStyleType: keys strictly between None and SENTINEL are the
        /// ones the QStyleSet indexer reads and writes by name.
        /// </summary>
        SENTINEL = 28,

        /// <summary>
        /// This shares the value 28 with SENTINEL, so the style-set range begins right where the
        /// typed keys stop; because two names share 28, converting that value back to a name may
        /// give either.
        /// </summary>
        FirstPredefinedStyleSetKey = 28,


        Axes = 29,

        Buttons = 30,

        Callouts = 31,

        Choices = 32,

        ChoiceLists = 33,

        Documents = 34,

        Drawings = 35,

        Equations = 36,

        EvenChoices = 37,

        EvenTableRows = 38,

        FigureCaptions = 39,

        Figures = 40,

        Footers = 41,

        Headers = 42,

        Hyperlinks = 43,

        Images = 44,

        Labels = 45,

        MultiSelectLists = 46,

        OddChoices = 47,

        OddTableRows = 48,

        Options = 49,

        Pages = 50,

        Paragraphs = 51,

        Plots = 52,

        Sections = 53,
        /// <summary>
        /// The six levels are consecutive, so level n is SectionsLevel1 plus n minus 1; for
        /// example, level 3 is 54 + 2 = 56.
        /// </summary>
        SectionsLevel1 = 54,
        SectionsLevel2 = 55,
        SectionsLevel3 = 56,
        SectionsLevel4 = 57,
        SectionsLevel5 = 58,
        SectionsLevel6 = 59,
        SectionHeadings = 60,
        /// <summary>
        /// Heading levels follow the same pattern from 61, so level 4 headings are 61 + 3 = 64.
        /// </summary>
        SectionLevel1Headings = 61,
        SectionLevel2Headings = 62,
        SectionLevel3Headings = 63,
        SectionLevel4Headings = 64,
        SectionLevel5Headings = 65,
        SectionLevel6Headings = 66,
        SectionsNoTitle = 67,

        Series = 68,
        /// <summary>
        /// Series1 to Series6 run 69 to 74, so SeriesN is Series plus N.
        /// </summary>
        Series1 = 69,
        Series2 = 70,
        Series3 = 71,
        Series4 = 72,
        Series5 = 73,
        Series6 = 74,

        Sliders = 75,

        Stacks = 76,

        TableCells = 77,

        TableHeaders = 78,

        TableRows = 79,

        Tables = 80,

        TextInputs = 81,
        
        ToggleSwitches = 82,

        Videos = 83,

        Webs = 84,

        LastPredefinedStyleSetKey = 85,

        /// <summary>
        /// Ends the predefined style-set keys for the parser's style map; it shares its value with
        /// LastPredefinedStyleSetKey.
        /// </summary>
        FirstPredefinedQStyleKey = 85,


        /// <summary>
        /// Counters and CounterIncrements carry no QStyleType, so nothing here fixes their value
        /// type.
        /// </summary>
        Counters = 86,

        CounterIncrements = 87,

        /// <summary>
        /// Whether an element's drawing is cut off at its bounds, and whether its text can be
        /// selected or edited.
        /// </summary>
        [QStyleType(typeof(bool))]
        ClipToBounds = 88,

        /// <summary>
        /// Selectable and Editable are typed bool but lie above SENTINEL, outside the range it
        /// bounds.
        /// </summary>
        [QStyleType(typeof(bool))]
        Selectable = 89,

        [QStyleType(typeof(bool))]
        Editable = 90,


        /// <summary>
        /// UserDefined is 0x08000000, far above the largest built-in key, 90.
        /// </summary>
        UserDefined = 0x08000000
    }
}
