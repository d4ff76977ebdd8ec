using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A rectangle drawn on a page, such as a table cell, in twips.
/// </summary>
internal class Shape
{
    // 1-based page number.
    internal int Page;
    internal int Left;
    internal int Top;
    internal int Right;
    internal int Bottom;
}

internal class ShapeList : List<Shape>
{
    /// <summary>
    /// the shape on the page with a left or right edge inside the box from x1 to x2 (or x3) and
    /// from y2 to y1, or null
    /// </summary>
    internal object FindAt(int page, int x1, int x2, int y1, int y2, int x3)
    {
        int left = Math.Min(Math.Min(x1, x2), x3);
        int right = Math.Max(Math.Max(x1, x2), x3);
        int top = Math.Min(y1, y2);
        int bottom = Math.Max(y1, y2);

        return Find(shape => shape.Page == page && shape.Top <= bottom && shape.Bottom >= top
            && (shape.Left >= left && shape.Left <= right || shape.Right >= left && shape.Right <= right));
    }

    /// <summary>
    /// the smallest shape on the page that holds the point, or null
    /// </summary>
    internal Shape Holding(int page, float x, float y)
    {
        return this.Where(shape => shape.Page == page && shape.Left <= x && x <= shape.Right && shape.Top <= y && y <= shape.Bottom)
            .OrderBy(shape => (long)(shape.Right - shape.Left) * (shape.Bottom - shape.Top)).FirstOrDefault();
    }
}

/// <summary>
/// The caller's view of what the PDF shows besides text: the shapes and the text columns of each
/// page. It also collects the bookmarks that the layout finds.
/// </summary>
internal class LayoutContext
{
    internal ShapeList Shapes = new ShapeList();
    // Text columns by 1-based page; a page that is missing has one column.
    internal Dictionary<int, int> Columns = new Dictionary<int, int>();
    internal List<Bookmark> Bookmarks = new List<Bookmark>();

    /// <summary>
    /// save the bookmarks found into the source
    /// </summary>
    internal void Commit(DocumentSource source)
    {
        source.Bookmarks.AddRange(Bookmarks);
        Bookmarks.Clear();
    }

    internal Dictionary<int, int> GetColumns()
    {
        return Columns;
    }

    internal ShapeList GetShapes()
    {
        return Shapes;
    }
}

internal class ColumnLayout
{
    /// <summary>
    /// set each section's columns and hand the saved bookmarks to the page options
    /// </summary>
    internal void Apply(DocumentSource source, Dictionary<int, int> columns, PageOptions pageOptions)
    {
        for (int section = 0; section < source.Sections.Length; section++)
        {
            int count;
            if (columns.TryGetValue(section + 1, out count))
                source.Sections[section].Columns = count;
        }

        pageOptions.Bookmarks.AddRange(source.Bookmarks);
    }
}

/// <summary>
/// Finds the table rows: parts of a line between line ends whose chars lie in two or more shapes
/// side by side.
/// </summary>
internal class LayoutPass
{
    /// <summary>
    /// A cell of a row: its shape and its chars, from the 0-based position Start in the line.
    /// </summary>
    internal class RowCell
    {
        internal Shape Shape;
        internal int Start;
        internal int Length;
    }

    internal class Row
    {
        internal int Line;
        internal List<RowCell> Cells = new List<RowCell>();
    }

    internal readonly List<Row> Rows = new List<Row>();
    internal readonly CharList Chars;
    private readonly LineList lines;
    private readonly LayoutContext context;

    internal LayoutPass(LineList lines, CharList chars, FormatTable formats, LayoutContext context, RunTable runs, FontTable fonts)
    {
        this.lines = lines;
        Chars = chars;
        this.context = context;
    }

