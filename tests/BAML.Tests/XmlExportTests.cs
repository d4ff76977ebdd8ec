/*
 * Checks the XML that PdfTextConverter produces. BuildXml turns a DocumentSource, a CharList of
 * positioned characters and a PdfTrailer into line elements plus trailer fields, and
 * BuildAcroFormsXml turns a FormField list into field elements. Each test builds its input with
 * the Pages helpers, calls one builder and matches fragments of the returned string. Element order
 * and exact whitespace, such as the newline between trailer fields, are therefore part of what is
 * checked.
 */
using System.Collections.Generic;
using Xunit;

namespace BAML.Tests
{
    public class XmlExportTests
    {
        [Fact]
        public void BuildXmlWritesLinesWithPageAndTrailer()
        {
            // The first assertion expects "Hello" on page 1 at xpos 72 and ypos 100, with width 30
            // for five characters; "next row" gives 48 for eight and "next page" 54 for nine, so
            // these lines measure 6 per character.
            CharList chars = Pages.Lines("Hello");
            Pages.AddLine(chars, "World", 80f, 200f, 2);
            // the block of page 2 comes first, so block index and page differ
            DocumentSource source = Pages.Source(2);
            // The page attribute therefore has to follow each character's own page, not the
            // position of its block in Blocks.
            System.Array.Reverse(source.Blocks);

            string xml = new PdfTextConverter().BuildXml(source, chars, new PdfTrailer { Root = 3, Size = 9, Id = "[<0a1b><ffff>]" });

            Assert.Contains("<line page=\"1\" xpos=\"72\" ypos=\"100\" width=\"30\" height=\"10\" text=\"Hello\"></line>", xml);
            Assert.Contains("<line page=\"2\" xpos=\"80\" ypos=\"200\" width=\"30\" height=\"10\" text=\"World\"></line>", xml);
            // Prev is never set on the trailer and comes out as 0, and ID1 is the first hex string
            // of Id in upper case.
            Assert.Contains("<Root>3</Root>\n<Prev>0</Prev>\n<Size>9</Size>\n<ID1>0A1B</ID1>", xml);
        }

        [Fact]
        public void LinesEndOnRowOrPageChangeButNotAtRaisedChars()
        {
            CharList chars = new CharList();
            // These four characters are indices 0 to 3, so the raised "2" added next is chars[4],
            // the one whose VerticalShift is checked at the end.
            Pages.AddLine(chars, "E=mc", 72f, 100f);
            // a smaller, raised char right of the last one
            Pages.AddLine(chars, "2", 96f, 97f, 1, 6f);
            Pages.AddLine(chars, " ok", 99.6f, 100f);
            Pages.AddLine(chars, "next row", 72f, 120f);
            // This has the same y as "next row" but is on page 2, so only the page change can end
            // the line; the separate page 2 element shows that it does.
            Pages.AddLine(chars, "next page", 72f, 120f, 2);

            string xml = new PdfTextConverter().BuildXml(Pages.Source(2), chars, new PdfTrailer());

            // The raised "2" and the " ok" after it stay on the first row's line, so a lower y and
            // a smaller size alone do not start a new line.
            Assert.Contains("text=\"E=mc2 ok\"", xml);
            Assert.Contains("page=\"1\" xpos=\"72\" ypos=\"120\" width=\"48\" height=\"10\" text=\"next row\"", xml);
            Assert.Contains("page=\"2\" xpos=\"72\" ypos=\"120\" width=\"54\" height=\"10\" text=\"next page\"", xml);
            Assert.Equal(60, chars[4].VerticalShift);
        }

