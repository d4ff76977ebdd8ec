/*
 * Tests how LayoutText turns positioned glyphs into RTF. Each page becomes a section, lines that
 * stand apart get absolutely positioned frames, and shapes lined up as cells become table rows,
 * with merged cells where one cell spans others. Hidden text is dropped, table-of-contents
 * headings get bookmarks, and per-page column counts become section columns. Glyph positions are
 * given in points and checked in twips, 20 to the point.
 */
using System.Text;
using Xunit;

namespace BAML.Tests
{
    public class LayoutTextTests
    {
        /// <summary>
        /// Lays the glyphs out over pageCount whole-page blocks with the given margin, using a
        /// default formatter and default options, and reads the RTF bytes back as ASCII text.
        /// </summary>
        private static string Layout(CharList chars, int pageCount, LayoutContext context, int margin = 0)
        {
            return Encoding.ASCII.GetString(new PdfTextConverter().LayoutText(Pages.Source(pageCount, margin), new NorvoZo.TextFormatter(), new RenderOptions(), new PageOptions(), chars, context, "Layout", 0));
        }

        /// <summary>
        /// a row of cells drawn as shapes 20 points high from the top, with a word in each (points)
        /// </summary>
        private static void AddRow(CharList chars, LayoutContext context, int page, float top, float[] edges, string[] words)
        {
            for (int cell = 0; cell < words.Length; cell++)
            {
                // Each shape runs from one edge to the next, so edges holds one more value than
                // words, and points are scaled by 20 into twips; for example, edges 72 and 200 at
                // top 150 give a shape from 1440,3000 to 4000,3400.
                context.Shapes.Add(new Shape { Page = page, Left = (int)(edges[cell] * 20f), Top = (int)(top * 20f), Right = (int)(edges[cell + 1] * 20f), Bottom = (int)((top + 20f) * 20f) });
                // The text sits 4 points in from the cell edge and 14 points below the top, and
                // every word except the last carries a trailing space.
                Pages.AddLine(chars, words[cell] + (cell < words.Length - 1 ? " " : ""), edges[cell] + 4f, top + 14f, page);
            }
        }

        [Fact]
        public void LayoutTextKeepsEachPageAsSection()
        {
            CharList chars = new CharList();
            Pages.AddLine(chars, "Left", 72f, 100f);
            Pages.AddLine(chars, "Right", 300f, 104f);
            Pages.AddLine(chars, "Alone", 90f, 200f, 2);

            string rtf = Layout(chars, 2, new LayoutContext());

            // Splitting on \sectd and counting the pieces gives one section per page: two pages,
            // two sections.
            Assert.Equal(2, rtf.Split(new[] { "\\sectd" }, System.StringSplitOptions.None).Length - 1);
            // Left at 72,100 points is expected at posx 72 × 20 = 1440 and posy 100 × 20 − 200 =
            // 1800, which is 200 twips, the 10-point size, above the baseline.
            Assert.Matches(@"\\posx1440\\posy1800\\absw\d+\\absh\d+\\plain [^}]*Left\\par", rtf);
            // The second page's only line sets its section margins: left 90 × 20 = 1800 and top
            // 200 × 20 − 200 = 3800.
            Assert.Contains("\\sect\\sectd\\pgwsxn12240\\pghsxn15840\\marglsxn1800\\margrsxn0\\margtsxn3800", rtf);
            Assert.Contains(" Alone\\par}", rtf);
        }

        [Fact]
        public void LineEndingInATabOfAnotherFontIsLaidOut()
        {
            CharList chars = Pages.Lines("Total");
            // The tab follows "Total", whose five 6-point glyphs run from 72 to 102, and it is set
            // in Courier rather than Helvetica.
            chars.Add(new Glyph { Char = '\t', X = 102f, Y = 100f, Size = 10f, Width = 6f, Page = 1, FontName = "Courier" });

            Assert.Contains("Total", Layout(chars, 1, new LayoutContext()));
        }

