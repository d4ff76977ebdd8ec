using System.Collections.Generic;

/// <summary>
/// The caller's view of what the PDF shows besides text: shapes and text columns of each page.
/// </summary>
internal class LayoutContext
{
    internal void Commit(DocumentSource source)
    {
    }

    internal object GetColumns()
    {
        return null;
    }

    internal ShapeList GetShapes()
    {
        return new ShapeList();
    }
}

internal class ShapeList
{
    internal object FindAt(int page, int x1, int x2, int y1, int y2, int x3)
    {
        return null;
    }
}

internal class ColumnLayout
{
    internal void Apply(DocumentSource source, object columns, PageOptions pageOptions)
    {
    }
}

internal class LayoutPass
{
    internal LayoutPass(LineList lines, CharList chars, FormatTable formats, LayoutContext context, RunTable runs, FontTable fonts)
    {
    }

    internal void Run()
    {
    }
}

internal class LinePlacer
{
    internal void CreateBookmarks(LayoutContext context, List<int> targets, CharList chars, LineGroupList groups)
    {
    }

    internal void CleanupTargets(LayoutContext context, List<int> targets)
    {
    }

    internal void PlaceTables(LayoutContext context, LayoutPass pass, List<int> targets, RunTable runs, LineList lines, FontTable fonts)
    {
    }

    internal void MergeCells(LayoutContext context, LayoutPass pass, RunTable runs, LineList lines, FontTable fonts)
    {
    }

    internal void RemoveHiddenLines(LayoutContext context, LayoutPass pass, List<int> targets, RunTable runs, LineList lines)
    {
    }
}
