// Stand-in for NorvoZo.TextFormatter, the caller's text engine that measures rendered content.
// The engine can't be had here: this one reads the plain text and the font sizes (\fs) of the RTF
// content and measures each paragraph with System.Drawing.
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace NorvoZo
{
    internal class TextFormatter
    {
        /// <summary>
        /// the size of the content's text in twips: the widest paragraph and the heights of those with text
        /// </summary>
        internal Rectangle MeasureText(byte[] content)
        {
            string rtf = Encoding.ASCII.GetString(content);
            // The body follows the header line; destinations such as {\*\bkmkstart ...} hold no text.
            string body = Regex.Replace(rtf.Substring(rtf.IndexOf('\n') + 1), @"\{\\\*[^{}]*\}", "");
            float halfPoints = 24f;
            // pixels
            float width = 0f;
            float height = 0f;
            float twipsPerPixel;
            StringBuilder paragraph = new StringBuilder();

            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // libgdiplus measures in pixels whatever the page unit, so measure in pixels on both.
                graphics.PageUnit = GraphicsUnit.Pixel;
                twipsPerPixel = 1440f / graphics.DpiX;
                foreach (Match token in Regex.Matches(body + "\\par", @"\\u(-?\d+)\??|\\([a-z]+)(-?\d+)? ?|\\([\\{}])|([^\\{}])"))
                {
                    if (token.Groups[1].Success)
                        paragraph.Append((char)(short)int.Parse(token.Groups[1].Value));
                    else if (token.Groups[2].Value == "fs")
                        halfPoints = float.Parse(token.Groups[3].Value);
                    else if (token.Groups[2].Value == "tab")
                        paragraph.Append('\t');
                    else if ((token.Groups[2].Value == "par" || token.Groups[2].Value == "cell") && paragraph.Length > 0)
                    {
                        using (Font font = new Font(FontFamily.GenericSansSerif, halfPoints / 2f, GraphicsUnit.Point))
                        {
                            SizeF size = graphics.MeasureString(paragraph.ToString(), font);
                            width = Math.Max(width, size.Width);
                            height += size.Height;
                        }

                        paragraph.Clear();
                    }
                    else if (!token.Groups[2].Success)
                        paragraph.Append(token.Groups[4].Value + token.Groups[5].Value);
                }
            }

            return new Rectangle(0, 0, (int)Math.Ceiling(width * twipsPerPixel), (int)Math.Ceiling(height * twipsPerPixel));
        }
    }
}
