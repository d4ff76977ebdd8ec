using System;
using System.Collections.Generic;
using System.IO;
using BAML;

/// <summary>
/// Builds a small page of glyphs by hand, feeds it to the converter and prints or writes its exports.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : ".";

        DocumentSource source = new DocumentSource();
        TextBlock block = new TextBlock { Page = 1 };
        block.PageAreas.Add(new PageRect(0, 0, 12240, 15840));
        source.Blocks = new[] { block };
        source.Sections = new[] { block };

        Console.WriteLine(new PdfTextConverter().BuildXml(source, Page(), new PdfTrailer { Root = 1, Size = 12, Id = "[<0a1b2c><0a1b2c>]" }));

        FormField field = new FormField { Name = "Country", Type = "/Ch", Value = "(Fran\\347ais)", Flags = 131072, Options = new List<string> { "English", "Fran\u00e7ais" }, Rect = new PageRect(72, 700, 272, 720) };
        Console.WriteLine(new PdfTextConverter().BuildAcroFormsXml(new List<FormField> { field }));

        string plain = Path.Combine(folder, "plain-export.rtf");
        File.WriteAllBytes(plain, new PdfTextConverter().RenderPdf(new RenderOptions(), false, Page(), "Example", 0));
        Console.WriteLine("Wrote " + plain);

        string layout = Path.Combine(folder, "layout-export.rtf");
        LayoutContext context = new LayoutContext();
        File.WriteAllBytes(layout, new PdfTextConverter().LayoutText(TwoPages(context), new NorvoZo.TextFormatter(), new RenderOptions(), new PageOptions(), TwoPageText(context), context, "Layout example", 0));
        Console.WriteLine("Wrote " + layout);
    }

    /// <summary>
    /// one block and one section per page, each a whole letter page without margins (twips)
    /// </summary>
    private static DocumentSource TwoPages(LayoutContext context)
    {
        DocumentSource source = new DocumentSource { Blocks = new TextBlock[2], Sections = new TextBlock[2] };
        for (int page = 0; page < 2; page++)
        {
            source.Blocks[page] = new TextBlock { Page = page + 1 };
            source.Blocks[page].PageAreas.Add(new PageRect(0, 0, 12240, 15840));
            source.Sections[page] = new TextBlock { Page = page + 1 };
            source.Sections[page].PageAreas.Add(new PageRect(0, 0, 12240, 15840));
            source.Sections[page].Margins.Add(new PageRect(0, 0, 12240, 15840));
        }

        // the second page has two text columns
        context.Columns[2] = 2;
        return source;
    }

    /// <summary>
    /// page 1: a heading, a page number beside it, a table-of-contents entry and a table of two rows drawn as cell shapes;
    /// page 2: the heading that the entry names, alone on its page
    /// </summary>
    private static CharList TwoPageText(LayoutContext context)
    {
        CharList chars = new CharList();
        AddLine(chars, "Contents", 72f, 100f, 1);
        AddLine(chars, "Page 1 of 2", 400f, 104f, 1);
        AddLine(chars, "Introduction " + new string('.', 30) + " 2", 72f, 130f, 1);
        foreach (float top in new[] { 160f, 180f })
        {
            context.Shapes.Add(new Shape { Page = 1, Left = 1440, Top = (int)(top * 20f), Right = 4000, Bottom = (int)((top + 20f) * 20f) });
            context.Shapes.Add(new Shape { Page = 1, Left = 4000, Top = (int)(top * 20f), Right = 6600, Bottom = (int)((top + 20f) * 20f) });
        }

        AddLine(chars, "Item ", 76f, 174f, 1);
        AddLine(chars, "Qty", 204f, 174f, 1);
        AddLine(chars, "Paper ", 76f, 194f, 1);
        AddLine(chars, "500", 204f, 194f, 1);
        AddLine(chars, "Introduction", 72f, 100f, 2);
        return chars;
    }

    /// <summary>
    /// two paragraphs of 12 pt Helvetica, one line each
    /// </summary>
    private static CharList Page()
    {
        CharList chars = new CharList();
        AddLine(chars, "Invoice & delivery note", 72f, 100f, 1);
        AddLine(chars, "Total: 42 EUR", 72f, 130f, 1);
        return chars;
    }

    private static void AddLine(CharList chars, string text, float x, float y, int page)
    {
        foreach (char character in text)
        {
            // Helvetica widths are in 1/1000 em; glyph names of letters and digits are the chars themselves.
            int width = StandardFontMetrics.GetCharacterWidth(character == ' ' ? "space" : character.ToString(), "Helvetica");
            Glyph glyph = new Glyph { Char = character, X = x, Y = y, Size = 12f, Width = (width > 0 ? width : 556) * 12f / 1000f, Page = page, FontName = "Helvetica" };
            chars.Add(glyph);
            x += glyph.Width;
        }
    }
}