        [Fact]
        public void XmlEscapesTextAndFieldValues()
        {
            string xml = new PdfTextConverter().BuildXml(Pages.Source(1), Pages.Lines("a<b & \"c\""), new PdfTrailer());
            // Text is escaped inside the attribute: <, & and the double quote become entity
            // references.
            Assert.Contains("text=\"a&lt;b &amp; &quot;c&quot;\"", xml);

            // The parentheses mark a literal string and are dropped from the output, and the CR LF
            // pair comes out as a single \n.
            FormField field = new FormField { Name = "R&D", Type = "/Tx", Value = "(line\r\n2)" };
            string forms = new PdfTextConverter().BuildAcroFormsXml(new List<FormField> { field });
            Assert.Contains("<FieldName>R&amp;D</FieldName>", forms);
            Assert.Contains("<FieldValue>line\n2</FieldValue>", forms);
        }

        [Fact]
        public void BuildAcroFormsXmlDecodesFieldsAndWritesOptionsAndRect()
        {
            // Value is a hex string that begins with FEFF, which the assertion expects decoded as
            // UTF-16 text. Rect's four values are written as left, top, right and bottom, in that
            // order.
            FormField choice = new FormField { Name = "Country", AlternateName = "Land", Type = "/Ch", Value = "<FEFF00C70061>", Options = new List<string> { "A", "B" }, Rect = new PageRect(1, 2, 3, 4) };
            // A name value: the leading slash is dropped and #20 is read as a hex-coded space.
            FormField name = new FormField { Name = "Mode", Type = "/Btn", Value = "/Off#20Line" };
            // A literal string with escapes: \( and \) give parentheses and \\ a backslash, while
            // the octal codes \101, \204 and \222 come out as the A, the em dash and the trademark
            // sign that the last assertion expects.
            FormField text = new FormField { Name = "Note", Type = "/Tx", Value = "(a\\(b\\) \\101\\\\\\204B\\222)" };

            string xml = new PdfTextConverter().BuildAcroFormsXml(new List<FormField> { choice, name, text });

            // The type loses its leading slash, so "/Ch" becomes "Ch", and the alternate name
            // follows the field name directly.
            Assert.Contains("<FieldName>Country</FieldName>\n<AlternateFieldName>Land</AlternateFieldName>\n<FieldType>Ch</FieldType>\n<FieldValue>\u00c7a</FieldValue>", xml);
            Assert.Contains("<ChoiceFieldOptions>\n<ChoiceFieldElement>A</ChoiceFieldElement>\n<ChoiceFieldElement>B</ChoiceFieldElement>\n</ChoiceFieldOptions>", xml);
            Assert.Contains("<FieldRect left=\"1\" top=\"2\" right=\"3\" bottom=\"4\"></FieldRect>", xml);
            Assert.Contains("<FieldType>Btn</FieldType>\n<FieldValue>Off Line</FieldValue>", xml);
            Assert.Contains("<FieldValue>a(b) A\\\u2014B\u2122</FieldValue>", xml);
        }

        [Fact]
        public void FormFlagBitsBecomeChoiceAndButtonFlags()
        {
            // The values are PDF choice-field flag bits: 131072 is Combo, 524288 Sort, 2097152
            // MultiSelect and 67108864 CommitOnSelChange. Edit and DoNotSpellCheck are not set, so
            // those attributes are 0.
            FormField choice = new FormField { Type = "/Ch", Flags = 131072 | 524288 | 2097152 | 67108864 };
            // 32768 is the Radio bit and 65536 the Pushbutton bit of a button field, so each of
            // these two fields sets exactly one of the two attributes.
            FormField radio = new FormField { Type = "/Btn", Flags = 32768 };
            FormField push = new FormField { Type = "/Btn", Flags = 65536 };

            string xml = new PdfTextConverter().BuildAcroFormsXml(new List<FormField> { choice, radio, push });

            Assert.Contains("<ChoiceFieldFlags IsComboBox=\"1\" CanEdit=\"0\" Sort=\"1\" MultiSelect=\"1\" DoNotSpellCheck=\"0\" CommitOnSelChange=\"1\">", xml);
            Assert.Contains("<ButtonFieldFlags IsRadio=\"1\" IsPushbutton=\"0\">", xml);
            Assert.Contains("<ButtonFieldFlags IsRadio=\"0\" IsPushbutton=\"1\">", xml);
        }
    }
}
