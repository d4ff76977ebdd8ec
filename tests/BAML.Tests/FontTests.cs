/*
 * Tests the standard font width lookup and the mapping of a font's character codes to Unicode.
 * Widths are looked up by glyph name and font name, and -1 comes back for an unknown font or
 * glyph. ResolveChars is steered by the reader's Encoding number, its collection kind for CID
 * encodings, its own Codes table, a ToUnicode map, and the FinalCheck pass that sets HasWideChars.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace BAML.Tests
{
    public class FontTests
    {
        [Fact]
        public void GetCharacterWidthReadsCoreFontMetrics()
        {
            // The first argument is a glyph name, not a character, so "space" and the dingbat name
            // "a1" are looked up as they stand; a style suffix after a comma changes the width,
            // 722 for A against 667 for plain Helvetica.
            Assert.Equal(667, StandardFontMetrics.GetCharacterWidth("A", "Helvetica"));
            Assert.Equal(722, StandardFontMetrics.GetCharacterWidth("A", "Arial,Bold"));
            Assert.Equal(250, StandardFontMetrics.GetCharacterWidth("space", "Times-Roman"));
            Assert.Equal(974, StandardFontMetrics.GetCharacterWidth("a1", "ZapfDingbats"));
        }

        [Fact]
        public void UnknownFontOrGlyphGivesMinusOneAndCourierIsFixed()
        {
            // Garamond has no metrics, so any glyph gives -1, while every Courier glyph is 600
            // wide, in any style.
            Assert.Equal(-1, StandardFontMetrics.GetCharacterWidth("A", "Garamond"));
            Assert.Equal(-1, StandardFontMetrics.GetCharacterWidth("no-such-glyph", "Helvetica"));
            Assert.Equal(600, StandardFontMetrics.GetCharacterWidth("W", "Courier-BoldOblique"));
        }

        [Fact]
        public void ResolveCharsMapsCidsOfEachCjkCollection()
        {
            // Identity-H with the four collections; CID 1 is the space in each
            foreach (FontReader.FontKind kind in new[] { FontReader.FontKind.GB1, FontReader.FontKind.CNS1, FontReader.FontKind.Japan1, FontReader.FontKind.Korea1 })
                Assert.Equal(' ', CharacterEncodings.ResolveChars(new FontReader { Encoding = 4, Kind = kind }, 1)[0]);

            // Encoding 5 maps CIDs through the collection's own table, so Japan1 CID 1200 gives
            // U+4E00.
            Assert.Equal('\u4E00', CharacterEncodings.ResolveChars(new FontReader { Encoding = 5, Kind = FontReader.FontKind.Japan1 }, 1200)[0]);
            // a range that maps to a surrogate pair steps its last unit, so the first one stays
            Assert.Equal('\uD84A', CharacterEncodings.ResolveChars(new FontReader { Encoding = 5, Kind = FontReader.FontKind.Japan1 }, 0x4508)[0]);
            // CNS1 CID 0x3a33 likewise yields a high surrogate as its first unit.
            Assert.Equal('\uD846', CharacterEncodings.ResolveChars(new FontReader { Encoding = 5, Kind = FontReader.FontKind.CNS1 }, 0x3a33)[0]);
        }

        [Fact]
        public void ResolveCharsFollowsTheEncodingBranches()
        {
            // Encoding 1 gives U+20AC for 128 and keeps 65 as 'A', encoding 2 gives U+00C4 for
            // 128, and encoding 3 throws.
            Assert.Equal('\u20AC', CharacterEncodings.ResolveChars(new FontReader { Encoding = 1 }, 128)[0]);
            Assert.Equal('A', CharacterEncodings.ResolveChars(new FontReader { Encoding = 1 }, 65)[0]);
            Assert.Equal('\u00C4', CharacterEncodings.ResolveChars(new FontReader { Encoding = 2 }, 128)[0]);
            Assert.Throws<ApplicationException>(() => CharacterEncodings.ResolveChars(new FontReader { Encoding = 3 }, 65));
            // Encoding 6 reads the reader's own Codes table, so code 7 returns whatever was stored
            // there.
            FontReader own = new FontReader { Encoding = 6 };
            own.Codes[7] = 'x';
            Assert.Equal('x', CharacterEncodings.ResolveChars(own, 7)[0]);
            // Encoding 9 passes the code through as the character: 0x4E00 comes back unchanged.
            Assert.Equal('\u4E00', CharacterEncodings.ResolveChars(new FontReader { Encoding = 9 }, 0x4E00)[0]);
        }

        [Fact]
        public void ResolveCharsReadsToUnicodePairs()
        {
            // The ToUnicode value packs two UTF-16 units: 0x00690066 gives 'f' from the low half
            // 0x0066 and then 'i' from the high half 0x0069.
            FontReader reader = new FontReader { Encoding = 1, ToUnicode = new Dictionary<int, int> { { 12, 0x00690066 } } };
            Assert.Equal(new[] { 'f', 'i' }, CharacterEncodings.ResolveChars(reader, 12));
        }

        [Fact]
        public void FinalCheckFlagsZapfDingbatsAndWideChars()
        {
            // With FinalCheck set and a ZapfDingbats base font, code 33 becomes U+2701 and the
            // reader is marked as having wide chars.
            FontReader dingbats = new FontReader { Encoding = 1, FinalCheck = true, BaseFont = "ZapfDingbats" };
            Assert.Equal('\u2701', CharacterEncodings.ResolveChars(dingbats, 33)[0]);
            Assert.True(dingbats.HasWideChars);

            FontReader plain = new FontReader { Encoding = 1, FinalCheck = true, BaseFont = "Helvetica" };
            CharacterEncodings.ResolveChars(plain, 65);
            Assert.False(plain.HasWideChars);
            // Code 65 leaves the flag false; code 128, which encoding 1 maps to U+20AC as tested
            // above, sets it.
            CharacterEncodings.ResolveChars(plain, 128);
            Assert.True(plain.HasWideChars);
        }
    }
}
