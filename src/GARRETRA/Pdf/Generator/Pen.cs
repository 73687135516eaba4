using System.Windows.Media;
using WFDashStyle = System.Drawing.Drawing2D.DashStyle;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// The pen that the drawing methods of <see cref="PdfDocument"/> take. DashPattern is read
    /// only for the Custom dash style.
    /// </summary>
    public class Pen
    {
        public Color Color { get; set; } = Colors.Black;

        public double Width { get; set; } = 1.0;

        /// <summary>PDF needs a miter limit of at least 1; 10 is its own default.</summary>
        public double MiterLimit { get; set; } = 10.0;

        public PenLineJoin LineJoin { get; set; }

        public PenLineCap StartCap { get; set; }

        public PenLineCap EndCap { get; set; }

        public WFDashStyle DashStyle { get; set; }

        public double DashOffset { get; set; }

        public double[] DashPattern { get; set; }
    }
}
