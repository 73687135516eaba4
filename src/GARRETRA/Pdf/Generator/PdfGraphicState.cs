using System.Globalization;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// An /ExtGState dictionary holding the stroke and fill alpha.
    /// </summary>
    internal class PdfGraphicState : PdfDictionary
    {
        internal PdfGraphicState(PdfDocument doc)
            : base(doc)
        {
            SetEntry("Type", "/ExtGState");
        }

        internal void SetAlphaStroke(byte alpha)
        {
            SetEntry("CA", ToOpacity(alpha));
        }

        internal void SetAlphaFill(byte alpha)
        {
            SetEntry("ca", ToOpacity(alpha));
        }

        /// <summary>
        /// 0 to 255 becomes 0 to 1, e.g. 128 gives 0.502.
        /// </summary>
        private static string ToOpacity(byte alpha)
        {
            return (alpha / 255.0).ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
