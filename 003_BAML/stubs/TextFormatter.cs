// Stand-in for NorvoZo.TextFormatter, the caller's text engine that measures rendered content.
// The engine can't be had here.
using System.Drawing;

namespace NorvoZo
{
    internal class TextFormatter
    {
        internal Rectangle MeasureText(byte[] content)
        {
            return new Rectangle();
        }
    }
}
