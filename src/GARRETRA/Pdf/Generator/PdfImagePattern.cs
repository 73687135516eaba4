using System.Globalization;
using System.Windows.Media;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// A tiling pattern whose cell, width by height, is the image stretched to fill it.
    /// </summary>
    internal class PdfImagePattern : PdfByteStream
    {
        internal PdfImagePattern(PdfDocument doc, PdfImage pdfImage, int width, int height, Matrix matrix)
            : base(doc)
        {
            SetEntry("Type", "/Pattern");
            SetEntry("PatternType", "1");
            SetEntry("PaintType", "1");
            SetEntry("TilingType", "1");
            SetEntry("BBox", string.Format(CultureInfo.InvariantCulture, "[0 0 {0} {1}]", width, height));
            SetEntry("XStep", width.ToString(CultureInfo.InvariantCulture));
            SetEntry("YStep", height.ToString(CultureInfo.InvariantCulture));
            SetEntry("Matrix", string.Format(CultureInfo.InvariantCulture, "[{0:F4} {1:F4} {2:F4} {3:F4} {4:F4} {5:F4}]",
                matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));
            SetEntry("Resources", "<</XObject <</Im1 " + pdfImage.Reference + ">>>>");
            AddContentLine(string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 0 cm /Im1 Do Q", width, height));
        }
    }
}
