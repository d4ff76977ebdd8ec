using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// A font as the PDF names it.
/// </summary>
internal class PdfFont
{
    private readonly string baseFont;

    internal PdfFont(string baseFont)
    {
        this.baseFont = baseFont;
    }

    /// <summary>
    /// the PDF base font name, such as Helvetica-Bold
    /// </summary>
    internal string GetName()
    {
        return baseFont;
    }
}

/// <summary>
/// The caller's render settings: the PDF's fonts by resource name and font reference.
/// </summary>
internal class RenderOptions
{
    private readonly Dictionary<string, PdfFont> fonts = new Dictionary<string, PdfFont>();

    /// <summary>
    /// add the font that the glyphs name by resource name and font reference
    /// </summary>
    internal void AddFont(string fontName, int fontRef, PdfFont font)
    {
        fonts[fontName + " " + fontRef] = font;
    }

    /// <summary>
    /// the font of a glyph; a font that was not added is taken by its name as the base font
    /// </summary>
    internal PdfFont GetFont(string fontName, int fontRef)
    {
        PdfFont font;
        if (fonts.TryGetValue(fontName + " " + fontRef, out font))
            return font;

        return new PdfFont(fontName);
    }
}

/// <summary>
/// A bookmark of the laid-out export.
/// </summary>
internal class Bookmark
{
    // 1-based section number.
    internal int Section;
    // Position in twips.
    internal int X;
    internal int Y;
}

internal class PageOptions
{
    internal List<Bookmark> Bookmarks = new List<Bookmark>();
}

/// <summary>
/// A line rendered alone and placed as a frame on its page. Bounds are in twips.
/// </summary>
internal class OutputPage
{
    internal byte[] Content;
    internal int Left;
    internal int Top;
    internal int Width;
    internal int Height;
    // 1-based page number.
    internal int Page;
    internal int Attributes;
}

/// <summary>
/// Writes the line buffer as an RTF document. Fonts and colours are kept across calls, so a
/// document rendered earlier by the same renderer can be placed in a later one as a frame.
/// </summary>
internal class PdfRenderer
{
    // The font name that marks a glyph made by the converter itself.
    private const string DefaultFontMarker = "CREATE_DEFAULT_FONT";
    private const string DefaultFont = "Times New Roman";

    // The cell controls of CellList.Cell.Merge: none, first and continued part of a merged cell.
    private static readonly string[] MergeControls = { "", "\\clmgf", "\\clmrg" };

    private readonly List<string> fontNames = new List<string>();
    private readonly List<int> colors = new List<int>();
    // For each document rendered, the top of each row's table in twips, in row order: WriteSection
    // positions the rows there when it places the document as a frame.
    private readonly Dictionary<byte[], List<int>> tableTops = new Dictionary<byte[], List<int>>();