    internal void Run()
    {
        Rows.Clear();
        for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
        {
            int[] indexes = lines[lineIndex].Chars;
            Row row = new Row { Line = lineIndex };
            for (int position = 0; position < indexes.Length; position++)
            {
                Glyph glyph = Chars[indexes[position]];
                // the middle of the glyph, in twips
                Shape shape = glyph.Char == ' ' || glyph.Char == '\t' ? null
                    : context.GetShapes().Holding(glyph.Page, (glyph.X + glyph.Width / 2f) * 20f, (glyph.Y - glyph.Size / 2f) * 20f);
                RowCell last = row.Cells.LastOrDefault();
                if (shape != null && last != null && last.Shape == shape)
                    last.Length = position - last.Start + 1;
                else if (shape != null && (last == null || shape.Left >= last.Shape.Right - 20))
                    row.Cells.Add(new RowCell { Shape = shape, Start = position, Length = 1 });

                if (glyph.EndOfLine || position == indexes.Length - 1)
                {
                    if (row.Cells.Count > 1)
                        Rows.Add(row);

                    row = new Row { Line = lineIndex };
                }
            }
        }
    }
}

/// <summary>
/// Places bookmarks and tables of the laid-out export.
/// </summary>
internal class LinePlacer
{
    // The number of lines (or line groups) that targets may point at.
    private int lineCount;
    // The index of the first char of each line group.
    private int[] groupStarts;

