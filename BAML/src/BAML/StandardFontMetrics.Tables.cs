/*
 * Builds the ten standard-font width tables once, in the static constructor, by copying each
 * core-14 font's character metrics from PdfPig into a two-column array of width and glyph name.
 */
using System.Collections.Generic;
using UglyToad.PdfPig.Fonts.AdobeFontMetrics;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace BAML
{
    internal partial class StandardFontMetrics
    {
        /// <summary>
        /// Fills the ten tables from the core-14 metrics that PdfPig serves.
        /// </summary>
        static StandardFontMetrics()
        {
            // The static constructor runs once, before the class is first used, so every table is
            // filled before any lookup can read it.
            helveticaWidths = ReadWidths(Standard14Font.Helvetica);
            helveticaBoldWidths = ReadWidths(Standard14Font.HelveticaBold);
            helveticaBoldObliqueWidths = ReadWidths(Standard14Font.HelveticaBoldOblique);
            helveticaObliqueWidths = ReadWidths(Standard14Font.HelveticaOblique);
            timesRomanWidths = ReadWidths(Standard14Font.TimesRoman);
            timesBoldWidths = ReadWidths(Standard14Font.TimesBold);
            timesItalicWidths = ReadWidths(Standard14Font.TimesItalic);
            timesBoldItalicWidths = ReadWidths(Standard14Font.TimesBoldItalic);
            symbolWidths = ReadWidths(Standard14Font.Symbol);
            zapfDingbatsWidths = ReadWidths(Standard14Font.ZapfDingbats);
        }

        /// <summary>
        /// One {width, glyph name} row per glyph of the font; widths are in 1/1000 em.
        /// </summary>
        private static object[,] ReadWidths(Standard14Font font)
        {
            IReadOnlyDictionary<string, AdobeFontMetricsIndividualCharacterMetric> metrics = Standard14.GetAdobeFontMetrics(font).CharacterMetrics;
            // The array is sized to the metric count, so every row is filled and none stays null.
            object[,] widths = new object[metrics.Count, 2];
            int row = 0;
            foreach (KeyValuePair<string, AdobeFontMetricsIndividualCharacterMetric> metric in metrics)
            {
                // The horizontal advance is cast to int, which drops any fraction, e.g. 556.9
                // becomes 556.
                widths[row, 0] = (int)metric.Value.Width.X;
                // Rows follow the dictionary's enumeration order, not character code order.
                widths[row, 1] = metric.Key;
                row++;
            }

            return widths;
        }
    }
}
