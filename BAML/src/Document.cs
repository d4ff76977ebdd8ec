using System;
using System.Collections.Generic;
using System.Text;
using UglyToad.PdfPig.Core;

/// <summary>
/// What the caller read from the PDF besides the chars: its text blocks and its pages as sections.
/// </summary>
internal class DocumentSource
{
    internal TextBlock[] Blocks;
    // One section per page, in page order.
    internal TextBlock[] Sections;
    // Bookmarks saved by LayoutContext.Commit.
    internal List<Bookmark> Bookmarks = new List<Bookmark>();

    /// <summary>
    /// the 1-based page of a block
    /// </summary>
    internal int GetPageNumber(int block)
    {
        return Blocks[block].Page;
    }
}

/// <summary>
/// A text block or a section of the document. Bounds are in twips.
/// </summary>
internal class TextBlock
{
    // The page rectangle(s) that the block covers.
    internal PageRectList PageAreas = new PageRectList();
    // The text rectangle(s) inside the margins.
    internal PageRectList Margins = new PageRectList();
    // Offsets of the text from the margins, in twips.
    internal int OffsetX;
    internal int OffsetY;
    internal int Width;
    internal int Height;
    // 1-based page number.
    internal int Page;
    // Number of text columns; 0 or 1 = one column.
    internal int Columns;
}

/// <summary>
/// A rectangle on a page, in twips (fields: in PDF units for form fields).
/// </summary>
internal class PageRect
{
    internal int Left;
    internal int Top;
    internal int Right;
    internal int Bottom;

    internal PageRect(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
}

internal class PageRectList : List<PageRect>
{
    /// <summary>
    /// true when the lists differ in count or in any rectangle
    /// </summary>
    internal bool DiffersFrom(PageRectList other)
    {
        if (Count != other.Count)
            return true;

        for (int index = 0; index < Count; index++)
        {
            PageRect rect = this[index];
            PageRect otherRect = other[index];
            if (rect.Left != otherRect.Left || rect.Top != otherRect.Top || rect.Right != otherRect.Right || rect.Bottom != otherRect.Bottom)
                return true;
        }

        return false;
    }

    /// <summary>
    /// true when one of the rectangles holds the point
    /// </summary>
    internal bool Contains(float x, float y)
    {
        return DistanceTo(x, y) == 0f;
    }

    /// <summary>
    /// the distance from the point to the nearest rectangle, 0 inside one
    /// </summary>
    internal float DistanceTo(float x, float y)
    {
        float nearest = float.MaxValue;
        foreach (PageRect rect in this)
        {
            float dx = Math.Max(0f, Math.Max(rect.Left - x, x - rect.Right));
            float dy = Math.Max(0f, Math.Max(rect.Top - y, y - rect.Bottom));
            nearest = Math.Min(nearest, (float)Math.Sqrt(dx * dx + dy * dy));
        }

        return nearest;
    }
}

/// <summary>
/// The PDF trailer entries that the XML export writes.
/// </summary>
internal class PdfTrailer
{
    internal int Root;
    internal int Prev;
    internal int Size;
    // The raw ID array, such as [<0A1B><2C3D>].
    internal string Id;
    internal int EncryptionObject;
}

/// <summary>
/// An AcroForm field. Type and Value are raw PDF names or strings.
/// </summary>
internal class FormField
{
    internal string Name;
    internal string AlternateName;
    internal string Type;
    internal string Value;
    internal List<string> Options;
    internal int Flags;
    internal PageRect Rect;
}

/// <summary>
/// Decodes PDF names and strings.
/// </summary>
internal static class PdfStrings
{
    /// <summary>
    /// the first string of a trailer ID array as upper-case hex
    /// </summary>
    internal static string FormatId(string id)
    {
        int start = id == null ? -1 : id.IndexOfAny(new[] { '<', '(' });
        if (start == -1)
            return "";

        StringBuilder hex = new StringBuilder();
        foreach (byte value in DecodeBytes(id.Substring(start)))
            hex.Append(value.ToString("X2"));

        return hex.ToString();
    }

    /// <summary>
    /// turn a PDF name (/Ch), literal string ((...)) or hex string (&lt;...&gt;) into text; anything
    /// else is returned as it is
    /// </summary>
    internal static string Decode(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        if (value[0] == '/')
        {
            List<byte> name = new List<byte>();
            for (int index = 1; index < value.Length; index++)
            {
                // #xx is a byte in hex
                if (value[index] == '#' && index + 2 < value.Length)
                {
                    name.Add(Convert.ToByte(value.Substring(index + 1, 2), 16));
                    index += 2;
                }
                else
                    name.Add((byte)value[index]);
            }

            return Encoding.UTF8.GetString(name.ToArray());
        }

        if (value[0] != '(' && value[0] != '<')
            return value;

        byte[] bytes = DecodeBytes(value);
        // A string with a byte order mark is UTF-16BE, any other is PDFDocEncoding.
        if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
            return Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);

        string text;
        return PdfDocEncoding.TryConvertBytesToString(bytes, out text) ? text : Encoding.GetEncoding(28591).GetString(bytes);
    }

    /// <summary>
    /// the bytes of the literal or hex string that starts the value
    /// </summary>
    private static byte[] DecodeBytes(string value)
    {
        List<byte> bytes = new List<byte>();
        if (value[0] == '<')
        {
            StringBuilder digits = new StringBuilder();
            for (int index = 1; index < value.Length && value[index] != '>'; index++)
            {
                if (Uri.IsHexDigit(value[index]))
                    digits.Append(value[index]);
            }

            // An odd count of digits is completed with 0.
            if (digits.Length % 2 == 1)
                digits.Append('0');

            for (int index = 0; index < digits.Length; index += 2)
                bytes.Add(Convert.ToByte(digits.ToString(index, 2), 16));

            return bytes.ToArray();
        }

        int depth = 0;
        for (int index = 1; index < value.Length; index++)
        {
            char character = value[index];
            if (character == '(')
                depth++;
            else if (character == ')' && depth-- == 0)
                break;

            if (character != '\\' || index + 1 == value.Length)
            {
                bytes.Add((byte)character);
                continue;
            }

            character = value[++index];
            int escape = "nrtbf".IndexOf(character);
            if (escape != -1)
                bytes.Add((byte)"\n\r\t\b\f"[escape]);
            else if (character >= '0' && character <= '7')
            {
                // up to three octal digits
                int code = 0;
                int digits = 0;
                while (digits < 3 && index < value.Length && value[index] >= '0' && value[index] <= '7')
                {
                    code = code * 8 + (value[index] - '0');
                    index++;
                    digits++;
                }

                index--;
                bytes.Add((byte)code);
            }
            else if (character == '\r' || character == '\n')
            {
                // a backslash at the end of a line continues the string
                if (character == '\r' && index + 1 < value.Length && value[index + 1] == '\n')
                    index++;
            }
            else
                bytes.Add((byte)character);
        }

        return bytes.ToArray();
    }
}