    /// <summary>
    /// find the table-of-contents entries, lines of dot leaders that end in a page number, and the
    /// heading each one names on that page; the heading's group goes to targets and a bookmark
    /// for it to the context
    /// </summary>
    internal void CreateBookmarks(LayoutContext context, List<int> targets, CharList chars, LineGroupList groups)
    {
        lineCount = groups.Count;
        groupStarts = groups.Select(group => group.Chars[0]).ToArray();
        string[] texts = groups.Select(group => new string(group.Chars.Select(index => chars[index].Char).ToArray())).ToArray();
        for (int entry = 0; entry < groups.Count; entry++)
        {
            string text = texts[entry];
            string number = new string(text.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (text.Count(character => character == '.') <= 20 || number.Length == 0)
                continue;

            int page = int.Parse(number);
            string title = text.Substring(0, text.IndexOf("..", StringComparison.Ordinal)).Trim();
            for (int heading = 0; heading < groups.Count; heading++)
            {
                LineGroup group = groups[heading];
                if (heading != entry && chars[group.Chars[0]].Page == page && texts[heading].Trim() == title)
                {
                    targets.Add(heading);
                    context.Bookmarks.Add(new Bookmark { Section = page, X = (int)(group.Left * 20f), Y = (int)((group.Bottom - group.Height) * 20f) });
                    break;
                }
            }
        }
    }

    /// <summary>
    /// drop targets that repeat or no longer point at a line
    /// </summary>
    internal void CleanupTargets(LayoutContext context, List<int> targets)
    {
        List<int> kept = targets.Where(target => target >= 0 && target < lineCount).Distinct().ToList();
        targets.Clear();
        targets.AddRange(kept);
    }

    /// <summary>
    /// add a run entry for each table row that holds no heading of a target, one cell per cell;
    /// the targets, which name line groups up to here, then name the lines that hold the groups'
    /// first chars
    /// </summary>
    internal void PlaceTables(LayoutContext context, LayoutPass pass, List<int> targets, RunTable runs, LineList lines, FontTable fonts)
    {
        CharList chars = pass.Chars;
        List<int> headings = targets.Select(target => groupStarts[target]).ToList();
        for (int index = 0; index < targets.Count; index++)
            targets[index] = lines.FindIndex(line => line.Chars.Contains(headings[index]));

        lineCount = lines.Count;
        foreach (LayoutPass.Row row in pass.Rows)
        {
            LayoutPass.RowCell first = row.Cells[0];
            LayoutPass.RowCell last = row.Cells[row.Cells.Count - 1];
            if (lines[row.Line].Chars.Skip(first.Start).Take(last.Start + last.Length - first.Start).Any(headings.Contains))
                continue;

            RunTable.Entry entry = new RunTable.Entry { Line = row.Line, Top = row.Cells.Min(cell => cell.Shape.Top) };
            entry.Cells.Items = row.Cells.Select(cell =>
            {
                Glyph glyph = chars[lines[row.Line].Chars[cell.Start]];
                FontTable.Font font = new FontTable.Font { Name = glyph.FontName, Ref = glyph.FontRef, Page = glyph.Page, Size = glyph.Size };
                return new CellList.Cell { Number = (ushort)(cell.Start + 1), Length = cell.Length, FontIndex = (uint)fonts.Add(font), Left = cell.Shape.Left, Right = cell.Shape.Right };
            }).ToArray();
            runs.Add(entry);
        }
    }

    /// <summary>
    /// a cell whose shape spans two or more cells of the other rows of its table becomes a merged
    /// cell: itself up to the first of those cells' right edges, then continuation cells
    /// </summary>
    internal void MergeCells(LayoutContext context, LayoutPass pass, RunTable runs, LineList lines, FontTable fonts)
    {
        foreach (RunTable.Entry entry in runs.Entries)
        {
            // The other rows of the table: rows on the same page.
            int page = pass.Chars[lines[entry.Line].Chars[0]].Page;
            List<int> edges = runs.Entries.Where(other => other != entry && pass.Chars[lines[other.Line].Chars[0]].Page == page)
                .SelectMany(other => other.Cells.Items.Select(cell => cell.Right)).Distinct().OrderBy(edge => edge).ToList();

            List<CellList.Cell> cells = new List<CellList.Cell>();
            foreach (CellList.Cell cell in entry.Cells.Items)
            {
                List<int> spanned = edges.Where(edge => edge > cell.Left && edge <= cell.Right).ToList();
                cells.Add(cell);
                if (spanned.Count < 2)
                    continue;

                int right = cell.Right;
                cell.Right = spanned[0];
                cell.Merge = CellList.Cell.MergeFirst;
                foreach (int edge in spanned.Skip(1))
                    cells.Add(new CellList.Cell { Number = (ushort)(cell.Number + cell.Length), FontIndex = cell.FontIndex, Left = cell.Right, Right = edge, Merge = CellList.Cell.MergeContinued });

                cells[cells.Count - 1].Right = right;
            }

            entry.Cells.Items = cells.ToArray();
        }
    }

    /// <summary>
    /// remove the table rows whose chars are all hidden, with their entries: a row's chars run
    /// from the line end before it to its own line end, and a line that loses all its chars goes;
    /// later cells, entries and targets move up
    /// </summary>
    internal void RemoveHiddenLines(LayoutContext context, LayoutPass pass, List<int> targets, RunTable runs, LineList lines)
    {
        CharList chars = pass.Chars;
        foreach (RunTable.Entry hidden in runs.Entries.OrderByDescending(entry => entry.Line).ThenByDescending(entry => entry.Cells.Items[0].Number).ToList())
        {
            int line = hidden.Line;
            List<int> lineChars = lines[line].Chars.ToList();
            int start = hidden.Cells.Items[0].Number - 1;
            while (start > 0 && !chars[lineChars[start - 1]].EndOfLine)
                start--;

            int end = start;
            while (end < lineChars.Count - 1 && !chars[lineChars[end]].EndOfLine)
                end++;

            if (!lineChars.Skip(start).Take(end - start + 1).All(index => (chars[index].Attributes & Glyph.HiddenAttribute) != 0))
                continue;

            lineChars.RemoveRange(start, end - start + 1);
            lines[line].Chars = lineChars.ToArray();
            runs.Entries = runs.Entries.Where(entry => entry != hidden).ToArray();
            foreach (RunTable.Entry entry in runs.Entries.Where(entry => entry.Line == line && entry.Cells.Items[0].Number > start))
                entry.Cells.Shift(start - end - 1);

            if (lineChars.Count > 0)
                continue;

            lines.RemoveAt(line);
            foreach (RunTable.Entry entry in runs.Entries.Where(entry => entry.Line > line))
                entry.Line--;

            for (int index = 0; index < targets.Count; index++)
            {
                if (targets[index] > line)
                    targets[index]--;
                else if (targets[index] == line)
                    targets[index] = -1;
            }
        }

        lineCount = lines.Count;
    }
}