    /// <summary>
    /// render the boxes of the buffer, one section per TextBlock, with frames, bookmarks and
    /// table rows; bookmarks, pages and columnWidths may be null
    /// </summary>
    internal byte[] Render(LineBuffer buffer, List<Bookmark> bookmarks, RenderOptions options, OutputPage[] pages, TextBlock[] sections, int[] columnWidths, string name, uint flags)
    {
        StringBuilder body = new StringBuilder();
        int section = 0;
        WriteSection(body, sections, 0, pages, bookmarks);
        // A section break starts a new page, so the section's first paragraph needs no page break.
        bool sectionStart = false;
        List<int> tops = new List<int>();

        for (int box = 0; box < buffer.Texts.Length; box++)
        {
            string text = buffer.Texts[box].ToString();
            List<CharFormatList.CharFormat> charFormats = buffer.CharFormats[box].Items;
            List<int> formatRefs = buffer.ParagraphFormatRefs[box].Items;
            int paragraph = 0;
            int charFormat = 0;
            string currentFormat = null;
            // the last position of the last row written
            int rowEnd = -2;

            for (int position = 0; position < text.Length; position++)
            {
                // A later section starts at its 1-based position in the box that it opened or follows.
                while (columnWidths != null && section + 1 < sections.Length && section + 1 < columnWidths.Length
                    && columnWidths[section + 1] == position + 1 && SectionBox(buffer, section + 1) == box)
                {
                    section++;
                    body.Append("\\sect");
                    WriteSection(body, sections, section, pages, bookmarks);
                    sectionStart = true;
                }

                if (position == 0 || text[position - 1] == '\n')
                {
                    RunTable.Entry row = FindRow(buffer.Runs[box], position + 1);
                    int format = paragraph < formatRefs.Count ? formatRefs[paragraph] : -1;
                    paragraph++;
                    currentFormat = null;
                    if (row != null)
                    {
                        // A row that follows a row is part of its table.
                        tops.Add(position == rowEnd + 1 ? tops[tops.Count - 1] : row.Top);
                        position = rowEnd = WriteRow(body, row, text, charFormats, buffer.Fonts[box], options, ref charFormat, ref currentFormat);
                        continue;
                    }

                    body.Append("\\pard\\plain ");
                    if (format != -1)
                        WriteParagraphFormat(body, buffer.ParagraphFormats[box][format], !sectionStart);

                    sectionStart = false;
                }

                WriteChar(body, text, position, charFormats, options, ref charFormat, ref currentFormat);
            }
        }

        StringBuilder document = new StringBuilder();
        document.Append("{\\rtf1\\ansi\\deff0{\\fonttbl");
        for (int font = 0; font < fontNames.Count; font++)
            document.Append("{\\f" + font + "\\fnil " + Escape(fontNames[font]) + ";}");

        document.Append("}{\\colortbl;");
        foreach (int color in colors)
            document.Append("\\red" + (color >> 16 & 0xFF) + "\\green" + (color >> 8 & 0xFF) + "\\blue" + (color & 0xFF) + ";");

        document.Append("}{\\info{\\title " + Escape(name ?? "") + "}}\n");
        document.Append(body);
        document.Append("}");

        byte[] result = Encoding.ASCII.GetBytes(document.ToString());
        // Only a document with rows is looked up again, so no other is kept.
        if (tops.Count > 0)
            tableTops[result] = tops;

        return result;
    }

    /// <summary>
    /// the box in which a section's text starts
    /// </summary>
    private static int SectionBox(LineBuffer buffer, int section)
    {
        int found = 0;
        for (int box = 0; box < buffer.Targets.Length; box++)
        {
            if (buffer.Targets[box] != -1 && buffer.Targets[box] <= section)
                found = box;
        }

        return found;
    }