        [Fact]
        public void PageWithSeveralLinesGetsMeasuredFrames()
        {
            CharList chars = new CharList();
            Pages.AddLine(chars, "Left", 72f, 100f);
            Pages.AddLine(chars, "Right", 300f, 104f);

            string rtf = Layout(chars, 1, new LayoutContext());

            // widths and heights are measured in twips plus 15 twips of slack
            System.Text.RegularExpressions.Match frame = System.Text.RegularExpressions.Regex.Match(rtf, @"\\posx6000\\posy1880\\absw(\d+)\\absh(\d+)");
            // Right at x 300 and y 104 gives posx 300 × 20 = 6000 and posy 104 × 20 − 200 = 1880;
            // Left, 4 points higher, gets a frame of its own.
            Assert.True(frame.Success, rtf);
            Assert.InRange(int.Parse(frame.Groups[1].Value), 200, 1500);
            Assert.InRange(int.Parse(frame.Groups[2].Value), 150, 400);
            // With several lines on the page, the top margin is not taken from the first line's
            // 1800 twips, as it is on a page with one line.
            Assert.DoesNotContain("\\margtsxn1800", rtf);
        }

        [Fact]
        public void TableOfContentsEntryBookmarksItsHeadingWhereItStandsWhateverTheMargins()
        {
            CharList chars = new CharList();
            // A dotted leader that ends in a page number makes this line a contents entry for page
            // 2, where Scope stands as the heading.
            Pages.AddLine(chars, "Scope " + new string('.', 25) + " 2", 72f, 100f);
            Pages.AddLine(chars, "Scope", 80f, 300f, 2);

            string rtf = Layout(chars, 2, new LayoutContext(), 1440);

            // the text origin is the heading's place on the page, and the bookmark is placed from it
            int section = rtf.IndexOf("\\sect\\sectd\\pgwsxn12240\\pghsxn15840\\marglsxn1600\\margrsxn1440\\margtsxn0\\margbsxn1440", System.StringComparison.Ordinal);
            // The bookmark stands at posx 0 and posy 300 × 20 − 200 = 5800, the heading's place,
            // even though the margins are 1440.
            int bookmark = rtf.IndexOf("\\posx0\\posy5800\\absw20{\\*\\bkmkstart bookmark1}{\\*\\bkmkend bookmark1}", System.StringComparison.Ordinal);
            Assert.True(section != -1 && bookmark > section, rtf);
        }

        [Fact]
        public void RowsBelowABookmarkedHeadingStayTableRows()
        {
            CharList chars = new CharList();
            LayoutContext context = new LayoutContext();
            Pages.AddLine(chars, "Summary " + new string('.', 30) + " 2", 72f, 100f);
            // The heading on page 2 sits where its entry sits on page 1, and two rows of shapes
            // follow it.
            Pages.AddLine(chars, "Summary", 72f, 100f, 2);
            AddRow(chars, context, 2, 150f, new[] { 72f, 200f, 330f }, new[] { "Key", "Value" });
            AddRow(chars, context, 2, 170f, new[] { 72f, 200f, 330f }, new[] { "Alpha", "1" });

            string rtf = Layout(chars, 2, context);

            // Both rows must come out as \trowd rows straight after the heading's paragraph.
            Assert.Matches(@"\\par\\trowd[^}]*Key\\cell[^}]*Value\\cell\\row\\pard\\trowd[^}]*Alpha\\cell[^}]*1\\cell\\row", rtf);
            Assert.Contains("Summary\\par", rtf);
        }

        [Fact]
        public void TableInAFrameStandsAtItsOwnTopAndAddsNoPage()
        {
            CharList chars = new CharList();
            LayoutContext context = new LayoutContext();
            Pages.AddLine(chars, "First page", 72f, 100f);
            Pages.AddLine(chars, "Second page", 72f, 100f, 2);
            AddRow(chars, context, 2, 150f, new[] { 72f, 200f, 330f }, new[] { "Item", "Qty" });
            AddRow(chars, context, 2, 170f, new[] { 72f, 200f, 330f }, new[] { "Paper", "500" });
            // Note, at x 300 beside the rows, shares the page with the table.
            Pages.AddLine(chars, "Note", 300f, 104f, 2);

            string rtf = Layout(chars, 2, context);

            // Both rows are positioned against the page at the table's top, 150 × 20 = 3000 twips,
            // and not at the second row's own top of 3400.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(rtf, @"\\trowd\\tphpg\\tpvpg\\tposx\d+\\tposy3000\\cellx").Count);
            // the section break starts the page; a page break of its own would leave a blank page
            Assert.DoesNotContain("\\pagebb", rtf.Substring(rtf.IndexOf("\\sect\\sectd", System.StringComparison.Ordinal)));
        }

