/*
 * Builds the test input: runs of Helvetica glyphs laid out left to right, and a document source
 * that has one whole-page block and one section per page.
 */
namespace BAML.Tests
{
    /// <summary>
    /// Builds glyphs for the tests: 10 pt chars, 6 points wide.
    /// </summary>
    internal static class Pages
    {
        internal static void AddLine(CharList chars, string text, float x, float y, int page = 1, float size = 10f)
        {
            foreach (char character in text)
            {
                // The width and the advance are both 0.6 of the size, so a 10-point line steps 6
                // points per character; for example, "Left" at 72 ends at 96.
                chars.Add(new Glyph { Char = character, X = x, Y = y, Size = size, Width = size * 0.6f, Page = page, FontName = "Helvetica" });
                x += size * 0.6f;
            }
        }

        internal static CharList Lines(params string[] lines)
        {
            CharList chars = new CharList();
            // Lines are 14 points apart, starting at y 100: 100, 114, 128 and so on.
            for (int index = 0; index < lines.Length; index++)
                AddLine(chars, lines[index], 72f, 100f + 14f * index);

            return chars;
        }

        /// <summary>
        /// one block and one section per page, each a whole page with the margin on every side (twips)
        /// </summary>
        internal static DocumentSource Source(int pageCount, int margin = 0)
        {
            DocumentSource source = new DocumentSource { Blocks = new TextBlock[pageCount], Sections = new TextBlock[pageCount] };
            for (int page = 0; page < pageCount; page++)
            {
                source.Blocks[page] = new TextBlock { Page = page + 1 };
                // Each page area is 12240 by 15840 twips, and page numbers start at 1.
                source.Blocks[page].PageAreas.Add(new PageRect(0, 0, 12240, 15840));
                source.Sections[page] = new TextBlock { Page = page + 1 };
                source.Sections[page].PageAreas.Add(new PageRect(0, 0, 12240, 15840));
                // The margin insets every side by the same amount; with 1440, the rectangle runs
                // from 1440,1440 to 10800,14400.
                source.Sections[page].Margins.Add(new PageRect(margin, margin, 12240 - margin, 15840 - margin));
            }

            return source;
        }
    }
}