    /// <summary>
    /// section definition: page size from PageAreas, the left and top margins at the offsets (the
    /// text origin, measured from the page's edge like the glyphs), the right and bottom margins
    /// from Margins, columns; then the frames and bookmarks on the section's page
    /// </summary>
    private void WriteSection(StringBuilder body, TextBlock[] sections, int section, OutputPage[] pages, List<Bookmark> bookmarks)
    {
        TextBlock block = sections[section];
        PageRect area = block.PageAreas.Count > 0 ? block.PageAreas[0] : new PageRect(0, 0, 11520, 15840);
        PageRect margins = block.Margins.Count > 0 ? block.Margins[0] : area;

        body.Append("\\sectd\\pgwsxn" + (area.Right - area.Left) + "\\pghsxn" + (area.Bottom - area.Top)
            + "\\marglsxn" + block.OffsetX + "\\margrsxn" + (area.Right - margins.Right)
            + "\\margtsxn" + block.OffsetY + "\\margbsxn" + (area.Bottom - margins.Bottom));
        if (block.Columns > 1)
            body.Append("\\cols" + block.Columns);

        int last = sections.Length - 1;
        if (pages != null)
        {
            foreach (OutputPage page in pages)
            {
                // A frame on a page past the last section goes to the last section.
                if (page != null && Math.Min(page.Page - 1, last) == section)
                {
                    string frame = "\\pard\\pvpg\\phpg\\posx" + page.Left + "\\posy" + page.Top + "\\absw" + page.Width + "\\absh" + page.Height;
                    string content = Encoding.ASCII.GetString(page.Content);
                    // The frame takes the content's paragraphs: the body after the header, without
                    // its section definition and closing brace. Its table rows are positioned,
                    // after an empty paragraph outside the frame, at their table's top.
                    int header = content.IndexOf('\n') + 1;
                    string paragraphs = Regex.Replace(content.Substring(header, content.Length - header - 1), @"^\\sectd.*?(?=\\pard|\\trowd)", "");
                    paragraphs = Regex.Replace(paragraphs, @"(?<!\\row)\\pard(?!\\intbl)", frame);
                    int row = 0;
                    paragraphs = Regex.Replace(paragraphs, @"\\trowd", match => match.Value + "\\tphpg\\tpvpg\\tposx" + page.Left + "\\tposy" + tableTops[page.Content][row++]);
                    int table = paragraphs.IndexOf("\\trowd", StringComparison.Ordinal);
                    body.Append(table == -1 ? paragraphs : paragraphs.Insert(table, "\\pard\\par"));
                    if (!paragraphs.EndsWith("\\par", StringComparison.Ordinal))
                        body.Append("\\par");
                }
            }
        }

        if (bookmarks != null)
        {
            for (int index = 0; index < bookmarks.Count; index++)
            {
                Bookmark bookmark = bookmarks[index];
                if (bookmark.Section - 1 == section)
                {
                    // Bookmark positions are relative to the section's text origin.
                    body.Append("\\pard\\pvmrg\\phmrg\\posx" + bookmark.X + "\\posy" + bookmark.Y + "\\absw20"
                        + "{\\*\\bkmkstart bookmark" + (index + 1) + "}{\\*\\bkmkend bookmark" + (index + 1) + "}\\par");
                }
            }
        }
    }

    private static void WriteParagraphFormat(StringBuilder body, FormatTable.Format format, bool pageBreak)
    {
        body.Append("\\li" + format.Indent + "\\ri" + format.RightIndent + "\\sb" + format.SpaceBefore + "\\sa" + format.SpaceAfter);
        if (format.Tabs != null)
        {
            int[] tabs = (int[])format.Tabs.Clone();
            Array.Sort(tabs);
            foreach (int tab in tabs)
            {
                if (tab > 0)
                    body.Append("\\tx" + tab);
            }
        }

        if ((format.Flags & 0xC000) == 0xC000)
            body.Append("\\qj");

        if ((format.Flags & 0x10) != 0 && pageBreak)
            body.Append("\\pagebb");

        body.Append(' ');
    }

    /// <summary>
    /// the not yet written row whose first cell starts at the 1-based position
    /// </summary>
    private static RunTable.Entry FindRow(RunTable runs, int position)
    {
        foreach (RunTable.Entry entry in runs.Entries)
        {
            if (entry.Cells.Items.Length > 0 && entry.Cells.Items[0].Number == position)
                return entry;
        }

        return null;
    }

