/*
 * Looks up a character's width in one of the standard fonts by its font name and character name.
 * Courier faces get a fixed width; other known names select a width table. Each table is scanned
 * for the character, and -1 is returned when nothing matches.
 */
#pragma warning disable 1591

namespace BAML
{
    internal partial class StandardFontMetrics
    {
        /// <summary>
        /// The width tables are two-column arrays: column 0 holds a width and column 1 holds a
        /// character name.
        /// </summary>
        private static object[,] helveticaWidths;

        private static object[,] helveticaBoldWidths;

        private static object[,] helveticaBoldObliqueWidths;

        private static object[,] helveticaObliqueWidths;

        private static object[,] timesRomanWidths;

        private static object[,] timesBoldWidths;

        private static object[,] timesItalicWidths;

        private static object[,] timesBoldItalicWidths;

        private static object[,] symbolWidths;

        private static object[,] zapfDingbatsWidths;

        internal static int GetCharacterWidth(string characterName, string fontName)
        {
            // The four Courier faces are treated as fixed-pitch, so 600 is returned for any
            // characterName, even one no table would contain.
            if ((fontName == "Courier") || (fontName == "Courier-Bold") || (fontName == "Courier-Oblique") || (fontName == "Courier-BoldOblique"))
            {
                return 600;
            }

            // This stays null for any font name not matched below, and that leads straight to the
            // -1 result.
            object[,] widths = null;
            // The comparisons are exact and case-sensitive, and the Arial names in both hyphen and
            // comma forms share the Helvetica tables.
            if ((fontName == "Helvetica") || (fontName == "Arial"))
            {
                widths = helveticaWidths;
            }
            else if ((fontName == "Helvetica-Bold") || (fontName == "Arial-Bold") || (fontName == "Arial,Bold"))
            {
                widths = helveticaBoldWidths;
            }
            else if ((fontName == "Helvetica-Oblique") || (fontName == "Arial-Italic") || (fontName == "Arial,Italic"))
            {
                widths = helveticaObliqueWidths;
            }
            else if ((fontName == "Helvetica-BoldOblique") || (fontName == "Arial-BoldItalic") || (fontName == "Arial,BoldItalic"))
            {
                widths = helveticaBoldObliqueWidths;
            }
            else if (fontName == "Times-Bold")
            {
                widths = timesBoldWidths;
            }
            else if (fontName == "Times-Roman")
            {
                widths = timesRomanWidths;
            }
            else if (fontName == "Times-Italic")
            {
                widths = timesItalicWidths;
            }
            else if (fontName == "Times-BoldItalic")
            {
                widths = timesBoldItalicWidths;
            }
            else if (fontName == "Symbol")
            {
                widths = symbolWidths;
            }
            else if (fontName == "ZapfDingbats")
            {
                widths = zapfDingbatsWidths;
            }

            if (widths != null)
            {
                // Length counts every element, so dividing by the two columns gives the row count;
                // 3 rows hold 6 elements, and 6 / 2 = 3.
                for (int i = 0; i < widths.Length / 2; i++)
                {
                    // The first row whose name matches exactly wins.
                    if (widths[i, 1].ToString() == characterName)
                    {
                        // Convert.ToUInt16 throws if the stored width can't be converted or falls
                        // outside 0 to 65535.
                        return System.Convert.ToUInt16(widths[i, 0]);
                    }
                }
            }

            // Reached for an unknown font or a character name missing from its table.
            return -1;
        }
    }
}