        [Fact]
        public void RowsInShapesSideBySideBecomeTableRows()
        {
            CharList chars = new CharList();
            LayoutContext context = new LayoutContext();
            AddRow(chars, context, 1, 100f, new[] { 72f, 200f, 330f }, new[] { "Item", "Qty" });
            AddRow(chars, context, 1, 120f, new[] { 72f, 200f, 330f }, new[] { "Paper", "500" });

            string rtf = Layout(chars, 1, context);

            // Cell right edges are measured from the table's left edge: 200 − 72 = 128 points
            // gives cellx2560, and 330 − 72 = 258 gives cellx5160.
            Assert.Matches(@"\\trowd\\cellx2560\\cellx5160\\pard\\intbl\\plain\\f0\\fs\d+ [^}]*Item\\cell\\pard\\intbl[^}]*Qty\\cell\\row", rtf);
            Assert.Matches(@"\\trowd\\cellx2560\\cellx5160[^}]*Paper\\cell[^}]*500\\cell\\row", rtf);
        }

        [Fact]
        public void CellSpanningCellsOfOtherRowsIsMerged()
        {
            CharList chars = new CharList();
            LayoutContext context = new LayoutContext();
            AddRow(chars, context, 1, 100f, new[] { 72f, 150f, 225f, 300f }, new[] { "A", "B", "C" });
            AddRow(chars, context, 1, 120f, new[] { 72f, 225f, 300f }, new[] { "Wide", "D" });

            string rtf = Layout(chars, 1, context);

            // Together the two rows' edges make three columns, at (150 − 72) × 20 = 1560, 3060 and
            // 4560; Wide spans the first two, so its cell is marked clmgf and the next one clmrg,
            // with an empty \cell.
            Assert.Matches(@"\\trowd\\clmgf\\cellx1560\\clmrg\\cellx3060\\cellx4560[^}]*Wide\\cell\\pard\\intbl\\cell[^}]*D\\cell\\row", rtf);
        }

        [Fact]
        public void TableRowsOfHiddenTextAreRemoved()
        {
            CharList chars = new CharList();
            LayoutContext context = new LayoutContext();
            Pages.AddLine(chars, "Shown", 72f, 100f);
            AddRow(chars, context, 2, 100f, new[] { 72f, 200f, 330f }, new[] { "Secret", "Row" });
            // Shown takes glyphs 0 to 4, so every glyph from index 5 belongs to the Secret and Row
            // cells on page 2.
            for (int index = 5; index < chars.Count; index++)
                chars[index].Attributes = Glyph.HiddenAttribute;

            // a hidden row between two shown rows of one line
            AddRow(chars, context, 3, 100f, new[] { 72f, 200f, 330f }, new[] { "Paper", "500" });
            // Records where the Draft row's glyphs begin, so that only that row is hidden.
            int hidden = chars.Count;
            AddRow(chars, context, 3, 120f, new[] { 72f, 200f, 330f }, new[] { "Draft", "0" });
            for (int index = hidden; index < chars.Count; index++)
                chars[index].Attributes = Glyph.HiddenAttribute;

            AddRow(chars, context, 3, 140f, new[] { 72f, 200f, 330f }, new[] { "Ink", "2" });

            string rtf = Layout(chars, 3, context);

            Assert.Contains("Shown", rtf);
            Assert.DoesNotContain("Secret", rtf);
            Assert.DoesNotContain("Draft", rtf);
            // With the hidden middle row removed, the Paper and Ink rows follow each other as one
            // table.
            Assert.Matches(@"\\trowd[^}]*Paper\\cell[^}]*500\\cell\\row\\pard\\trowd[^}]*Ink\\cell[^}]*2\\cell\\row", rtf);
        }

        [Fact]
        public void PageColumnsBecomeSectionColumns()
        {
            CharList chars = Pages.Lines("One column");
            Pages.AddLine(chars, "Two columns", 72f, 100f, 2);
            LayoutContext context = new LayoutContext();
            // Only page 2 is given a column count, two.
            context.Columns[2] = 2;

            string rtf = Layout(chars, 2, context);

            // Only the text before the first section break, which is page 1, is checked for a cols
            // word.
            Assert.DoesNotContain("\\margbsxn0\\cols", rtf.Substring(0, rtf.IndexOf("\\sect\\sectd", System.StringComparison.Ordinal)));
            Assert.Contains("\\margbsxn0\\cols2", rtf);
        }
    }
}
