/*
 * Turns a list of positioned glyphs taken from a PDF into three kinds of output: a rendered PDF
 * byte array, an XML list of text lines with the trailer values, and an XML list of form fields.
 * RenderPdf and LayoutText feed glyphs one at a time into the shared lineBuffer through
 * AppendChar, which grows a new text box when a box gets long and copies paragraph formats and
 * table runs into that box, and then hand the buffer to PdfRenderer. LayoutText runs a fixed chain
 * of steps on the shared fields chars, lineGroups, lines, formatTable and runTable, and each step
 * reads what the one before it left there, so the order of calls matters. A glyph's FormatIndex
 * points into formatTable, and -1 means the glyph carries no paragraph format. Positions and sizes
 * come in as floats and are turned into integers by multiplying by 20 wherever they go into
 * formats, offsets or rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

/// <summary>
/// Rebuilds lines, paragraphs and formatting from extracted PDF characters
/// </summary>
internal class PdfTextConverter
{
    /// <summary>
    /// Holds one StringBuilder per text box, plus parallel arrays (CharFormats, Targets, Runs,
    /// Fonts, ParagraphStarts, ParagraphFormats, ParagraphFormatRefs) that AppendChar grows
    /// together, so the last entry of each array belongs to the box currently being filled.
    /// </summary>
    internal LineBuffer lineBuffer;
    /// <summary>
    /// Paragraph formats shared by all steps; Add returns the index that is stored in a glyph's
    /// FormatIndex, and several steps replace a glyph's index with a new entry rather than editing
    /// a shared one.
    /// </summary>
    internal FormatTable formatTable;
    /// <summary>
    /// Table run entries, each tied to a line number and a list of cells; AppendChar clones a
    /// matching entry into the current box once and then marks the original Completed.
    /// </summary>
    internal RunTable runTable;
    /// <summary>
    /// Global font list that cell FontIndex values point into until AppendChar copies the fonts
    /// into the box's own FontTable.
    /// </summary>
    internal FontTable fontTable;

    /// <summary>
    /// Indexed by section in LayoutText, where each entry gets the 1-based text position at which
    /// that section starts in the current box; AppendChar resets an entry to 1 when it opens a new
    /// box for that section.
    /// </summary>
    internal int[] columnWidths;

    /// <summary>
    /// Working glyph list for the current export; several steps set entries to null and then call
    /// Compact, so indexes stored elsewhere are only valid between those calls.
    /// </summary>
    private CharList chars;
    private NorvoZo.TextFormatter textFormatter;
    /// <summary>
    /// Filled by BuildLines from lineGroups; entries are nulled when lines are joined or removed
    /// and squeezed out by lines.Compact.
    /// </summary>
    private LineList lines;

    private LineGroupList lineGroups;
    /// <summary>
    /// Default block list that RenderPdf passes to the renderer; LayoutText uses the sections of
    /// the source instead.
    /// </summary>
    private TextBlock[] blocks;

    /// <summary>
    /// Section index of the last paragraph start recorded by AppendChar; the next section is
    /// compared against it to decide whether its text opens a new paragraph.
    /// </summary>
    private int lastTargetIndex;

    private PdfRenderer renderer;

    // max length of a text box before a page break starts a new one
    private int maxBoxLength = 30000;

    /// <summary>
    /// create default objects
    /// </summary>
    internal PdfTextConverter()
    {
        formatTable = new FormatTable();
        runTable = new RunTable();
        fontTable = new FontTable();
        lineBuffer = new LineBuffer();
        renderer = new PdfRenderer();

        // A single default block whose page area and margin are the same rectangle, so text in
        // RenderPdf has no inner margin.
        blocks = new TextBlock[1];
        blocks[0] = new TextBlock();
        blocks[0].PageAreas.Add(new PageRect(0, 0, 11520, 15840));
        blocks[0].Margins.Add(new PageRect(0, 0, 11520, 15840));
    }

    #region ExportPDF
    /// <summary>
    /// export PDF method
    /// </summary>
    internal byte[] RenderPdf(RenderOptions options, bool splitBefore, CharList text, string name, uint flags)
    {
        // Stored in the field because SplitLines, InsertGapSpace and AppendSpaceAfter all read
        // chars rather than taking the list as a parameter.
        chars = text;

        // Line ends have to be set before the paragraph loop below, because that loop treats the
        // glyph after each EndOfLine glyph as a paragraph start.
        SplitLines(splitBefore);

        lineBuffer.Clear(); // clear the string builders of the line buffer

        int index;
        int position;
        Glyph glyph;
        // All zero values and no tabs; every paragraph start below points at this one entry, so
        // the rendered text carries no indent or spacing.
        int defaultFormat = formatTable.Add(0, 0, 0, 0, null, 0);

        // link first characters of paragraphs
        index = 0;
        // Index 0 always starts a paragraph; after that, a glyph starts one only when the glyph
        // before it ends a line.
        if (0 < chars.Count)
            do
            {
                if (index == 0 || chars[index - 1].EndOfLine)
                    chars[index].FormatIndex = defaultFormat;

                index++;
            }
            while (index < chars.Count);

        position = 0;
        if (0 < chars.Count)
            do
            {
                // Called before the current glyph is appended, so an inserted space ends up in the
                // buffer between the previous glyph and this one; the space is never added to
                // chars.
                InsertGapSpace(position, splitBefore);
                glyph = chars[position];

                // Target index -1 skips the section and paragraph-start branch in AppendChar,
                // which is why a null section array can be passed here.
                AppendChar(lineBuffer, glyph, false, true, -1, null, 0, false);

                position++;
            }
            while (position < chars.Count);

        // build PDF below
        return renderer.Render(lineBuffer, null, options, null, blocks, columnWidths, name, flags);
    }

    #endregion

    #region ExportXML
    /// <summary>
    /// export XML method
    /// </summary>
    internal string BuildXml(DocumentSource source, CharList text, PdfTrailer trailer)
    {
        // Escaping comes first so that each entity character is a separate glyph with the original
        // position, and the text attribute below can then be written one glyph at a time without
        // further escaping.
        chars = EscapeChars(text);

        // evaluate lines
        DetectLineEnds();

        // A new list on each call, so groups from an earlier export don't carry over.
        lineGroups = new LineGroupList();

        // line index
        lineGroups.Build(chars);

        // group lines
        lineGroups.Group(chars, source.Blocks);

        // Runs after Group because it corrects the placement of the groups Group has just formed.
        lineGroups.Adjust(chars);

        StringBuilder xml = new StringBuilder();

        xml.Append("<?xml version=\"1.0\"?>\n");
        xml.Append("<root>\n");

        // add lines
        xml.Append("<lines>\n");
        // One line element per group, in the order the groups are stored.
        int group = 0;
        if (0 < lineGroups.Count)
            do
            {
                int[] indexes = lineGroups[group].Chars;
                int first = indexes[0];
                int last = indexes[indexes.Length - 1];

                // The width runs from the left edge of the first glyph to the right edge of the
                // last, e.g. first X 10, last X 50 with width 5 gives 45.
                float width = (float)(chars[last].Width + ((double)chars[last].X - chars[first].X));

                // The height is the largest font size among the group's glyphs rather than a
                // measured box height.
                float height = 0f;
                int position = 0;
                if (0 < indexes.Length)
                    do
                    {
                        height = Math.Max(height, chars[indexes[position]].Size);

                        position++;
                    }
                    while (position < indexes.Length);

                // get text pagenumber
                int page = source.GetPageNumber(lineGroups[group].Block);

                // Position and size attributes are rounded to two decimals; the text attribute is
                // opened here and filled glyph by glyph, so quotes and ampersands in it are
                // already entities from EscapeChars.
                xml.Append("<line" +
                    " page=" + "\"" + page + "\"" +
                    " xpos=" + "\"" + Math.Round(chars[first].X, 2) + "\"" +
                    " ypos=" + "\"" + Math.Round(chars[first].Y, 2) + "\"" +
                    " width=" + "\"" + Math.Round(width, 2) + "\"" +
                    " height=" + "\"" + Math.Round(height, 2) + "\"" +
                    " text=" + "\"");

                int character = 0;

                if (0 < indexes.Length)
                    do
                    {
                        xml.Append(chars[indexes[character]].Char);

                        character++;
                    }
                    while (character < indexes.Length);

                // Closes both the text attribute and the line element in one append.
                xml.Append("\">" + "</line>\n");

                group++;
            }
            while (group < lineGroups.Count);

        xml.Append("</lines>\n\n");

        // The trailer values are written as they are, except the ID, which is formatted through
        // PdfStrings.FormatId.
        xml.Append(
            "<Trailer>\n" +
            "<Root>" + trailer.Root + "</Root>\n" +
            "<Prev>" + trailer.Prev + "</Prev>\n" +
            "<Size>" + trailer.Size + "</Size>\n" +
            "<ID1>" + PdfStrings.FormatId(trailer.Id) + "</ID1>\n" +
            "<EncryptionObjectNo>" + trailer.EncryptionObject + "</EncryptionObjectNo>\n" +
            "</Trailer>\n\n");

        xml.Append("</root>\n");

        return xml.ToString();
    }
    #endregion

    #region ExportAcroForms
    /// <summary>
    /// export AcroForms to xml
    /// </summary>
    internal string BuildAcroFormsXml(List<FormField> fields)
    {
        // Builds the whole document in one StringBuilder; an empty field list still gives a root
        // with an empty AcroForms element.
        StringBuilder xml = new StringBuilder();

        xml.Append("<?xml version=\"1.0\"?>\n");
        xml.Append("<root>\n");
        xml.Append("<AcroForms>\n");
        string quote;

        // loop through form fields
        foreach (FormField field in fields)
        {
            xml.Append("<AcroForm>\n");

            // Type and value are passed through PdfStrings.Decode first and names are not;
            // XmlElement then removes carriage returns and escapes all four values.
            xml.Append(XmlElement("FieldName", field.Name) +
                XmlElement("AlternateFieldName", field.AlternateName) +
                XmlElement("FieldType", PdfStrings.Decode(field.Type)) +
                XmlElement("FieldValue", PdfStrings.Decode(field.Value)));

            //<ChoiceFieldOptions>
            if (field.Type == "/Ch")
            {
                // An option list is written only for choice fields whose Options is not null;
                // other field types never get one.
                if (field.Options != null)
                {
                    xml.Append("<ChoiceFieldOptions>\n");
                    foreach (string option in field.Options)
                    {
                        // choice field options
                        xml.Append(XmlElement("ChoiceFieldElement", option));
                    }
                    xml.Append("</ChoiceFieldOptions>\n");
                }
            }

            //<ChoiceFieldFlags>
            //<ButtonFieldFlags>
            int selectedFlags = field.Flags;

            if (field.Type == "/Ch")
            {
                string cf_combobox, cf_canEdit, cf_sort, cf_multiSelect, cf_doNotSpellCheck, cf_commitOnSelChange;

                // PDF field flag bits: 131072 combo, 262144 edit, 524288 sort,
                // 2097152 multi select, 4194304 no spell check, 67108864 commit on
                // change.
                if ((selectedFlags & 67108864) != 0)
                    cf_commitOnSelChange = "1";
                else
                    cf_commitOnSelChange = "0";

                if ((selectedFlags & 4194304) != 0)
                    cf_doNotSpellCheck = "1";
                else
                    cf_doNotSpellCheck = "0";

                if ((selectedFlags & 2097152) != 0)
                    cf_multiSelect = "1";
                else
                    cf_multiSelect = "0";

                if ((selectedFlags & 524288) != 0)
                    cf_sort = "1";
                else
                    cf_sort = "0";

                if ((selectedFlags & 262144) != 0)
                    cf_canEdit = "1";
                else
                    cf_canEdit = "0";

                if ((selectedFlags & 131072) != 0)
                    cf_combobox = "1";
                else
                    cf_combobox = "0";

                // The six attributes are always written in this order as "1" or "0"; for example
                // Flags 393216 (131072 + 262144) gives IsComboBox="1" and CanEdit="1" with the
                // rest "0".
                quote = "\"";

                xml.Append(
                    "<ChoiceFieldFlags" +
                    " IsComboBox=" + quote + cf_combobox + quote +
                    " CanEdit=" + quote + cf_canEdit + quote +
                    " Sort=" + quote + cf_sort + quote +
                    " MultiSelect=" + quote + cf_multiSelect + quote +
                    " DoNotSpellCheck=" + quote + cf_doNotSpellCheck + quote +
                    " CommitOnSelChange=" + quote + cf_commitOnSelChange + quote +
                    "></ChoiceFieldFlags>\n");
            }
            else if (field.Type == "/Btn")
            {
                // For button fields, bit 65536 is written as IsPushbutton and bit 32768 as
                // IsRadio; Flags 49152 (32768 + 16384) gives IsRadio="1" and IsPushbutton="0".
                // Fields that are neither /Ch nor /Btn get no flags element.
                string rb_isPushbutton, rb_isRadio;
                if ((selectedFlags & 65536) != 0)
                    rb_isPushbutton = "1";
                else
                    rb_isPushbutton = "0";

                if ((selectedFlags & 32768) != 0)
                    rb_isRadio = "1";
                else
                    rb_isRadio = "0";

                quote = "\"";

                xml.Append(
                    "<ButtonFieldFlags" +
                    " IsRadio=" + quote + rb_isRadio + quote +
                    " IsPushbutton=" + quote + rb_isPushbutton + quote +
                    "></ButtonFieldFlags>\n");
            }

            //<FieldRect>
            PageRect rect = field.Rect;
            // A field without a rectangle gets no FieldRect element; the coordinates are written
            // as they are, without scaling.
            if (rect != null)
            {
                quote = "\"";
                xml.Append(
                    "<FieldRect" +
                    " left=" + quote + rect.Left + quote +
                    " top=" + quote + rect.Top + quote +
                    " right=" + quote + rect.Right + quote +
                    " bottom=" + quote + rect.Bottom + quote +
                    "></FieldRect>\n");
            }

            xml.Append("</AcroForm>\n\n");
        }

        xml.Append("</AcroForms>\n");
        xml.Append("</root>\n");

        return xml.ToString();
    }

    #endregion

    #region ExportPDFAsTX
    /// <summary>
    /// export PDF as TX method
    /// </summary>
    internal byte[] LayoutText(DocumentSource source, NorvoZo.TextFormatter formatter, RenderOptions options, PageOptions pageOptions, CharList text, LayoutContext context, string name, uint flags)
    {
        // The glyph list and the formatter are kept in fields so the helper steps and the
        // measuring loop below can reach them.
        chars = text;
        textFormatter = formatter;

        // The sections come from the source, and their OffsetX and OffsetY are overwritten further
        // down, so the same source objects change as a side effect.
        TextBlock[] sections = source.Sections;

        int section;
        int lineIndex;

        OutputPage[] pages;

        Glyph breakGlyph;

        // list to store toc internal targets
        List<int> targets = new List<int>();

        // Builds lineGroups and lines, which the placer needs before any bookmark can be created.
        PrepareLines(source, context);

        // Bookmarks are created from the line groups before any later step merges or deletes
        // lines; CleanupTargets is called again once the table steps have removed rows.
        LinePlacer placer = new LinePlacer();
        placer.CreateBookmarks(context, targets, text, lineGroups);
        placer.CleanupTargets(context, targets);

        // save text changes
        context.Commit(source);

        // adjust char sizes to the widths in the PDF
        ScaleFontSizes(options);

        // Rounds after scaling, so the sizes reduced by ScaleFontSizes also end up on half points.
        RoundFontSizes();

        // remove lines that hold whitespace only
        RemoveBlankLines();

        // sort and join lines
        MergeLines(source);

        // Runs after MergeLines, because merging changes a line's Left and the indents are
        // measured from it.
        NormalizeIndents();

        // convert wide spaces to tabs
        ConvertWideSpacesToTabs();

        // The layout pass works on the same line, char, format, run and font tables, and
        // PlaceTables reads its result, so Run must finish first.
        LayoutPass pass = new LayoutPass(lines, chars, formatTable, context, runTable, fontTable);
        pass.Run();
        placer.PlaceTables(context, pass, targets, runTable, lines, fontTable);

        // table edits related to merged cells
        placer.MergeCells(context, pass, runTable, lines, fontTable);

        // delete table lines containing hidden text
        placer.RemoveHiddenLines(context, pass, targets, runTable, lines);

        // Second cleanup, because RemoveHiddenLines may have dropped lines that targets referred
        // to.
        placer.CleanupTargets(context, targets);

        // multicolumn
        new ColumnLayout().Apply(source, context.GetColumns(), pageOptions);

        // One slot per line; the slots of lines that are alone on their page stay null, because
        // those lines go into the section text instead.
        pages = new OutputPage[lines.Count];

        int row = 0;
        // loop through lines, lines sharing a page are rendered one by one
        while (row < lines.Count)
        {
            // A line that shares its page with other lines is rendered as its own positioned
            // piece; a line that is alone on its page is skipped here and added to the section
            // text in the loop further down.
            if (!IsOnlyLineOnPage(row, source))
            {
                // The renderer receives only the block of this line, so the piece is laid out in
                // that block's geometry.
                TextBlock[] lineBlocks = new TextBlock[1];
                lineBlocks[0] = source.Blocks[lines[row].Block];

                // line settings
                ResetLastFormat(row);

                // Each piece starts from an empty buffer, so no text from the previous line leaks
                // into it.
                lineBuffer.Clear();

                // loop through characters and link with the line buffer
                int position = 0;
                if (0 < lines[row].Chars.Length)
                    do
                    {
                        int charIndex = lines[row].Chars[position];

                        // A glyph starts a paragraph when it is the first glyph of the list or
                        // follows a line end, even when the line end belongs to another line.
                        bool paragraphStart = charIndex == 0 || chars[charIndex - 1].EndOfLine;

                        // Target -1 means no section paragraph starts are recorded, and the row
                        // lets AppendChar match the run entries of this line.
                        AppendChar(lineBuffer, chars[charIndex], false, paragraphStart, -1, sections, row, false);

                        position++;
                    }
                    while (position < lines[row].Chars.Length);

                pages[row] = new OutputPage();

                // generate positioned piece of the line
                pages[row].Content = renderer.Render(lineBuffer, null, options, null, lineBlocks, columnWidths, "", 0);

                // Left and Top times 20 and rounded, e.g. Left 72.5 gives 1450.
                pages[row].Left = (int)Math.Round(lines[row].Left * 20.0);
                pages[row].Top = (int)Math.Round(lines[row].Top * 20.0);

                // measure text on the fly
                Rectangle measured = new Rectangle();
                try
                {
                    // The rendered bytes are measured to size the piece; if measuring throws
                    // anything, a 100 by 100 box is used so the loop can go on.
                    measured = formatter.MeasureText(pages[row].Content);
                }
                catch (Exception)
                {
                    Rectangle fallback = new Rectangle(0, 0, 100, 100);
                    measured = fallback;
                }

                // Both dimensions get a fixed 15 added to the measured size.
                pages[row].Width = measured.Width + 15;
                pages[row].Height = measured.Height + 15;
                pages[row].Page = source.GetPageNumber(lines[row].Block);
                // The piece takes the attributes of the line's first glyph only.
                pages[row].Attributes = text[lines[row].Chars[0]].Attributes;
            }

            row++;
        }

        // Empties the buffer the pieces used, so the section text starts in a fresh buffer.
        lineBuffer.Clear();

        // One glyph object is reused for every section; only EndOfLine and FormatIndex change
        // between uses.
        breakGlyph = new Glyph();

        // glyph used for page breaks in the new document
        breakGlyph.FontName = "CREATE_DEFAULT_FONT";
        breakGlyph.Char = ' ';
        breakGlyph.Attributes = 0x40000000;

        // One entry per section, each filled with the start position of that section's text.
        columnWidths = new int[sections.Length];

        // Section i is matched against page i + 1, so sections are taken to be one per page in
        // page order.
        section = 0;
        if (0 < sections.Length)
            do
            {
                int start;
                // The first section starts at position 1; each later one starts one past the
                // current length of the last box, e.g. a box of 250 chars gives 251.
                if (section == 0)
                    start = 1;
                else
                {
                    StringBuilder[] texts = lineBuffer.Texts;
                    start = texts[texts.Length - 1].Length + 1;
                }

                columnWidths[section] = start;

                // Returns a line index only when exactly one line is on that page, otherwise -1.
                lineIndex = FindOnlyLineOnPage(section + 1, source);
                if (lineIndex != -1)
                {
                    int count = lines[lineIndex].Chars.Length;

                    // The left edge of the line in twentieths, at least 0, e.g. Left 36 gives 720;
                    // it becomes the section's horizontal offset.
                    int offsetX = Math.Max(0, (int)(lines[lineIndex].Left * 20.0));

                    sections[section].OffsetX = Math.Max(0, (int)(lines[lineIndex].Left * 20.0));

                    // move bookmarks of this section by the left offset
                    int bookmark = 0;
                    // Section numbers on bookmarks are 1-based, hence the -1; bookmarks of this
                    // section are moved left by the same offset so they stay over the text.
                    if (0 < pageOptions.Bookmarks.Count)
                        do
                        {
                            if (pageOptions.Bookmarks[bookmark].Section - 1 == section)
                                pageOptions.Bookmarks[bookmark].X -= offsetX;

                            bookmark++;
                        }
                        while (bookmark < pageOptions.Bookmarks.Count);

                    // topmost bookmark of this section
                    int topmost = int.MaxValue;
                    int other = 0;
                    if (0 < pageOptions.Bookmarks.Count)
                        do
                        {
                            if (pageOptions.Bookmarks[other].Section - 1 == section && pageOptions.Bookmarks[other].Y < topmost)
                                topmost = pageOptions.Bookmarks[other].Y;

                            other++;
                        }
                        while (other < pageOptions.Bookmarks.Count);

                    // text starts below the topmost bookmark
                    float firstY = chars[lines[lineIndex].Chars[0]].Y;
                    // True when that smallest bookmark Y is less than the first glyph's Y times
                    // 20; e.g. Y 100 gives 2000, so a bookmark at 1500 makes it true and no
                    // bookmark makes it false.
                    bool below = -topmost - (int)(firstY * -20.0) > 0;

                    // In this case a break glyph carrying the line top as the fourth format value
                    // goes before the line's text, and the section offset is left unchanged.
                    if (below)
                    {
                        // add new pagebreak for vertical position
                        breakGlyph.EndOfLine = true;

                        float top = lines[lineIndex].Top;
                        breakGlyph.FormatIndex = formatTable.Add(0, 0, 0, (int)(top * 20.0), null, 0);

                        // The run entries of this line get Cells.Shift(1) before the break glyph
                        // is appended ahead of the line's own glyphs.
                        int entryCount = runTable.Entries.Length;
                        if (entryCount > 0)
                        {
                            int entryIndex = 0;
                            if (0 < entryCount)
                                do
                                {
                                    RunTable.Entry entry = runTable.Entries[entryIndex];

                                    if (entry.Line == lineIndex)
                                        entry.Cells.Shift(1);

                                    entryIndex++;
                                }
                                while (entryIndex < runTable.Entries.Length);
                        }

                        // Appended with pageBreak set, so its paragraph format gets the 0x10 flag
                        // added in AppendChar.
                        AppendChar(lineBuffer, breakGlyph, true, true, section, sections, lineIndex, false);
                    }
                    else
                    {
                        // use the top of the line as section offset
                        sections[section].OffsetY = Math.Max(0, (int)(lines[lineIndex].Top * 20.0));

                        int target = 0;
                        if (0 < pageOptions.Bookmarks.Count)
                            do
                            {
                                if (pageOptions.Bookmarks[target].Section - 1 == section)
                                    pageOptions.Bookmarks[target].Y -= sections[section].OffsetY;

                                target++;
                            }
                            while (target < pageOptions.Bookmarks.Count);
                    }

                    // The line's glyphs go out in stored order, and the last one is forced to end
                    // a line so the section text closes with a newline.
                    int position = 0;
                    if (0 < count)
                    {
                        int last = count - 1;
                        do
                        {
                            int charIndex = lines[lineIndex].Chars[position];

                            // last character of line
                            if (position == last)
                                chars[charIndex].EndOfLine = true;

                            bool paragraphStart = charIndex == 0 || chars[charIndex - 1].EndOfLine;

                            // add page break only on first char
                            bool pageBreak = position == 0 && !below;

                            AppendChar(lineBuffer, chars[charIndex], pageBreak, paragraphStart, section, sections, lineIndex, false);

                            position++;
                        }
                        while (position < count);
                    }
                }
                else
                {
                    // With no single line on the page, the section gets only the break glyph; it
                    // ends a line except in the last section.
                    breakGlyph.EndOfLine = section != sections.Length - 1;

                    breakGlyph.FormatIndex = formatTable.Add(0, 0, 0, 0, null, 0);

                    // The first section gets no page break, and row 0 is passed because no line
                    // belongs to this section.
                    AppendChar(lineBuffer, breakGlyph, section > 0, true, section, sections, 0, false);
                }

                section++;
            }
            while (section < sections.Length);

        // clean up
        int clear = 0;
        // Drops every glyph reference from the list; the list keeps its count, so chars can't be
        // used again after this call.
        if (0 < chars.Count)
            do
            {
                chars[clear] = null;
                clear++;
            }
            while (clear < chars.Count);

        // build PDF structures below
        return renderer.Render(lineBuffer, pageOptions.Bookmarks, options, pages, sections, columnWidths, name, flags);
    }

    /// <summary>
    /// evaluate lines, line groups and their formatting
    /// </summary>
    private void PrepareLines(DocumentSource source, LayoutContext context)
    {
        // evaluate line ends
        DetectLineEnds();

        // create formats for first chars of lines
        CreateLineFormats();

        // fill and initialize lines list
        LineGroupList groups = new LineGroupList();
        // The field and the local refer to the same list, so the calls below fill the field.
        lineGroups = groups;
        groups.Build(chars);

        // char size adjustment and group lines
        lineGroups.Group(chars, source.Blocks);

        // box placement correction
        lineGroups.Adjust(chars);

        // Runs after Adjust, because the numbering compares the Bottom values Adjust may have
        // corrected.
        NumberLineGroups();

        // Must run before BuildLines, which turns the duplicate, misaligned and shifted marks set
        // here into each line's tabular flag.
        DetectDuplicateLines();

        // mark justified blocks
        MarkAlignedBlocks();

        // BuildLines creates the lines list that ConvertGapsToTabs works on, so it has to come
        // first.
        BuildLines();

        ConvertGapsToTabs(context);
    }

    #endregion

    #region ExportPDFAsTX_functions

    /// <summary>
    /// removes lines which hold whitespace only
    /// </summary>
    private void RemoveBlankLines()
    {
        // Lines are nulled during the loop and squeezed out only at the end, so indexes stay
        // stable while scanning.
        int lineIndex = 0;

        if (0 < lines.Count)
            do
            {
                bool blank = true;

                int position = 0;
                if (0 < lines[lineIndex].Chars.Length)
                    do
                    {
                        char character = chars[lines[lineIndex].Chars[position]].Char;

                        // Space, newline, carriage return, char 160 and tab count as blank; a line
                        // with no glyphs at all also stays blank and is removed.
                        if (character != ' ' && character != '\n' && character != '\r' && character != 160 && character != '\t')
                        {
                            blank = false;
                            break;
                        }

                        position++;
                    }
                    while (position < lines[lineIndex].Chars.Length);

                if (blank)
                    lines[lineIndex] = null;

                lineIndex++;
            }
            while (lineIndex < lines.Count);

        lines.Compact();
    }

    /// <summary>
    /// get the line, if it is the only one on the page
    /// </summary>
    private int FindOnlyLineOnPage(int page, DocumentSource source)
    {
        int index = 0;
        int found;
        int result = -1;

        found = 0;
        if (0 < lines.Count)
            do
            {
                if (lines[index] != null && page == source.GetPageNumber(lines[index].Block))
                {
                    result = index;
                    found++;
                }

                index++;
            }
            while (index < lines.Count);

        if (found == 1)
            return result;
        else
            return -1;
    }

    /// <summary>
    /// checks if no other line is on the page of this line
    /// </summary>
    private bool IsOnlyLineOnPage(int lineIndex, DocumentSource source)
    {
        int other;
        // Returns false as soon as one other line is found on the same page, so it doesn't scan
        // the rest.
        int page = source.GetPageNumber(lines[lineIndex].Block);

        other = 0;
        if (0 < lines.Count)
            do
            {
                if (lines[other] != null && lineIndex != other)
                    if (page == source.GetPageNumber(lines[other].Block))
                        return false;

                other++;
            }
            while (other < lines.Count);

        return true;
    }

    /// <summary>
    /// evaluate line ends
    /// </summary>
    private void DetectLineEnds()
    {
        // eol (end of line) detection, always set eol on last char
        int index = 1;
        // Each glyph is compared with the one before it, so the loop starts at 1 and a single
        // glyph is skipped.
        if (1 < chars.Count)
            do
            {
                bool lineEnd = false;

                // vertical pos
                double y = chars[index].Y;

                // row difference
                if (Math.Abs((float)(y - chars[index - 1].Y)) > 3.0)
                    lineEnd = true;

                // diff page number
                if (chars[index].Page != chars[index - 1].Page)
                    lineEnd = true;

                // When AlignRaisedChars pulls a small raised run onto the previous row, no line
                // end is set; a line end is also skipped when the previous glyph already has a
                // vertical shift.
                if (!AlignRaisedChars(index))
                    if (chars[index - 1].VerticalShift == 0)
                        if (lineEnd)
                        {
                            // Before the previous glyph is marked, a short run at the current
                            // glyph may be moved onto the next row if a larger glyph follows it.
                            AlignFollowingChars(index);
                            chars[index - 1].EndOfLine = true;
                        }

                index++;
            }
            while (index < chars.Count);

        // The last glyph always ends a line, so every paragraph is closed.
        if (chars.Count > 0)
            chars[chars.Count - 1].EndOfLine = true;

        // clear whitespaces at beginning of lines
        int start = 1;
        // Every space right after a line end is set to null; e.g. "a" ending a line, then two
        // spaces and "b", leaves "a" and "b" after Compact.
        if (1 < chars.Count)
            do
            {
                int previous = start - 1;
                int next = start;

                if (start < chars.Count)
                    do
                    {
                        if (!chars[previous].EndOfLine || chars[next].Char != ' ') break;

                        chars[next] = null;
                        next++;
                        start = next;
                    }
                    while (next < chars.Count);

                start++;
            }
            while (start < chars.Count);

        // resize array
        chars.Compact();
    }

    /// <summary>
    /// create formats for the first chars of lines
    /// </summary>
    private void CreateLineFormats()
    {
        // evaluate char positions
        int index = 0;
        // Only line starts get a format, one Add per line start with the X position times 20 as
        // the first value; every other glyph gets -1.
        if (0 < chars.Count)
            do
            {
                if (index != 0 && !chars[index - 1].EndOfLine)
                    chars[index].FormatIndex = -1;
                else
                {
                    float x = chars[index].X;
                    chars[index].FormatIndex = formatTable.Add((int)(x * 20.0), 0, 0, 0, null, 0);
                }

                index++;
            }
            while (index < chars.Count);
    }

    /// <summary>
    /// set the spacing between following lines of the same block
    /// </summary>
    private void ApplyLineSpacing()
    {
        // Works on pairs of following lines, so nothing happens with fewer than two lines, and
        // pairs in different blocks are left alone.
        int index = 0;
        if (0 < lines.Count - 1)
            do
            {
                if (lines[index + 1].Block == lines[index].Block)
                {
                    int first;
                    uint flags;
                    int[] tabs;
                    int indent;
                    int spacing;

                    double nextTop = lines[index + 1].Top;
                    // The distance between the two tops times 20, e.g. tops 100 and 114 give 280.
                    spacing = (int)((float)(nextTop - lines[index].Top) * 20.0);

                    first = lines[index].Chars[0];

                    if (chars[first].FormatIndex != -1)
                        indent = formatTable[chars[first].FormatIndex].Indent;
                    else
                        indent = 0;

                    if (chars[first].FormatIndex != -1)
                        tabs = formatTable[chars[first].FormatIndex].Tabs;
                    else
                        tabs = null;

                    if (chars[first].FormatIndex != -1)
                        flags = formatTable[chars[first].FormatIndex].Flags;
                    else
                        flags = 0;

                    // The first glyph of the upper line gets a new format that keeps indent, tabs
                    // and flags and puts the distance in the fourth slot, which AppendChar reads
                    // as SpaceBefore; a glyph without a format starts from zeros.
                    chars[first].FormatIndex = formatTable.Add(indent, 0, 0, spacing, tabs, flags);
                }

                index++;
            }
            while (index < lines.Count - 1);
    }

    /// <summary>
    /// number the line groups, raised groups of a block keep the number of the group before
    /// </summary>
    private void NumberLineGroups()
    {
        // Following groups get rising numbers, except that a group in the same block as the one
        // before, with a smaller Bottom, keeps that group's number.
        int index;
        int order = 0;

        if (lineGroups.Count > 0)
            lineGroups[0].Order = 0;

        index = 1;
        if (1 < lineGroups.Count)
            do
            {
                double bottom;
                int block = lineGroups[index - 1].Block;

                bool sameOrder = false;
                // Bottoms 700 then 690 in the same block share one number; 700 then 712 move on to
                // the next number.
                if (lineGroups[index].Block == block)
                {
                    bottom = lineGroups[index].Bottom;
                    if (bottom < lineGroups[index - 1].Bottom)
                    {
                        lineGroups[index].Order = order;
                        sameOrder = true;
                    }
                }

                if (!sameOrder)
                {
                    order++;
                    lineGroups[index].Order = order;
                }

                index++;
            }
            while (index < lineGroups.Count);
    }

    /// <summary>
    /// split eol lines according specific rules
    /// </summary>
    private void SplitLines(bool before)
    {
        // Only sets line ends, never clears one; the before mode and the after mode use different
        // tests for where a row ends.
        int index;
        bool split = false;

        index = 0;
        if (0 < chars.Count)
            do
            {
                if (before)
                {
                    #region BEFORE
                    // The before mode only checks glyphs that have two glyphs before and after
                    // them, because it reads two earlier rows.
                    if (index > 1 && index < chars.Count - 2)
                    {
                        float currentY = chars[index].Y;

                        // y of the line before
                        int back = index - 1;
                        // Walks back past glyphs on the current row to find the Y of the row
                        // above, then past that row to find the row above it; if the walk reaches
                        // index 0, the current Y is used, which makes that difference 0.
                        while (back > 0 && chars[back].Y == currentY)
                            back--;

                        float previousY = currentY;
                        if (back > 0)
                            previousY = chars[back].Y;

                        // y of the line before that
                        back--;
                        while (back > 0 && chars[back].Y == previousY)
                            back--;

                        float beforeY = currentY;
                        if (back > 0)
                            beforeY = chars[back].Y;

                        float jump = Math.Abs(currentY - previousY);
                        float gap = Math.Abs(previousY - beforeY);

                        split = false;

                        // A split happens when the step to this row is more than 0.3 bigger than
                        // the step between the two rows above and the glyph really starts a new Y,
                        // e.g. rows at 100, 112 and 130 give steps 12 and 18.
                        if ((double)jump - (double)gap > 0.3)
                        {
                            // compare with former char
                            double y = chars[index].Y;
                            if (y != chars[index - 1].Y)
                                split = true;
                        }

                        // bullets and hyphens
                        if (chars[index].Char == 8226 || chars[index].Char == '-')
                            split = true;

                        // different font size
                        double size = chars[index].Size;
                        if (size != chars[index - 1].Size)
                            split = true;
                    }
                    #endregion
                }
                else
                {
                    #region AFTER
                    if (index > 0)
                    {
                        split = false;

                        // normal whitespace
                        double y = chars[index].Y;
                        // The after mode splits on any Y change from the previous glyph.
                        if (y != chars[index - 1].Y)
                            split = true;

                        if (index < chars.Count - 1)
                        {
                            double previousY = chars[index - 1].Y;

                            // compare with next char and with the char before the previous one
                            bool aligned = Math.Abs((float)(previousY - chars[index + 1].Y)) < 0.1;
                            if (!aligned && index > 1)
                            {
                                double beforeY = chars[index - 2].Y;
                                aligned = Math.Abs((float)(beforeY - chars[index].Y)) < 0.1;
                            }

                            // exclude nonprinting chars before field chars
                            if (aligned)
                                split = false;
                        }
                    }
                    #endregion
                }

                if (split)
                {
                    // The line end goes on the glyph before the split, so the current glyph starts
                    // the next line.
                    if (index > 0)
                        chars[index - 1].EndOfLine = true;
                }

                index++;
            }
            while (index < chars.Count);
    }

    /// <summary>
    /// insert a space after the previous char where there is a gap in the row
    /// </summary>
    private void InsertGapSpace(int index, bool before)
    {
        Glyph previous;
        Glyph current;

        if (index > 0)
        {
            current = chars[index];
            previous = chars[index - 1];
            // Nothing is inserted when either glyph is already a space.
            if (current.Char != ' ' && previous.Char != ' ')
            {
                bool append = false;

                // Same row within 3 units and more than 2 units between the right edge of the
                // previous glyph and the current one, e.g. previous X 10 width 5 and current X 18
                // leaves 3.
                if (Math.Abs(current.Y - previous.Y) < 3.0 && (float)((double)current.X - (double)previous.X - (double)previous.Width) > 2f)
                {
                    append = true;
                }

                // In before mode, a row change that doesn't end a line also gets a space, so words
                // on the two rows are not joined, unless the change looks like one displaced
                // glyph.
                if (before && !previous.EndOfLine)
                {
                    bool rowChange = false;
                    double y = chars[index].Y;

                    if (y != chars[index - 1].Y)
                        rowChange = true;

                    bool aligned = false;
                    if (index < chars.Count - 1)
                    {
                        double previousY = chars[index - 1].Y;

                        // compare with next char
                        if (Math.Abs((float)(previousY - chars[index + 1].Y)) < 0.1)
                            aligned = true;
                        else if (index > 1)
                        {
                            double beforeY = chars[index - 2].Y;

                            if (Math.Abs((float)(beforeY - chars[index].Y)) < 0.1)
                                aligned = true;
                        }
                    }

                    if (!aligned && rowChange)
                        append = true;
                }

                if (append)
                    AppendSpaceAfter(previous);
            }
        }
    }

    /// <summary>
    /// append a space behind the char to the line buffer
    /// </summary>
    private void AppendSpaceAfter(Glyph glyph)
    {
        // Copies the previous glyph so the space takes its font, size, page and attributes, and
        // places it at that glyph's right edge.
        Glyph space = new Glyph(glyph);
        space.Char = ' ';
        space.X = glyph.Width + glyph.X;

        space.EndOfLine = false;
        // No line end and no paragraph format, so the space neither breaks the text nor adds a
        // paragraph format entry; it goes into the buffer only, never into chars.
        space.FormatIndex = -1;

        AppendChar(lineBuffer, space, false, false, -1, null, 0, false);
    }

    /// <summary>
    /// escape the chars for xml, one char per escaped character
    /// </summary>
    private CharList EscapeChars(CharList text)
    {
        int index, position;
        string escaped;
        CharList result = new CharList();

        index = 0;
        if (0 < text.Count)
            do
            {
                // SecurityElement.Escape turns a char such as '&' into "&amp;". Each char of the
                // escape becomes its own glyph that copies the original's position, so line
                // grouping still works.
                escaped = System.Security.SecurityElement.Escape(Convert.ToString(text[index].Char));

                // A glyph that doesn't need escaping is added as the same object; only escaped
                // glyphs are copied, e.g. '&' gives five glyphs.
                if (escaped.Length == 1)
                {
                    result.Add(text[index]);
                }
                else
                {
                    position = 0;
                    if (0 < escaped.Length)
                        do
                        {
                            Glyph glyph = new Glyph(text[index]);
                            glyph.Char = escaped[position];

                            result.Add(glyph);

                            position++;
                        }
                        while (position < escaped.Length);
                }

                index++;
            }
            while (index < text.Count);

        return result;
    }

    /// <summary>
    /// XML element
    /// </summary>
    private string XmlElement(string name, string value)
    {
        // carriage returns are removed
        if (value == null)
            value = "";

        // A null value gives an empty element; e.g. ("FieldName", "a<b") gives
        // "<FieldName>a&lt;b</FieldName>" and a newline.
        if (value.Contains("\r"))
            value = value.Replace("\r", "");

        return "<" + name + ">" + System.Security.SecurityElement.Escape(value) + "</" + name + ">\n";
    }

    /// <summary>
    /// move smaller, raised chars to the row of the char before
    /// </summary>
    private bool AlignRaisedChars(int index)
    {
        float currentY = chars[index].Y;
        float previousY = chars[index - 1].Y;

        float currentSize = chars[index].Size;
        float previousSize = chars[index - 1].Size;

        float currentX = chars[index].X;
        float previousX = chars[index - 1].X;

        // The glyph must not be the last, must be on a different Y and to the right of the
        // previous glyph, closer in Y than the previous size, and smaller than that size but more
        // than 40% of it; e.g. previous size 10 at Y 100 and current size 6 at Y 96 qualify.
        if (index < chars.Count - 1
            && currentY != previousY
            && previousX < currentX
            && Math.Abs(currentY - previousY) < previousSize
            && currentSize < previousSize
            && currentSize > previousSize * 0.4)
        {
            int last = index;

            // following chars of the same size and row
            if (index < chars.Count - 2)
            {
                int next = index + 1;
                do
                {
                    if (currentSize != chars[next].Size || currentY != chars[next].Y)
                        break;

                    last++;
                    next++;
                }
                while (last < chars.Count - 2);
            }

            double y = chars[index - 1].Y;
            // The run counts as raised only if the glyph after it is back on the previous row
            // within 0.1; otherwise nothing is changed and DetectLineEnds goes on as usual.
            if (Math.Abs((float)(y - chars[last + 1].Y)) > 0.1)
                return false;

            // assign shift and row
            int shift = (int)((previousY - currentY) * 20.0);

            int position = index;
            do
            {
                chars[position].VerticalShift = shift;
                chars[position].Y = previousY;

                position++;
            }
            while (position <= last);

            // True tells DetectLineEnds not to end the line at this glyph.
            return true;
        }

        return false;
    }

    /// <summary>
    /// move a few chars to the row of the larger char after them
    /// </summary>
    private void AlignFollowingChars(int index)
    {
        float currentY = chars[index].Y;
        float currentSize = chars[index].Size;

        int last = index;

        if (index < chars.Count - 1)
        {
            int next = index + 1;

            do
            {
                // Collects glyphs of the same size and Y after the start, stopping after at most
                // five glyphs in all.
                if (next - index - 1 > 3 || currentSize != chars[next].Size || currentY != chars[next].Y)
                    break;

                last++;
                next++;
            }
            while (last < chars.Count - 1);
        }

        // A run of exactly four glyphs is left alone, and the run needs a glyph after it.
        if (last - index != 3)
            // check vertical shift
            if (last < chars.Count - 1)
                if (index != -1)
                {
                    int after = last + 1;
                    float afterY = chars[after].Y;
                    float afterSize = chars[after].Size;

                    // The run moves only if the glyph after it is on another Y, closer than its
                    // own size, and larger; e.g. a run of size 6 at Y 96 before a size 10 glyph at
                    // Y 100 gets shift 80 and Y 100.
                    if (chars[after].Y != currentY)
                        if (Math.Abs(chars[after].Y - currentY) < afterSize)
                            if (afterSize > currentSize)
                            {
                                int position = index;
                                if (index <= last)
                                {
                                    int shift = (int)((afterY - currentY) * 20.0);
                                    do
                                    {
                                        chars[position].VerticalShift = shift;
                                        chars[position].Y = afterY;

                                        position++;
                                    }
                                    while (position <= last);
                                }
                            }
                }
    }

    /// <summary>
    /// add char to the line buffer and increase text length / add new textbox on demand
    /// </summary>
    private void AppendChar(LineBuffer buffer, Glyph glyph, bool pageBreak, bool paragraphStart, int targetIndex, TextBlock[] sections, int row, bool newBox)
    {
        StringBuilder[] texts = buffer.Texts;

        // box count
        int count = texts.Length;
        // A new box opens when asked for, when there is none yet, when the box is over
        // maxBoxLength at a page break, or over 40000 at a paragraph start; e.g. 31000 chars at a
        // page break opens one, 31000 at a plain paragraph start does not.
        if (newBox || count == 0
            || (texts[count - 1].Length > maxBoxLength && pageBreak)
            || (texts[count - 1].Length > 40000 && paragraphStart))
        {
            // add new box
            Array.Resize<StringBuilder>(ref buffer.Texts, buffer.Texts.Length + 1);
            // All parallel arrays grow by one together, so index Length - 1 is the current box in
            // each; ParagraphStarts grows only for section text, and the paragraph format arrays
            // only when the buffer already has them.
            texts = buffer.Texts;
            texts[texts.Length - 1] = new StringBuilder(1000);

            // add new char formats
            Array.Resize<CharFormatList>(ref buffer.CharFormats, buffer.CharFormats.Length + 1);
            CharFormatList[] charFormats = buffer.CharFormats;
            charFormats[charFormats.Length - 1] = new CharFormatList();

            // add toc / index
            Array.Resize<int>(ref buffer.Targets, buffer.Targets.Length + 1);
            int[] targets = buffer.Targets;
            targets[targets.Length - 1] = targetIndex;

            Array.Resize<RunTable>(ref buffer.Runs, buffer.Runs.Length + 1);
            RunTable[] runs = buffer.Runs;
            runs[runs.Length - 1] = new RunTable();

            Array.Resize<FontTable>(ref buffer.Fonts, buffer.Fonts.Length + 1);
            FontTable[] fonts = buffer.Fonts;
            fonts[fonts.Length - 1] = new FontTable();

            // link internal target
            if (targetIndex != -1)
            {
                Array.Resize<ParagraphStartList>(ref buffer.ParagraphStarts, buffer.ParagraphStarts.Length + 1);
                ParagraphStartList[] starts = buffer.ParagraphStarts;
                starts[starts.Length - 1] = new ParagraphStartList();
            }

            FormatTable[] paragraphFormats = buffer.ParagraphFormats;
            if (paragraphFormats != null && buffer.ParagraphFormatRefs != null)
            {
                Array.Resize<FormatTable>(ref buffer.ParagraphFormats, paragraphFormats.Length + 1);
                paragraphFormats = buffer.ParagraphFormats;
                paragraphFormats[paragraphFormats.Length - 1] = new FormatTable();

                Array.Resize<FormatRefList>(ref buffer.ParagraphFormatRefs, buffer.ParagraphFormatRefs.Length + 1);
                FormatRefList[] formatRefs = buffer.ParagraphFormatRefs;
                formatRefs[formatRefs.Length - 1] = new FormatRefList();
            }

            // Setting CurrentRow to -1 forces the per-row counter below to restart in the new box,
            // and the section's start position resets to 1.
            Module.CurrentRow = -1;
            if (targetIndex != -1)
                columnWidths[targetIndex] = 1;
        }

        // Module.CharIndex counts glyphs within one row, starting at 0; it restarts when the row
        // changes or a new box opens, and is what run entries are matched against.
        if (Module.CurrentRow != row)
        {
            Module.CurrentRow = row;
            Module.CharIndex = -1;
        }

        Module.CharIndex++;

        texts = buffer.Texts;
        bool boxEmpty = texts[texts.Length - 1].Length == 0;

        if (targetIndex != -1)
        {
            bool newParagraph = true;
            int start = 1;

            // An empty box always records a paragraph start at 1; otherwise a new paragraph starts
            // only if the section's offsets, size, margins or page differ from the last recorded
            // section, at one past the current box length.
            if (!boxEmpty)
            {
                // a new paragraph starts where the section layout changes
                TextBlock previousSection = sections[lastTargetIndex];
                TextBlock currentSection = sections[targetIndex];
                if (currentSection.OffsetY == previousSection.OffsetY && currentSection.OffsetX == previousSection.OffsetX
                    && currentSection.Width == previousSection.Width && currentSection.Height == previousSection.Height
                    && !currentSection.Margins.DiffersFrom(previousSection.Margins)
                    && sections[targetIndex].Page == sections[lastTargetIndex].Page)
                    newParagraph = false;
                else
                    start = texts[texts.Length - 1].Length + 1;
            }

            if (newParagraph)
            {
                ParagraphStartList[] paragraphStarts = buffer.ParagraphStarts;
                // lastTargetIndex moves only when a start is recorded, so later sections are
                // compared with the last section that opened a paragraph.
                paragraphStarts[paragraphStarts.Length - 1].Add(start);

                // save index
                lastTargetIndex = targetIndex;
            }
        }

        // box length
        StringBuilder currentText = buffer.Texts[buffer.Texts.Length - 1];
        // The length before appending is the glyph's offset in the box, e.g. a box holding "ab"
        // plus a newline has length 3, so the next glyph is formatted at 3.
        int textLength;
        if (currentText == null)
            textLength = 0;
        else
            textLength = currentText.Length;

        texts = buffer.Texts;
        texts[texts.Length - 1].Append(glyph.Char);
        // A glyph that ends a line takes two positions in the box, itself and the newline.
        if (glyph.EndOfLine)
            texts[texts.Length - 1].Append("\n");

        CharFormatList[] formats = buffer.CharFormats;
        formats[formats.Length - 1].Add(textLength, glyph.Page, glyph.FontRef, glyph.Size, glyph.FontName, glyph.Color, glyph.Attributes, glyph.VerticalShift, glyph.Decoration);

        int formatIndex = glyph.FormatIndex;
        // A paragraph format is copied into the box's own table with 0x10 added to the flags when
        // pageBreak is set, and its index is added to the box's reference list.
        if (formatIndex != -1)
        {
            int breakFlag;
            if (pageBreak)
                breakFlag = 0x10;
            else
                breakFlag = 0x00;

            FormatTable[] styles = buffer.ParagraphFormats;
            int styleIndex = styles[styles.Length - 1].Add(formatTable[glyph.FormatIndex].Indent, formatTable[glyph.FormatIndex].RightIndent, formatTable[glyph.FormatIndex].SpaceAfter, formatTable[glyph.FormatIndex].SpaceBefore, formatTable[glyph.FormatIndex].Tabs, formatTable[formatIndex].Flags + (uint)breakFlag);

            FormatRefList[] styleRefs = buffer.ParagraphFormatRefs;
            styleRefs[styleRefs.Length - 1].Add(styleIndex);
        }

        // link char to a pending table run of this row
        RunTable.Entry[] entries = runTable.Entries;
        int entryCount = entries.Length;
        int found = -1;

        int entryIndex = 0;
        if (0 < entryCount)
            do
            {
                RunTable.Entry entry = entries[entryIndex];

                // not completed yet
                if (!entry.Completed && entry.Line == row && entry.Cells.Items[0].Number == (ushort)(Module.CharIndex + 1))
                {
                    found = entryIndex;
                    break;
                }

                entryIndex++;
            }
            while (entryIndex < entryCount);

        if (found != -1)
        {
            texts = buffer.Texts;

            // count number of chars in the box
            int length = texts[texts.Length - 1].Length;

            // A clone goes into the box so the global entry keeps its values; the cell numbers are
            // moved by the box length minus CharIndex minus 1, e.g. length 120 and CharIndex 4
            // give 115.
            RunTable.Entry run = runTable.Entries[found].Clone();

            // start index (zero based)
            run.Cells.Shift(length - Module.CharIndex - 1);

            // length
            run.Cells.Items[runTable.Entries[found].Cells.Items.Length - 1].Length++;

            // mark as completed
            runTable.Entries[found].Completed = true;

            // add table info to the box
            RunTable[] bufferRuns = buffer.Runs;
            bufferRuns[bufferRuns.Length - 1].Add(run);

            // add fonts
            CellList.Cell[] cells = run.Cells.Items;
            int cellIndex = 0;
            if (0 < cells.Length)
                do
                {
                    CellList.Cell cell = cells[cellIndex];
                    // Each cell's font is looked up in the global table and added to the box's
                    // table, and the cell's FontIndex is set to the index returned there.
                    FontTable.Font font = fontTable.Fonts[(int)cell.FontIndex];

                    FontTable[] bufferFonts = buffer.Fonts;
                    cell.FontIndex = (uint)bufferFonts[bufferFonts.Length - 1].Add(font);

                    cellIndex++;
                    cells = run.Cells.Items;
                }
                while (cellIndex < cells.Length);
        }
    }

    /// <summary>
    /// mark the first chars of justified blocks
    /// </summary>
    private void MarkAlignedBlocks()
    {
        // Needs at least four groups; each pass looks at a window of four following groups, and
        // the last window starts at Count - 4.
        if (0 < lineGroups.Count - 3)
        {
            int row = 2;
            do
            {
                int[] first = lineGroups[row - 2].Chars;
                int[] second = lineGroups[row - 1].Chars;
                int[] third = lineGroups[row].Chars;
                int[] fourth = lineGroups[row + 1].Chars;

                // check for wide gaps between chars
                bool hasGap = false;

                // A space of more than 20 units between the right edge of one glyph and the left
                // edge of the next, in any of the first three lines, rules the window out.
                int position = 0;
                if (0 < first.Length - 1)
                    do
                    {
                        double distance = (double)chars[first[position + 1]].X - chars[first[position]].X;

                        if (distance - chars[first[position]].Width > 20.0)
                            hasGap = true;

                        position++;
                    }
                    while (position < first.Length - 1);

                position = 0;
                if (0 < second.Length - 1)
                    do
                    {
                        double distance = (double)chars[second[position + 1]].X - chars[second[position]].X;

                        if (distance - chars[second[position]].Width > 20.0)
                            hasGap = true;

                        position++;
                    }
                    while (position < second.Length - 1);

                position = 0;
                if (0 < third.Length - 1)
                    do
                    {
                        double distance = (double)chars[third[position + 1]].X - chars[third[position]].X;

                        if (distance - chars[third[position]].Width > 20.0)
                            hasGap = true;

                        position++;
                    }
                    while (position < third.Length - 1);

                // Lines with more than 20 dots are skipped, then the left edges of the first three
                // lines must be within 4 of each other, e.g. 72, 73 and 72.5.
                if (!hasGap && !IsDotLeaderLine(first))
                {
                    if (Math.Abs(chars[first[0]].X - chars[second[0]].X) < 4f)
                        if (Math.Abs(chars[second[0]].X - chars[third[0]].X) < 4f)
                        {
                            int firstLast = first[first.Length - 1];
                            int secondLast = second[second.Length - 1];
                            int thirdLast = third[third.Length - 1];

                            float firstRight = chars[firstLast].X + chars[firstLast].Width;
                            float secondRight = chars[secondLast].X + chars[secondLast].Width;
                            float thirdRight = chars[thirdLast].X + chars[thirdLast].Width;

                            // The right edges must also be within 4 of each other, e.g. 540, 541
                            // and 539; then all four lines get flags 0xC000, the fourth without
                            // being measured.
                            if (Math.Abs(firstRight - secondRight) < 4f)
                                if (Math.Abs(secondRight - thirdRight) < 4f)
                                {
                                    int[][] rows = { first, second, third, fourth };

                                    int index = 0;
                                    do
                                    {
                                        int format = chars[rows[index][0]].FormatIndex;
                                        // Only formats without any 0xC000 bit get a new entry; the
                                        // new one keeps the indent, fourth value and tabs and
                                        // drops the right indent.
                                        if ((formatTable[format].Flags & 0xC000) == 0)
                                        {
                                            uint newStyle = formatTable[format].Flags | 0xC000;
                                            chars[rows[index][0]].FormatIndex = formatTable.Add(formatTable[format].Indent, 0, 0, formatTable[format].SpaceBefore, formatTable[format].Tabs, newStyle);
                                        }

                                        index++;
                                    }
                                    while (index < rows.Length);
                                }
                        }
                }

                row++;
            }
            while (row - 2 < lineGroups.Count - 3);
        }
    }

    /// <summary>
    /// check if line is a toc entry with dot leaders
    /// </summary>
    private bool IsDotLeaderLine(int[] indexes)
    {
        int index;
        int dots = 0;

        index = 0;
        if (0 < indexes.Length)
            do
            {
                if (chars[indexes[index]].Char == '.')
                    dots++;

                index++;
            } while (index < indexes.Length);

        // check for minimum count
        if (dots > 20)
            return true;
        else
            return false;
    }

    /// <summary>
    /// builds the lines list from the line groups
    /// </summary>
    private void BuildLines()
    {
        lines = new LineList();

        int index = 0;
        if (0 < lineGroups.Count)
            do
            {
                // A line counts as tabular when any of the three marks from DetectDuplicateLines
                // is set on its group.
                bool tabular = lineGroups[index].IsDuplicate || lineGroups[index].IsMisaligned || lineGroups[index].IsShifted;

                double bottom = lineGroups[index].Bottom;

                // Top is Bottom minus Height, e.g. bottom 700 and height 12 give 688; the width
                // stays 0 until ConvertGapsToTabs measures it.
                lines.AddLine(lineGroups[index].Left, (float)(bottom - lineGroups[index].Height), 0f, 0f, lineGroups[index].Block, tabular);
                lines.SetChars(lineGroups[index].Chars);
                lines.SetHeight(lineGroups[index].Height);

                index++;
            }
            while (index < lineGroups.Count);
    }

    /// <summary>
    /// compare the word positions of following lines
    /// </summary>
    private void DetectDuplicateLines()
    {
        // Three sets of up to 32 word spans hold the current line, the line before and the line
        // before that, and are reused from row to row.
        Span[] current = new Span[32];
        Span[] previous = new Span[32];
        Span[] older = new Span[32];

        int i = 0;
        if (0 < current.Length)
            do
            {
                current[i] = new Span();
                previous[i] = new Span();
                older[i] = new Span();

                i++;
            }
            while (i < current.Length);

        int previousCount = 0;
        int olderCount = 0;

        int row = 0;
        if (0 < lineGroups.Count)
            do
            {
                int[] indexes = lineGroups[row].Chars;

                // words of the row
                current[0].Start = chars[indexes[0]].X;
                current[0].Length = chars[indexes[0]].Width;

                int count = 1;
                int position = 1;

                if (1 < indexes.Length)
                    do
                    {
                        if (chars[indexes[position - 1]].Char == ' ' && chars[indexes[position]].Char != ' ' && count < current.Length)
                        {
                            current[count].Start = chars[indexes[position]].X;
                            current[count].Length = chars[indexes[position]].Width;

                            count++;
                        }
                        else
                        {
                            Span span = current[count - 1];
                            span.Length = chars[indexes[position]].Width + span.Length;
                        }

                        position++;
                    }
                    while (position < indexes.Length);

                if (row > 0)
                {
                    // Both lines are marked when the gaps of the current line are clear of the
                    // words of the previous one.
                    if (GapsClearOf(current, count, previous, previousCount))
                    {
                        lineGroups[row].IsDuplicate = true;
                        lineGroups[row - 1].IsDuplicate = true;
                    }

                    // Both lines are marked when more than half of the word starts line up with
                    // the previous line.
                    if (SharesColumns(current, count, previous, previousCount))
                    {
                        lineGroups[row].IsMisaligned = true;
                        lineGroups[row - 1].IsMisaligned = true;
                    }

                    // Compared with the line two back; the current and previous groups are marked,
                    // and the one before that too when row > 2.
                    if (AlignsWith(current, count, older, olderCount))
                    {
                        lineGroups[row].IsShifted = true;
                        lineGroups[row - 1].IsShifted = true;
                        if (row > 2)
                            lineGroups[row - 1 - 1].IsShifted = true;
                    }
                }

                // Values are copied rather than arrays swapped, because each array keeps its own
                // Span objects for reuse.
                int copy = 0;
                if (0 < previousCount)
                    do
                    {
                        older[copy].Start = previous[copy].Start;
                        older[copy].Length = previous[copy].Length;

                        copy++;
                    }
                    while (copy < previousCount);

                olderCount = previousCount;

                copy = 0;
                if (0 < count)
                    do
                    {
                        previous[copy].Start = current[copy].Start;
                        previous[copy].Length = current[copy].Length;

                        copy++;
                    }
                    while (copy < count);

                previousCount = count;

                row++;
            }
            while (row < lineGroups.Count);

        // reset marks of a first and last line pair without neighbours
        if (3 < lineGroups.Count)
        {
            int index = 2;
            do
            {
                int next = index + 1;

                if (!lineGroups[next].IsDuplicate && lineGroups[index].IsDuplicate) // last
                {
                    int previousRow = index - 1;

                    if (lineGroups[previousRow].IsDuplicate && !lineGroups[index - 2].IsDuplicate) // first
                    {
                        lineGroups[index].IsDuplicate = false;
                        lineGroups[previousRow].IsDuplicate = false;
                    }
                }

                if (!lineGroups[next].IsMisaligned && lineGroups[index].IsMisaligned) // last
                {
                    int previousRow = index - 1;

                    if (lineGroups[previousRow].IsMisaligned && !lineGroups[index - 2].IsMisaligned) // first
                    {
                        lineGroups[index].IsMisaligned = false;
                        lineGroups[previousRow].IsMisaligned = false;
                    }
                }

                index = next;
            }
            while (index + 1 < lineGroups.Count);
        }
    }

    /// <summary>
    /// join the lines of paragraphs and convert gaps between words to tabs
    /// </summary>
    private void ConvertGapsToTabs(LayoutContext context)
    {
        // Each line is first joined with the following lines of its paragraph, then its wide gaps
        // are turned into tabs.
        int lineIndex = 0;
        if (0 < lines.Count)
            do
            {
                // find the last line of the paragraph in the same block
                int end = lineIndex;
                // Moves on while the line's last glyph doesn't end a line and the next line is in
                // the same block.
                if (lineIndex < lines.Count - 1)
                    do
                    {
                        int lastPosition = lines[end].Chars.Length - 1;
                        if (chars[lines[end].Chars[lastPosition]].EndOfLine || lines[end + 1].Block != lines[end].Block)
                            break;

                        end++;
                    }
                    while (end < lines.Count - 1);

                int next = lineIndex;
                if (lineIndex < end)
                    do
                    {
                        // Each following line is appended to the first and its slot set to null;
                        // Compact then closes the gaps so lineIndex + 1 is the next paragraph.
                        ConcatLineChars(lineIndex, next + 1);
                        next++;
                    }
                    while (next < end);

                lines.Compact();

                // A first-glyph format whose flags are exactly 0xC000 keeps its spaces; at most 28
                // tab stops are made per line.
                if (formatTable[chars[lines[lineIndex].Chars[0]].FormatIndex].Flags != 0xC000)
                {
                    int[] tabs = new int[28];
                    int first = lines[lineIndex].Chars[0];
                    int tabCount = 0;

                    int position = 0;
                    if (0 < lines[lineIndex].Chars.Length - 1)
                        do
                        {
                            if (tabCount >= 28)
                                break;

                            int before;
                            if (position == 0)
                                before = 0;
                            else
                                before = lines[lineIndex].Chars[position - 1];

                            int space = lines[lineIndex].Chars[position];
                            int after = lines[lineIndex].Chars[position + 1];

                            if (chars[space].Char == ' ' && chars[after].Char != ' ')
                            {
                                // The gap runs from the glyph before the space to the glyph after
                                // it; with font size 10 the unit is 1, so a gap over 8 always
                                // becomes a tab.
                                double distance = (double)chars[after].X - chars[before].X;
                                float gap = (float)(distance - chars[before].Width);
                                float unit = chars[before].Size / 10f;
                                float medium = unit * 4f;
                                float wide = unit * 8f;

                                bool convert = true;
                                if (!(gap > wide))
                                {
                                    // A gap over 4 becomes a tab only in a line whose first
                                    // segment is tabular; any other gap becomes a tab only if the
                                    // shapes of the context have one at that spot on that page.
                                    if (!(gap > medium) || !lines[lineIndex].Segments[0].IsTabular)
                                    {
                                        float afterY = chars[after].Y;
                                        float afterX = chars[after].X;
                                        float beforeRight = chars[before].X + chars[before].Width;
                                        int page = chars[after].Page;
                                        int top = (int)(afterY * 20.0);
                                        int left = (int)(beforeRight * 20.0);

                                        if (context.GetShapes().FindAt(page, left, (int)(afterX * 20.0), top + 5, top - 5, left) == null)
                                            convert = false;
                                    }
                                }

                                if (convert)
                                {
                                    // The stop is the distance from the line's first glyph times
                                    // 20, e.g. first X 72 and next X 252 give 3600; the space
                                    // glyph itself becomes a tab.
                                    float offset = chars[after].X - chars[first].X;
                                    tabs[tabCount] = (int)(offset * 20.0);
                                    tabCount++;
                                    chars[space].Char = '\t';
                                }
                            }

                            position++;
                        }
                        while (position < lines[lineIndex].Chars.Length - 1);

                    Glyph glyph = chars[first];
                    int format = glyph.FormatIndex;
                    if (format != -1)
                    {
                        int spacing = formatTable[format].SpaceBefore;
                        // The line's first glyph gets a new format with the new tabs, keeping only
                        // the fourth value and setting indent and flags to 0.
                        glyph.FormatIndex = formatTable.Add(0, 0, 0, spacing, tabs, 0);
                    }
                }

                lineIndex++;
            }
            while (lineIndex < lines.Count);

        // line widths
        int index = 0;
        if (0 < lines.Count)
            do
            {
                // Each line's width is set from the left edge of its first glyph to the right edge
                // of its last.
                int[] indexes = lines[index].Chars;
                double width = chars[indexes[indexes.Length - 1]].Width;
                double right = chars[indexes[indexes.Length - 1]].X + width;
                lines[index].Width = (float)(right - chars[indexes[0]].X);

                index++;
            }
            while (index < lines.Count);
    }

    /// <summary>
    /// reduce font sizes where the text rendered with the system fonts is wider than in the PDF
    /// </summary>
    private void ScaleFontSizes(RenderOptions options)
    {
        // A 1x1 bitmap only supplies a Graphics object, set to points so measured widths use the
        // same units as sizes.
        Bitmap bitmap = new Bitmap(1, 1);
        Graphics graphics = Graphics.FromImage(bitmap);
        graphics.PageUnit = GraphicsUnit.Point;

        StringBuilder run = new StringBuilder(100);

        int lineIndex = 0;
        if (0 < lines.Count)
            do
            {
                int[] indexes = lines[lineIndex].Chars;
                int last = indexes.Length - 1;

                // width of the line in the PDF
                float textWidth = 0f;
                int position = 0;
                // The width in the PDF is the sum of the X steps between following glyphs,
                // skipping steps that start at a tab, plus the width of the last glyph.
                if (0 <= last - 1)
                    do
                    {
                        if (chars[indexes[position]].Char != '\t')
                        {
                            double nextX = chars[indexes[position + 1]].X;
                            textWidth = Math.Abs((float)(nextX - chars[indexes[position]].X)) + textWidth;
                        }

                        position++;
                    }
                    while (position <= last - 1);

                textWidth = chars[indexes[last]].Width + textWidth;

                // width of the line rendered with the system fonts
                float measuredWidth = 0f;
                position = 0;
                // Glyphs of the same size and font name are measured as one string with the
                // typographic format; tabs are left out of the text.
                while (position <= last)
                {
                    if (chars[indexes[position]].Char == '\t')
                    {
                        position++;
                        continue;
                    }

                    Glyph glyph = chars[indexes[position]];
                    position++;
                    run.Append(glyph.Char);

                    // collect chars of the same font
                    if (position <= last)
                        do
                        {
                            if (glyph.Size != chars[indexes[position]].Size || glyph.FontName != chars[indexes[position]].FontName)
                                break;

                            if (chars[indexes[position]].Char != '\t')
                                run.Append(chars[indexes[position]].Char);

                            position++;
                        }
                        while (position <= last);

                    // Fonts are looked up by FontRef, or by the page number when FontRef is 0.
                    int fontRef;
                    if (glyph.FontRef != 0)
                        fontRef = glyph.FontRef;
                    else
                        fontRef = glyph.Page;

                    PdfFont pdfFont = options.GetFont(glyph.FontName, fontRef);
                    Font font = CreateFont(pdfFont, glyph.Size);
                    SizeF measured = graphics.MeasureString(run.ToString(), font, new PointF(0f, 0f), StringFormat.GenericTypographic);
                    font.Dispose();

                    measuredWidth = measured.Width + measuredWidth;
                    run.Remove(0, run.Length);
                }

                if (measuredWidth != 0f)
                {
                    // Sizes shrink only when the PDF text is narrower than 95% of the measured
                    // text, and never below 20%; e.g. 90 against 100 gives 0.9, 97 against 100
                    // changes nothing, 10 against 100 gives 0.2.
                    float scale = Math.Max(textWidth / measuredWidth, 0.2f);
                    if (scale < 0.95f)
                    {
                        int index = 0;
                        if (0 <= last)
                            do
                            {
                                chars[indexes[index]].Size = chars[indexes[index]].Size * scale;
                                index++;
                            }
                            while (index <= last);
                    }
                }

                lineIndex++;
            }
            while (lineIndex < lines.Count);

        graphics.Dispose();
        if (bitmap != null)
            bitmap.Dispose();
    }

    /// <summary>
    /// round font sizes to half points
    /// </summary>
    private void RoundFontSizes()
    {
        int index = 0;
        if (0 < chars.Count)
            do
            {
                // Goes down to a half point unless the size is within 0.1 of the next one; e.g.
                // 10.3 gives 10 and 10.4 gives 10.5.
                float size = (int)(chars[index].Size * 2.0 + 0.2) * 0.5f;
                chars[index].Size = size;

                index++;
            }
            while (index < chars.Count);
    }

    /// <summary>
    /// map a PDF font to an installed font
    /// </summary>
    private Font CreateFont(PdfFont pdfFont, float size)
    {
        string name = pdfFont.GetName();

        // The rules run in order and later ones overwrite earlier ones; condensed or narrow
        // families, and a few others listed here, all become Arial Narrow.
        if (name.Contains("Wingdings2"))
            name = "Wingdings 2";
        else if (name.Contains("Wingdings3"))
            name = "Wingdings 3";

        if (name == "Wingdings-Regular")
            name = "Wingdings";

        if (name.Contains("Helvetica") || name.Contains("Segoe"))
        {
            if (name.Contains("Condensed") || name.Contains("Narrow"))
                name = "Arial Narrow";
        }

        if ((name.Contains("Interstate") || name.Contains("Futura") || name.Contains("Univers") || name.Contains("Agenda")) && (name.Contains("Condensed") || name.Contains("Compressed"))
            || name.Contains("TradeGothic") && name.Contains("Cond"))
            name = "Arial Narrow";

        if (name.Contains("Frutiger-Cn") || name.Contains("Frutiger-BoldCn") || name.Contains("Minion"))
            name = "Arial Narrow";

        if (name.Contains("HelveticaNeue-BlackCond") || name.Contains("HelveticaNeue-BoldCond") || name.Contains("HelveticaNeue-BoldCondObl")
            || name.Contains("HelveticaNeue-LightCond") || name.Contains("HelveticaNeue-MediumCond") || name.Contains("MachineITCTT"))
            name = "Arial Narrow";

        FontStyle style = FontStyle.Regular;

        // One spelling each of Bold and Italic is removed from the name and turned into a style,
        // e.g. "Arial-BoldItalic" becomes "Arial" with bold and italic.
        if (name.Contains("-Bold"))
        {
            name = name.Replace("-Bold", "");
            style = FontStyle.Bold;
        }
        else if (name.Contains(",Bold"))
        {
            name = name.Replace(",Bold", "");
            style = FontStyle.Bold;
        }
        else if (name.Contains("Bold"))
        {
            name = name.Replace("Bold", "");
            style = FontStyle.Bold;
        }

        if (name.Contains("-Italic"))
        {
            name = name.Replace("-Italic", "");
            style |= FontStyle.Italic;
        }
        else if (name.Contains(",Italic"))
        {
            name = name.Replace(",Italic", "");
            style |= FontStyle.Italic;
        }
        else if (name.Contains("Italic"))
        {
            name = name.Replace("Italic", "");
            style |= FontStyle.Italic;
        }

        // "#20" in a name is turned into a space before the Courier, Garamond and Times checks.
        if (name.Contains("#20"))
            name = name.Replace("#20", " ");

        if (name.Contains("Courier"))
            name = "Courier new";
        else if (name.Contains("Garamond"))
            name = "Garamond";

        if (name.Contains("TimesTen"))
            name = "Times";

        if (name.Contains("TimesNewRoman"))
            name = "Times New Roman";

        // A size of 0 or less becomes 1, since a font of that size can't be created.
        if (size <= 0f)
            size = 1f;

        return new Font(name, size, style, GraphicsUnit.Point);
    }

    /// <summary>
    /// sort the lines of each page from top to bottom and join lines which continue each other
    /// </summary>
    private void MergeLines(DocumentSource source)
    {
        // First the lines of each page are sorted by Top, then following lines that continue each
        // other are joined.
        int groupStart = 0;
        int end = 0;

        if (0 < lines.Count - 1)
            do
            {
                // last line on the same page
                if (end < lines.Count - 1)
                    do
                    {
                        if (source.GetPageNumber(lines[end].Block) != source.GetPageNumber(lines[end + 1].Block))
                            break;

                        end++;
                    }
                    while (end < lines.Count - 1);

                // Repeats passes over the page until one makes no swap; a pair is swapped only
                // when the upper line doesn't overlap any other line of the page vertically.
                bool sorted;
                do
                {
                    sorted = true;

                    int current = groupStart + 1;
                    if (current > end)
                        break;

                    int previous = current - 1;
                    do
                    {
                        if (HasNoVerticalOverlap(previous, groupStart, end + 1))
                        {
                            double top = lines[current].Top;
                            if (top < lines[previous].Top)
                            {
                                lines.Swap(current, previous);
                                sorted = false;
                            }
                        }

                        current++;
                        previous++;
                    }
                    while (current <= end);
                }
                while (!sorted);

                end++;
                groupStart = end;
            }
            while (end < lines.Count - 1);

        // Runs after sorting and before joining, so the spacing uses the final order but the lines
        // as they were before being joined.
        ApplyLineSpacing();

        groupStart = 0;
        end = 0;
        if (0 < lines.Count - 1)
            do
            {
                // last line on the same page
                if (end < lines.Count - 1)
                    do
                    {
                        if (source.GetPageNumber(lines[end].Block) != source.GetPageNumber(lines[end + 1].Block))
                            break;

                        end++;
                    }
                    while (end < lines.Count - 1);

                int current = groupStart + 1;
                if (current <= end)
                {
                    int previous = current - 1;
                    do
                    {
                        // Pairs whose tops are within 2 units count as one row and are not joined,
                        // except at the very last line of the list.
                        bool candidate = true;
                        if (current != lines.Count - 1)
                        {
                            double top = lines[current].Top;
                            candidate = Math.Abs((float)(top - lines[previous].Top)) > 2f;
                        }

                        if (candidate)
                        {
                            double currentTop = lines[current].Top;
                            double previousHeight = lines[previous].Height;
                            // Joins when the current line starts below the previous top plus
                            // height minus 1, e.g. top 100 and height 12 let a line at 112 join,
                            // and only if the joined box hits no other line of the block.
                            if (currentTop > lines[previous].Top + previousHeight - 1.0 && CanMergeWithPrevious(current))
                            {
                                MergeLineInto(previous, current);
                                lines.Compact();
                                // After a join the indexes step back, so the joined line is
                                // compared with the next one.
                                end--;
                                current--;
                                previous--;
                            }
                        }

                        current++;
                        previous++;
                    }
                    while (current <= end);
                }

                end++;
                groupStart = end;
            }
            while (end < lines.Count - 1);
    }

    /// <summary>
    /// set the indents of line starts relative to their lines
    /// </summary>
    private void NormalizeIndents()
    {
        // Every format's indent is set to -2 first, meaning not yet assigned, so the first line
        // start that uses a format sets it.
        int format = 0;
        if (0 < formatTable.GetCount())
            do
            {
                formatTable[format].Indent = -2;
                format++;
            }
            while (format < formatTable.GetCount());

        int lineIndex = 0;
        if (0 < lines.Count)
            do
            {
                int position = 0;
                if (0 < lines[lineIndex].Chars.Length)
                    do
                    {
                        int charIndex = lines[lineIndex].Chars[position];

                        if (position == 0 || position > 0 && chars[lines[lineIndex].Chars[position - 1]].EndOfLine)
                        {
                            double x = chars[charIndex].X;
                            // The indent is the start's distance from the line's Left times 20.
                            int indent = (int)((float)(x - lines[lineIndex].Left) * 20.0);

                            int index = chars[charIndex].FormatIndex;
                            if (index != -1)
                            {
                                // A later start with another indent gets a new format with flags
                                // 0; e.g. starts at X 80 and 90 in a line with Left 72 give 160
                                // and a new 360.
                                if (formatTable[index].Indent == -2)
                                    formatTable[index].Indent = indent;
                                else if (formatTable[index].Indent != indent)
                                    chars[charIndex].FormatIndex = formatTable.Add(indent, 0, 0, formatTable[index].SpaceBefore, formatTable[index].Tabs, 0);
                            }
                        }

                        position++;
                    }
                    while (position < lines[lineIndex].Chars.Length);

                lineIndex++;
            }
            while (lineIndex < lines.Count);
    }

    /// <summary>
    /// replace the format of the last formatted char of a line by one without spacing
    /// </summary>
    private void ResetLastFormat(int lineIndex)
    {
        // Only the last glyph of the line with a format is changed; the new format drops both
        // spacing values and keeps indent, right indent, tabs and flags.
        int position = lines[lineIndex].Chars.Length - 1;

        // find the last char with a format
        while (position >= 0 && chars[lines[lineIndex].Chars[position]].FormatIndex == -1)
            position--;

        if (position >= 0)
        {
            int charIndex = lines[lineIndex].Chars[position];
            if (charIndex != -1)
            {
                int format = chars[charIndex].FormatIndex;

                uint flags = formatTable[format].Flags;
                int[] tabs = formatTable[format].Tabs;
                int rightIndent = formatTable[format].RightIndent;
                int indent = formatTable[format].Indent;

                chars[charIndex].FormatIndex = formatTable.Add(indent, rightIndent, 0, 0, tabs, flags);
            }
        }
    }

    /// <summary>
    /// merge the second line into the first one
    /// </summary>
    private void MergeLineInto(int target, int source)
    {
        double left = lines[target].Left;
        // The line further right has its tabs moved, because the joined line takes the smaller
        // Left; e.g. target Left 90 and source 72 give a shift of 360, added to every non-zero tab
        // of the target.
        int shift = (int)((float)(left - lines[source].Left) * 20.0);
        if (shift != 0)
        {
            int shifted;
            if (shift > 0)
                shifted = target;
            else
                shifted = source;

            // move the tabs of the line further to the left
            int position = 0;
            if (0 < lines[shifted].Chars.Length)
                do
                {
                    Glyph glyph = chars[lines[shifted].Chars[position]];
                    int format = glyph.FormatIndex;

                    if (format != -1 && formatTable[format].Tabs != null)
                    {
                        // The tabs are cloned so other glyphs that share the old format keep their
                        // stops.
                        int[] tabs = (int[])formatTable[glyph.FormatIndex].Tabs.Clone();

                        int tab = 0;
                        do
                        {
                            if (tabs[tab] != 0)
                                tabs[tab] = Math.Abs(shift) + tabs[tab];

                            tab++;
                        }
                        while (tab < 28);

                        int spacing = formatTable[glyph.FormatIndex].SpaceBefore;
                        int indent = formatTable[glyph.FormatIndex].Indent;

                        glyph.FormatIndex = formatTable.Add(indent, 0, 0, spacing, tabs, 0);
                    }

                    position++;
                }
                while (position < lines[shifted].Chars.Length);
        }

        double sourceTop = lines[source].Top;
        double bottom = lines[source].Height + sourceTop;

        // The joined line reaches from the target's top to the source's bottom, and its left and
        // right edges cover both lines.
        lines[target].Height = (float)(bottom - lines[target].Top);

        float minLeft = Math.Min(lines[target].Left, lines[source].Left);

        double sourceWidth = lines[source].Width;
        double targetWidth = lines[target].Width;

        float right = Math.Max((float)(lines[target].Left + targetWidth), (float)(lines[source].Left + sourceWidth));
        lines[target].Width = right - minLeft;

        lines[target].Left = Math.Min(lines[target].Left, lines[source].Left);

        // storage structure
        LineList.Segment segment = new LineList.Segment();

        // A new segment marks where the source glyphs begin and keeps the source's tabular flag.
        segment.IsTabular = lines[source].Segments[0].IsTabular;
        segment.Start = lines[target].Chars.Length;

        lines[target].Segments.Add(segment);

        ConcatLineChars(target, source);
    }

    /// <summary>
    /// no vertical overlapping of the line with the other lines in the range
    /// </summary>
    private bool HasNoVerticalOverlap(int index, int from, int to)
    {
        int other = from;

        // Two lines overlap when each one's top is above the other's bottom; e.g. top 100 with
        // height 12 overlaps a line at 110.
        if (from < to)
            do
            {
                if (other != index)
                {
                    double top = lines[index].Top;
                    double otherHeight = lines[other].Height;

                    if (top < lines[other].Top + otherHeight)
                    {
                        double otherTop = lines[other].Top;
                        double height = lines[index].Height;
                        if (otherTop < lines[index].Top + height)
                            return false;
                    }
                }

                other++;
            }
            while (other < to);

        return true;
    }

    /// <summary>
    /// convert wide spaces to tabs
    /// </summary>
    private void ConvertWideSpacesToTabs()
    {
        int lineIndex = 0;
        if (0 < lines.Count)
            do
            {
                int position = 0;
                if (0 < lines[lineIndex].Chars.Length)
                    do
                    {
                        Glyph glyph = chars[lines[lineIndex].Chars[position]];

                        int format = glyph.FormatIndex;
                        if (format != -1)
                        {
                            int indent = formatTable[format].Indent;

                            float width = glyph.Width;
                            float lineWidth = lines[lineIndex].Width;

                            int rowWidth = (int)(lineWidth * 20.0);

                            // A glyph narrower than a quarter of the line, with an indent beyond
                            // three quarters of the line, is moved by a tab; e.g. a width of 8000
                            // needs indent over 6000 and glyph width under 2000.
                            if ((int)(width * 20.0) < rowWidth / 4)
                                if (indent > rowWidth * 3 / 4)
                                {
                                    // The old indent becomes the first tab stop and the old stops
                                    // move one place up, so the 28th stop is dropped.
                                    int[] tabs = new int[28];
                                    if (formatTable[glyph.FormatIndex].Tabs != null)
                                    {
                                        int tab = 0;
                                        do
                                        {
                                            tabs[tab + 1] = formatTable[glyph.FormatIndex].Tabs[tab];

                                            tab++;
                                        }
                                        while (tab < 27);
                                    }

                                    // first tab is the remaining indent in twips
                                    tabs[0] = indent;

                                    int spacing = formatTable[glyph.FormatIndex].SpaceBefore;

                                    int newFormat = formatTable.Add(0, 0, 0, spacing, tabs, 0);
                                    chars[lines[lineIndex].Chars[position]].FormatIndex = newFormat;

                                    // convert whitespace to tab
                                    int charIndex = lines[lineIndex].Chars[position];
                                    // The tab glyph is copied after the new format was set, so it
                                    // carries that format, and the original glyph loses its own.
                                    Glyph tabGlyph = new Glyph(chars[charIndex]);
                                    tabGlyph.Char = '\t';

                                    tabGlyph.EndOfLine = false; // no new eol
                                    chars[charIndex].FormatIndex = -1; // no old format

                                    // The tab glyph goes to the end of chars and is linked to the
                                    // line through InsertChar.
                                    chars.Add(tabGlyph);

                                    lines.InsertChar(lineIndex, chars.Count - 1, position - 1);
                                }
                        }

                        position++;
                    }
                    while (position < lines[lineIndex].Chars.Length);

                lineIndex++;
            }
            while (lineIndex < lines.Count);
    }

    /// <summary>
    /// the joined box of the line and the one before does not overlap other lines of the same block
    /// </summary>
    private bool CanMergeWithPrevious(int index)
    {
        int previous = index - 1;

        float height = lines[previous].Height;
        float width = lines[previous].Width;
        float top = lines[previous].Top;
        float left = lines[previous].Left;

        // Rectangles in twentieths; IntersectsWith is strict, so other lines that only touch the
        // joined box don't block the join.
        Rectangle previousRect = new Rectangle((int)(left * 20.0), (int)(top * 20.0), (int)(width * 20.0), (int)(height * 20.0));

        height = lines[index].Height;
        width = lines[index].Width;
        top = lines[index].Top;
        left = lines[index].Left;

        Rectangle currentRect = new Rectangle((int)(left * 20.0), (int)(top * 20.0), (int)(width * 20.0), (int)(height * 20.0));
        Rectangle combined = Rectangle.Union(previousRect, currentRect);

        int other = 0;
        if (0 < lines.Count)
            do
            {
                if (other != index && other != previous)
                {
                    // Only lines in the same block as the current line can block the join.
                    if (lines[index].Block == lines[other].Block) // same block
                    {
                        float otherHeight = lines[other].Height;
                        float otherWidth = lines[other].Width;
                        float otherTop = lines[other].Top;
                        float otherLeft = lines[other].Left;

                        Rectangle otherRect = new Rectangle((int)(otherLeft * 20.0), (int)(otherTop * 20.0), (int)(otherWidth * 20.0), (int)(otherHeight * 20.0));

                        if (otherRect.IntersectsWith(combined))
                            return false;
                    }
                }

                other++;
            }
            while (other < lines.Count);

        return true;
    }

    /// <summary>
    /// append the chars of the second line to the first one
    /// </summary>
    private void ConcatLineChars(int target, int source)
    {
        int[] joined;

        int targetLength = lines[target].Chars.Length;
        int sourceLength = lines[source].Chars.Length;

        // The target's glyphs come first, then the source's; the source slot is set to null, so
        // callers must call Compact.
        joined = new int[sourceLength + targetLength];
        Array.Copy(lines[target].Chars, 0, joined, 0, targetLength);
        Array.Copy(lines[source].Chars, 0, joined, targetLength, sourceLength);

        lines[target].Chars = joined;
        lines[source] = null;
    }

    /// <summary>
    /// check that the gaps between the words are free of words of the other line
    /// </summary>
    private bool GapsClearOf(Span[] spans, int count, Span[] others, int otherCount)
    {
        // Both lines need at least three words; for each gap between following words of this line,
        // its middle must not fall inside any word of the other line.
        if (otherCount > 2 && count > 2)
        {
            int index = 1;

            do
            {
                Span before = spans[index - 1];
                // E.g. words from 10 to 30 and from 40 to 60 give a middle of 35, so a word of the
                // other line running from 32 to 50 makes the result false.
                float middle = (float)((spans[index].Start + ((double)before.Length + (double)before.Start)) * 0.5);

                int other = 0;
                if (0 < otherCount)
                    do
                    {
                        Span span = others[other];
                        float start = span.Start;

                        if (start < middle && (double)span.Length + (double)start > middle)
                            return false;

                        other++;
                    }
                    while (other < otherCount);

                index++;
            }
            while (index < count);

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// more than half of the words start where words of the other line start
    /// </summary>
    private bool SharesColumns(Span[] spans, int count, Span[] others, int otherCount)
    {
        int matches = 0;

        // Counts the words of this line that start within 1 unit of any word of the other line;
        // e.g. 4 and 5 words with 3 matches give 3 > 2, so true.
        if (otherCount >= 2 && count >= 2)
        {
            int index = 0;
            do
            {
                int other = 0;
                do
                {
                    if (Math.Abs(spans[index].Start - others[other].Start) < 1f)
                    {
                        matches++;
                        break;
                    }

                    other++;
                }
                while (other < otherCount);

                index++;
            }
            while (index < count);

            return matches > Math.Max(count, otherCount) / 2;
        }
        else
            return false;
    }

    /// <summary>
    /// more than half of the words start where words of the other line start, the other line may be short
    /// </summary>
    private bool AlignsWith(Span[] spans, int count, Span[] others, int otherCount)
    {
        int matches = 0;

        // Unlike SharesColumns, the other line may have any number of words; with none, nothing
        // matches and the result is false.
        if (count < 2)
            return false;

        int index = 0;
        do
        {
            int other = 0;
            if (0 < otherCount)
                do
                {
                    if (Math.Abs(spans[index].Start - others[other].Start) < 1f)
                    {
                        matches++;
                        break;
                    }

                    other++;
                }
                while (other < otherCount);

            index++;
        }
        while (index < count);

        return matches > Math.Max(count, otherCount) / 2;
    }

    #endregion

    /// <summary>
    /// A word on a line: Start is the X of its first glyph, and Length is the summed width of its
    /// glyphs, including spaces after it.
    /// </summary>
    private class Span
    {
        public float Start;
        public float Length;
    }
}
