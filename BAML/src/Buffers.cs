using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Paragraph formats; an index into the table is a glyph's FormatIndex.
/// </summary>
internal class FormatTable
{
    /// <summary>
    /// Indents, spacing and tabs are in twips. Flags: 0xC000 justified, 0x10 page break before.
    /// </summary>
    internal class Format
    {
        internal int Indent;
        internal int RightIndent;
        internal int SpaceAfter;
        internal int SpaceBefore;
        // 28 tab positions, 0 = unused; or null.
        internal int[] Tabs;
        internal uint Flags;
    }

    private readonly List<Format> formats = new List<Format>();

    internal Format this[int index]
    {
        get { return formats[index]; }
    }

    /// <summary>
    /// add a format and return its index
    /// </summary>
    internal int Add(int indent, int rightIndent, int spaceAfter, int spaceBefore, int[] tabs, uint flags)
    {
        formats.Add(new Format { Indent = indent, RightIndent = rightIndent, SpaceAfter = spaceAfter, SpaceBefore = spaceBefore, Tabs = tabs, Flags = flags });
        return formats.Count - 1;
    }

    internal int GetCount()
    {
        return formats.Count;
    }
}

/// <summary>
/// The cells of a table row.
/// </summary>
internal class CellList
{
    internal class Cell
    {
        internal const int MergeFirst = 1;
        internal const int MergeContinued = 2;

        // 1-based position of the cell's first char in the row, later in the box.
        internal ushort Number;
        internal int Length;
        // Index into a FontTable.
        internal uint FontIndex;
        // Left and right edges of the cell's shape in twips.
        internal int Left;
        internal int Right;
        // 0, or the first or a continued part of a merged cell.
        internal int Merge;
    }

    internal Cell[] Items = new Cell[0];

    /// <summary>
    /// move every cell by the offset
    /// </summary>
    internal void Shift(int offset)
    {
        foreach (Cell cell in Items)
            cell.Number = (ushort)(cell.Number + offset);
    }
}

/// <summary>
/// The table rows of the converter or of one box.
/// </summary>
internal class RunTable
{
    internal class Entry
    {
        // Index of the row's line.
        internal int Line;
        // Top of the row's cells on the page in twips.
        internal int Top;
        internal bool Completed;
        internal CellList Cells = new CellList();

        /// <summary>
        /// copy of the entry with copies of its cells
        /// </summary>
        internal Entry Clone()
        {
            Entry entry = new Entry { Line = Line, Top = Top, Completed = Completed };
            entry.Cells.Items = Array.ConvertAll(Cells.Items, cell => new CellList.Cell { Number = cell.Number, Length = cell.Length, FontIndex = cell.FontIndex, Left = cell.Left, Right = cell.Right, Merge = cell.Merge });
            return entry;
        }
    }

    internal Entry[] Entries = new Entry[0];

    internal void Add(Entry entry)
    {
        Array.Resize(ref Entries, Entries.Length + 1);
        Entries[Entries.Length - 1] = entry;
    }
}

/// <summary>
/// The fonts of the converter or of one box; cells refer to them by index.
/// </summary>
internal class FontTable
{
    internal class Font
    {
        internal string Name;
        internal int Ref;
        // 1-based
        internal int Page;
        // points
        internal float Size;
    }

    internal Font[] Fonts = new Font[0];

    /// <summary>
    /// add the font unless an equal one is held, and return its index
    /// </summary>
    internal int Add(Font font)
    {
        int index = Array.FindIndex(Fonts, held => held.Name == font.Name && held.Ref == font.Ref && held.Page == font.Page && held.Size == font.Size);
        if (index != -1)
            return index;

        Array.Resize(ref Fonts, Fonts.Length + 1);
        Fonts[Fonts.Length - 1] = font;
        return Fonts.Length - 1;
    }
}

/// <summary>
/// The char formats of one box, one per char in offset order.
/// </summary>
internal class CharFormatList
{
    internal class CharFormat
    {
        // 0-based offset of the char in the box text.
        internal int Offset;
        internal int Page;
        internal int FontRef;
        // points
        internal float Size;
        internal string FontName;
        internal int Color;
        internal int Attributes;
        // twips
        internal int VerticalShift;
        internal int Decoration;
    }

    internal readonly List<CharFormat> Items = new List<CharFormat>();

    internal void Add(int offset, int page, int fontRef, float size, string fontName, int color, int attributes, int verticalShift, int decoration)
    {
        Items.Add(new CharFormat { Offset = offset, Page = page, FontRef = fontRef, Size = size, FontName = fontName, Color = color, Attributes = attributes, VerticalShift = verticalShift, Decoration = decoration });
    }
}

/// <summary>
/// 1-based positions in a box where a section's paragraphs start.
/// </summary>
internal class ParagraphStartList
{
    internal readonly List<int> Items = new List<int>();

    internal void Add(int start)
    {
        Items.Add(start);
    }
}

/// <summary>
/// The paragraph formats of one box in order, as indexes into its FormatTable.
/// </summary>
internal class FormatRefList
{
    internal readonly List<int> Items = new List<int>();

    internal void Add(int formatIndex)
    {
        Items.Add(formatIndex);
    }
}

/// <summary>
/// The text boxes handed to the renderer. Index i of each array belongs to box i.
/// </summary>
internal class LineBuffer
{
    internal StringBuilder[] Texts;
    internal CharFormatList[] CharFormats;
    // The section that opened each box; -1 outside sections.
    internal int[] Targets;
    internal RunTable[] Runs;
    internal FontTable[] Fonts;
    internal ParagraphStartList[] ParagraphStarts;
    internal FormatTable[] ParagraphFormats;
    internal FormatRefList[] ParagraphFormatRefs;

    internal LineBuffer()
    {
        Clear();
    }

    /// <summary>
    /// drop all boxes
    /// </summary>
    internal void Clear()
    {
        Texts = new StringBuilder[0];
        CharFormats = new CharFormatList[0];
        Targets = new int[0];
        Runs = new RunTable[0];
        Fonts = new FontTable[0];
        ParagraphStarts = new ParagraphStartList[0];
        ParagraphFormats = new FormatTable[0];
        ParagraphFormatRefs = new FormatRefList[0];
    }
}

/// <summary>
/// The row that AppendChar fills and the 0-based index of the char in it.
/// </summary>
internal static class Module
{
    internal static int CurrentRow;
    internal static int CharIndex;
}
