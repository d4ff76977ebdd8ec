/*
 * Tests RenderPdf, which writes glyphs as flowing RTF paragraphs with a font table, a title and a
 * font and size for each run, and also tests PdfRenderer on a line buffer built by hand. The tests
 * cover where rows split into paragraphs, how a gap inside a row becomes a space, the paragraph
 * length limit, and how paragraph flags become justification and a page break before.
 */
using System.Text;
using Xunit;

namespace BAML.Tests
{
    public class RenderPdfTests
    {
        /// <summary>
        /// Renders with default options and the title Report; splitBefore chooses how rows are
        /// grouped into paragraphs.
        /// </summary>
        private static string Render(PdfTextConverter converter, CharList chars, bool splitBefore)
        {
            return Encoding.ASCII.GetString(converter.RenderPdf(new RenderOptions(), splitBefore, chars, "Report", 0));
        }

        [Fact]
        public void RenderPdfWritesParagraphsWithFontAndSize()
        {
            CharList chars = Pages.Lines("First paragraph", "Second one");
            RenderOptions options = new RenderOptions();
            options.AddFont("F1", 5, new PdfFont("Times-Roman"));
            // with a font ref of zero the font is looked up by its page
            options.AddFont("F1", 1, new PdfFont("Courier"));
            foreach (Glyph glyph in chars)
            {
                glyph.FontName = "F1";
                // The line at y 100 uses ref 5, which is Times-Roman and f0; the other line uses
                // ref 0, so its font is found through page 1 and is Courier, f1.
                glyph.FontRef = glyph.Y == 100f ? 5 : 0;
            }

            string rtf = Encoding.ASCII.GetString(new PdfTextConverter().RenderPdf(options, false, chars, "Report", 0));

            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains("{\\fonttbl{\\f0\\fnil Times-Roman;}{\\f1\\fnil Courier;}}", rtf);
            Assert.Contains("{\\info{\\title Report}}", rtf);
            // The 10-point size is written as fs20, counted in half-points.
            Assert.Contains("\\pard\\plain \\li0\\ri0\\sb0\\sa0 \\plain\\f0\\fs20\\cf1 First paragraph\\par\\pard\\plain \\li0\\ri0\\sb0\\sa0 \\plain\\f1\\fs20\\cf1 Second one}", rtf);
        }

        [Fact]
        public void SplitLinesBeforeBreaksAtWiderGapsAndAfterAtEveryRow()
        {
            CharList chars = new CharList();
            // The gaps between rows are 12, 12, 16 and 12 points; with splitBefore, only the wider
            // 16-point gap ends a paragraph, giving three rows and then two.
            foreach (float y in new[] { 100f, 112f, 124f, 140f, 152f })
                Pages.AddLine(chars, "row", 72f, y);

            string before = Render(new PdfTextConverter(), chars, true);
            Assert.Contains("\\cf1 row row row\\par\\pard\\plain \\li0\\ri0\\sb0\\sa0 \\plain\\f0\\fs20\\cf1 row row}", before);

            chars = new CharList();
            foreach (float y in new[] { 100f, 112f })
                Pages.AddLine(chars, "row", 72f, y);

            // Without splitBefore, even two rows 12 points apart become two paragraphs.
            string after = Render(new PdfTextConverter(), chars, false);
            Assert.Contains("row\\par\\pard\\plain \\li0\\ri0\\sb0\\sa0 \\plain\\f0\\fs20\\cf1 row}", after);
        }

        [Fact]
        public void GapInRowBecomesSpace()
        {
            CharList chars = Pages.Lines("ab");
            // ab ends at 72 + 2 × 6 = 84, so cd at 89 leaves a 5-point gap, which is written as
            // one space.
            Pages.AddLine(chars, "cd", 72f + 12f + 5f, 100f);

            Assert.Contains("ab cd}", Render(new PdfTextConverter(), chars, false));
        }

        [Fact]
        public void ParagraphPastLengthLimitStartsNewBox()
        {
            // A first paragraph of 40001 characters is past the limit, so tail goes into a second
            // text buffer.
            CharList chars = Pages.Lines(new string('x', 40001), "tail");
            PdfTextConverter converter = new PdfTextConverter();

            string rtf = Render(converter, chars, false);

            Assert.Equal(2, converter.lineBuffer.Texts.Length);
            Assert.Equal("tail", converter.lineBuffer.Texts[1].ToString());
            Assert.EndsWith("\\pard\\plain \\li0\\ri0\\sb0\\sa0 \\plain\\f0\\fs20\\cf1 tail}", rtf);
        }

        [Fact]
        public void ParagraphFlagsBecomeJustifiedAndPageBreakBefore()
        {
            LineBuffer buffer = new LineBuffer();
            buffer.Texts = new[] { new StringBuilder("a\nb") };
            buffer.CharFormats = new[] { new CharFormatList() };
            // Each char format starts at its index in the text: 0 for a, and 2 for b, after the
            // newline at 1.
            buffer.CharFormats[0].Add(0, 1, 0, 10f, "Helvetica", 0, 0, 0, 0);
            buffer.CharFormats[0].Add(2, 1, 0, 10f, "Helvetica", 0, 0, 0, 0);
            buffer.Runs = new[] { new RunTable() };
            buffer.ParagraphFormats = new[] { new FormatTable() };
            buffer.ParagraphFormatRefs = new[] { new FormatRefList() };
            // Tab stops {0, 720, 360} and flags 0xC000 are expected as \tx360\tx720 and \qj, and
            // the next paragraph's flags 0x10 as \pagebb.
            buffer.ParagraphFormatRefs[0].Add(buffer.ParagraphFormats[0].Add(0, 0, 0, 0, new[] { 0, 720, 360 }, 0xC000));
            buffer.ParagraphFormatRefs[0].Add(buffer.ParagraphFormats[0].Add(0, 0, 0, 0, null, 0x10));

            string rtf = Encoding.ASCII.GetString(new PdfRenderer().Render(buffer, null, new RenderOptions(), null, new[] { new TextBlock() }, null, "", 0));

            Assert.Contains("\\tx360\\tx720\\qj \\plain\\f0\\fs20\\cf1 a\\par", rtf);
            Assert.Contains("\\sa0\\pagebb \\plain\\f0\\fs20\\cf1 b}", rtf);
        }
    }
}