    /// <summary>
    /// write a table row: each cell's chars in the cell's font; returns the last position written
    /// </summary>
    private int WriteRow(StringBuilder body, RunTable.Entry row, string text, List<CharFormatList.CharFormat> charFormats, FontTable fonts, RenderOptions options, ref int charFormat, ref string currentFormat)
    {
        CellList.Cell[] cells = row.Cells.Items;
        int origin = cells[0].Left;
        body.Append("\\trowd");
        foreach (CellList.Cell cell in cells)
            body.Append(MergeControls[cell.Merge] + "\\cellx" + (cell.Right - origin));

        int end = 0;
        foreach (CellList.Cell cell in cells)
        {
            if (cell.Merge == CellList.Cell.MergeContinued)
            {
                body.Append("\\pard\\intbl\\cell");
                end = Math.Min(text.Length, cell.Number - 1 + cell.Length);
                continue;
            }

            FontTable.Font font = fonts.Fonts[(int)cell.FontIndex];
            body.Append("\\pard\\intbl\\plain\\f" + FontIndex(options, font.Name, font.Ref, font.Page) + "\\fs" + (int)Math.Round(font.Size * 2) + " ");
            currentFormat = null;
            end = Math.Min(text.Length, cell.Number - 1 + cell.Length);
            for (int position = cell.Number - 1; position < end; position++)
            {
                if (text[position] != '\n')
                    WriteChar(body, text, position, charFormats, options, ref charFormat, ref currentFormat);
            }

            body.Append("\\cell");
        }

        // The paragraph after the row is outside the table.
        body.Append("\\row\\pard");
        currentFormat = null;
        return end - 1;
    }

    /// <summary>
    /// write one char of the box, preceded by its char format where that changes
    /// </summary>
    private void WriteChar(StringBuilder body, string text, int position, List<CharFormatList.CharFormat> charFormats, RenderOptions options, ref int charFormat, ref string currentFormat)
    {
        while (charFormat < charFormats.Count && charFormats[charFormat].Offset < position)
            charFormat++;

        if (charFormat < charFormats.Count && charFormats[charFormat].Offset == position)
        {
            CharFormatList.CharFormat format = charFormats[charFormat];
            StringBuilder control = new StringBuilder("\\plain\\f" + FontIndex(options, format.FontName, format.FontRef, format.Page) + "\\fs" + (int)Math.Round(format.Size * 2) + "\\cf" + ColorIndex(format.Color));
            // twips to half points
            if (format.VerticalShift > 0)
                control.Append("\\up" + format.VerticalShift / 10);
            else if (format.VerticalShift < 0)
                control.Append("\\dn" + -format.VerticalShift / 10);

            if ((format.Attributes & Glyph.HiddenAttribute) != 0)
                control.Append("\\v");

            if (control.ToString() != currentFormat)
            {
                currentFormat = control.ToString();
                body.Append(currentFormat + " ");
            }
        }

        char character = text[position];
        if (character == '\n')
            body.Append("\\par");
        else if (character == '\t')
            body.Append("\\tab ");
        else
            body.Append(Escape(character.ToString()));
    }

    /// <summary>
    /// the font table index of a glyph's font: its base name from the options, or the default font
    /// for the converter's own marker; as in ScaleFontSizes, a font ref of zero looks the font up by
    /// its page
    /// </summary>
    private int FontIndex(RenderOptions options, string fontName, int fontRef, int page)
    {
        string name = fontName == DefaultFontMarker ? DefaultFont : options.GetFont(fontName, fontRef != 0 ? fontRef : page).GetName();
        if (!fontNames.Contains(name))
            fontNames.Add(name);

        return fontNames.IndexOf(name);
    }

    /// <summary>
    /// the colour's 1-based index in the colour table
    /// </summary>
    private int ColorIndex(int color)
    {
        if (!colors.Contains(color))
            colors.Add(color);

        return colors.IndexOf(color) + 1;
    }

    /// <summary>
    /// RTF text: braces and backslashes escaped, chars past ASCII as \u
    /// </summary>
    private static string Escape(string text)
    {
        StringBuilder escaped = new StringBuilder();
        foreach (char character in text)
        {
            if (character == '\\' || character == '{' || character == '}')
                escaped.Append('\\').Append(character);
            else if (character > 126)
                escaped.Append("\\u" + ((short)character).ToString(CultureInfo.InvariantCulture) + "?");
            else if (character >= 32)
                escaped.Append(character);
        }

        return escaped.ToString();
    }
}
