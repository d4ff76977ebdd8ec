using System.Collections.Generic;

/// <summary>
/// One character taken from a PDF page, with its position, font and paragraph format.
/// </summary>
internal class Glyph
{
    /// <summary>
    /// Attribute bit of hidden text. Table lines made of hidden text are removed by the layout.
    /// </summary>
    internal const int HiddenAttribute = 0x20000000;

    internal char Char;
    // Position and sizes are in points; Y grows down the page and is the baseline.
    internal float X;
    internal float Y;
    internal float Width;
    internal float Size;
    // 1-based page number.
    internal int Page;
    // Index into the converter's FormatTable; -1 = no paragraph format.
    internal int FormatIndex = -1;
    internal bool EndOfLine;
    // Offset from the base row in twips; positive is raised.
    internal int VerticalShift;
    internal string FontName;
    // Object number of the font; 0 = unknown.
    internal int FontRef;
    internal int Attributes;
    // RGB as 0xRRGGBB.
    internal int Color;
    internal int Decoration;

    internal Glyph()
    {
    }

    /// <summary>
    /// copy constructor
    /// </summary>
    internal Glyph(Glyph source)
    {
        Char = source.Char;
        X = source.X;
        Y = source.Y;
        Width = source.Width;
        Size = source.Size;
        Page = source.Page;
        FormatIndex = source.FormatIndex;
        EndOfLine = source.EndOfLine;
        VerticalShift = source.VerticalShift;
        FontName = source.FontName;
        FontRef = source.FontRef;
        Attributes = source.Attributes;
        Color = source.Color;
        Decoration = source.Decoration;
    }
}

/// <summary>
/// The glyphs of a document in reading order. Slots may be set to null and dropped by Compact.
/// </summary>
internal class CharList : List<Glyph>
{
    /// <summary>
    /// drop null entries in place, keeping the order
    /// </summary>
    internal void Compact()
    {
        RemoveAll(glyph => glyph == null);
    }
}
