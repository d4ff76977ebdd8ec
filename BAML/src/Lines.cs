using System;
using System.Collections.Generic;

/// <summary>
/// The chars of one detected line, with its block and bounds in points.
/// </summary>
internal class LineGroup
{
    internal int[] Chars;
    // Index into the source's blocks; -1 = no block holds the line.
    internal int Block = -1;
    internal int Order;
    internal float Bottom;
    internal float Left;
    internal float Height;
    internal bool IsDuplicate;
    internal bool IsMisaligned;
    internal bool IsShifted;
}

/// <summary>
/// The line groups of a char list, in char order.
/// </summary>
internal class LineGroupList : List<LineGroup>
{
    private TextBlock[] blocks;

    /// <summary>
    /// make one group per line, each ending at a char with EndOfLine
    /// </summary>
    internal void Build(CharList chars)
    {
        Clear();
        List<int> line = new List<int>();
        for (int index = 0; index < chars.Count; index++)
        {
            line.Add(index);
            if (chars[index].EndOfLine || index == chars.Count - 1)
            {
                Add(new LineGroup { Chars = line.ToArray() });
                line.Clear();
            }
        }
    }

    /// <summary>
    /// set the bounds of each group and assign it to the block whose page areas hold it
    /// </summary>
    internal void Group(CharList chars, TextBlock[] blocks)
    {
        this.blocks = blocks;
        foreach (LineGroup group in this)
        {
            group.Left = float.MaxValue;
            foreach (int index in group.Chars)
            {
                group.Left = Math.Min(group.Left, chars[index].X);
                group.Bottom = Math.Max(group.Bottom, chars[index].Y);
                group.Height = Math.Max(group.Height, chars[index].Size);
            }

            int page = chars[group.Chars[0]].Page;
            for (int block = 0; block < blocks.Length && group.Block == -1; block++)
            {
                if (blocks[block].Page == page && blocks[block].PageAreas.Contains(group.Left * 20f, group.Bottom * 20f))
                    group.Block = block;
            }
        }
    }

    /// <summary>
    /// box placement correction: a group that no block holds goes to the nearest block of its page
    /// </summary>
    internal void Adjust(CharList chars)
    {
        foreach (LineGroup group in this)
        {
            if (group.Block != -1)
                continue;

            int page = chars[group.Chars[0]].Page;
            float nearest = float.MaxValue;
            for (int block = 0; block < blocks.Length; block++)
            {
                float distance = blocks[block].PageAreas.DistanceTo(group.Left * 20f, group.Bottom * 20f);
                if (blocks[block].Page == page && distance < nearest)
                {
                    nearest = distance;
                    group.Block = block;
                }
            }

            // A page without blocks keeps the text in the first block.
            if (group.Block == -1)
                group.Block = 0;
        }
    }
}

/// <summary>
/// The lines that the layout export places, each with its chars and bounds in points.
/// </summary>
internal class LineList : List<LineList.Line>
{
    /// <summary>
    /// A part of a line that was joined from another line; Start is its first position in Chars.
    /// </summary>
    internal class Segment
    {
        internal bool IsTabular;
        internal int Start;
    }

    internal class Line
    {
        internal int[] Chars;
        internal int Block;
        internal float Left;
        internal float Top;
        internal float Width;
        internal float Height;
        internal List<Segment> Segments;
    }

    /// <summary>
    /// add a line with its first segment
    /// </summary>
    internal void AddLine(float left, float top, float width, float height, int block, bool tabular)
    {
        Line line = new Line { Left = left, Top = top, Width = width, Height = height, Block = block, Chars = new int[0] };
        line.Segments = new List<Segment> { new Segment { IsTabular = tabular, Start = 0 } };
        Add(line);
    }

    /// <summary>
    /// set the chars of the last line added
    /// </summary>
    internal void SetChars(int[] chars)
    {
        this[Count - 1].Chars = chars;
    }

    /// <summary>
    /// set the height of the last line added
    /// </summary>
    internal void SetHeight(float height)
    {
        this[Count - 1].Height = height;
    }

    /// <summary>
    /// insert the char into the line after the given position (-1 inserts at the start)
    /// </summary>
    internal void InsertChar(int lineIndex, int charIndex, int afterPosition)
    {
        List<int> chars = new List<int>(this[lineIndex].Chars);
        chars.Insert(afterPosition + 1, charIndex);
        this[lineIndex].Chars = chars.ToArray();
    }

    internal void Swap(int first, int second)
    {
        Line line = this[first];
        this[first] = this[second];
        this[second] = line;
    }

    /// <summary>
    /// drop null entries in place, keeping the order
    /// </summary>
    internal void Compact()
    {
        RemoveAll(line => line == null);
    }
}
