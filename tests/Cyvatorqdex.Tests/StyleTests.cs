using System.Collections.Generic;
using System.IO;
using System.Xml;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Style;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// Colours in styles: the colour elements of a document's style block, read by the parser into
    /// a QStyleSet, and read back from the set as the views do.
    /// </summary>
    public class StyleTests
    {
        /// <summary>
        /// Reads one style element the way the document parser does inside a 'style' element.
        /// </summary>
        private class StyleElementReader : QDocumentParserBase
        {
            public StyleElementReader(QValidationEventHandler validationCallback = null)
                : base(validationCallback)
            { }

            public void Read(string element, IQStyleSet styleSet)
            {
                var settings = new XmlReaderSettings();
                settings.NameTable = new NameTable();
                AddMixedContentNames(settings.NameTable);
                currentStyleSet = styleSet;
                using (reader = XmlReader.Create(new StringReader(element), settings))
                {
                    reader.Read();
                    Assert.True(ParseInlineStyleSetElement(reader.LocalName));
                }
            }
        }

        [Fact]
        public void NamedAndArgbColoursAreReadIntoTheStyleSet()
        {
            var parent = new QStyleSet();
            var parser = new StyleElementReader();
            parser.Read("<foreground color=\"tomato\" cascading=\"true\"/>", parent);
            parser.Read("<background color=\"0 128 255 64\"/>", parent);

            Assert.Equal(QColor.Tomato, parent.GetStyle(QStyleKey.ForegroundColor, QColor.Black));
            QColor background = parent.GetStyle(QStyleKey.BackgroundColor, QColor.Black);
            Assert.Equal((QColor)0x400080FFu, background);
            Assert.Equal(new uint[] { 64, 0, 128, 255 }, new[] { background.Alpha(), background.Red(), background.Green(), background.Blue() });

            // Only the cascading colour reaches a child set.
            var child = new QStyleSet(parent);
            Assert.Equal(QColor.Tomato, child.GetStyle(QStyleKey.ForegroundColor, QColor.Black));
            Assert.False(child.TryGetStyle(QStyleKey.BackgroundColor, out QColor _));
        }

        [Fact]
        public void MalformedColourIsReportedAndTheDefaultIsUsed()
        {
            var errors = new List<QValidationEventArgs>();
            var styleSet = new QStyleSet();
            new StyleElementReader((sender, args) => errors.Add(args)).Read("<foreground color=\"not-a-colour\"/>", styleSet);

            var error = Assert.Single(errors);
            Assert.Equal(QValidationSeverity.Error, error.Severity);
            Assert.Equal(1, error.Context.LineNumber);
            Assert.Contains("not-a-colour", error.Message);
            // The parser's default foreground colour.
            Assert.Equal(QColor.Blue, styleSet.GetStyle(QStyleKey.ForegroundColor, QColor.Black));

            // Without a validation callback the same element stops the parse.
            Assert.Throws<QParserException>(() => new StyleElementReader().Read("<foreground color=\"300 0 0\"/>", new QStyleSet()));
        }

        [Fact]
        public void StylesAreReadAndWrittenByNameInAnyCase()
        {
            // Scripts name styles in their own case, e.g. 'bold', and numbers name keys too.
            var styleSet = new QStyleSet();
            styleSet.SetStyle(QStyleKey.Bold, true);
            Assert.Equal(true, styleSet["bold"]);
            Assert.Equal(true, styleSet["3"]);

            styleSet["fontSize"] = 12.0;
            styleSet["9"] = "tomato";
            Assert.Equal(12.0f, styleSet.GetStyle(QStyleKey.FontSize, 0.0f));
            Assert.Equal(QColor.Tomato, styleSet.GetStyle(QStyleKey.ForegroundColor, QColor.Black));
        }

        [Fact]
        public void ScriptsSetStylesWithWholeNumbers()
        {
            // Lua hands a whole number over as a long, not a double.
            var styleSet = new QStyleSet();
            using (var lua = new NLua.Lua())
            {
                lua["style"] = styleSet;
                lua.DoString("style.fontSize = 12; style.bold = 1");
            }
            Assert.Equal(12.0f, styleSet.GetStyle(QStyleKey.FontSize, 0.0f));
            Assert.True(styleSet.GetStyle(QStyleKey.Bold, false));
        }

        [Fact]
        public void NullStyleReadsBackAsNull()
        {
            var parent = new QStyleSet();
            parent.SetStyle<IQStyleSet>(QStyleKey.UserDefined, new QStyleSet(), false);
            var styleSet = new QStyleSet(parent);
            styleSet.SetStyle<IQStyleSet>(QStyleKey.UserDefined, null);

            // The null hides the parent's value, as any local value does.
            Assert.Null(styleSet.GetStyle<IQStyleSet>(QStyleKey.UserDefined));
            Assert.Throws<System.InvalidCastException>(() => styleSet.GetStyle<float>(QStyleKey.UserDefined));
        }

        [Fact]
        public void DeepCloneKeepsItsOwnLinks()
        {
            var linked = new QStyleSet();
            linked.SetStyle(QStyleKey.Bold, true);
            var original = new QStyleSet();
            original.AddLinkToStyles(linked);
            var clone = new QStyleSet();
            clone.DeepCloneMembers(new Dictionary<IQModel, IQModel>(), original);
            Assert.True(clone.GetStyle(QStyleKey.Bold, false));

            var italic = new QStyleSet();
            italic.SetStyle(QStyleKey.Italic, true);
            clone.AddLinkToStyles(italic);
            Assert.True(clone.GetStyle(QStyleKey.Italic, false));
            Assert.False(original.GetStyle(QStyleKey.Italic, false));
        }
    }
}
