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
