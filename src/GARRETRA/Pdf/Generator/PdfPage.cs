using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// One page: its content stream and the resources the content names. Fonts, graphic states,
    /// shared images and patterns belong to the document, so the page lists them by reference.
    /// </summary>
    internal class PdfPage : PdfDictionary
    {
        private readonly PdfByteStream contents;
        private readonly PdfDictionary fonts;
        private readonly PdfDictionary graphicStates;
        private readonly PdfDictionary images;
        private readonly PdfDictionary patterns;
        private readonly List<PdfImage> ownImages = new List<PdfImage>();
        private int imageCount;
        private int patternCount;
        private bool disposedValue;

        internal PdfPage(PdfDocument doc, PdfPageTree parent)
            : base(doc)
        {
            SetEntry("Type", "/Page");
            SetEntry("Parent", parent.Reference);
            Rect mediaBox = doc.MediaBox;
            SetEntry("MediaBox", string.Format(CultureInfo.InvariantCulture, "[{0} {1} {2} {3}]",
                mediaBox.Left, mediaBox.Top, mediaBox.Right, mediaBox.Bottom));
            contents = new PdfByteStream(doc);
            SetEntry("Contents", contents);

            var resources = new PdfDictionary(doc, false);
            fonts = new PdfDictionary(doc, false);
            graphicStates = new PdfDictionary(doc, false);
            images = new PdfDictionary(doc, false);
            patterns = new PdfDictionary(doc, false);
            resources.SetEntry("Font", fonts);
            resources.SetEntry("ExtGState", graphicStates);
            resources.SetEntry("XObject", images);
            resources.SetEntry("Pattern", patterns);
            SetEntry("Resources", resources);
        }

        internal void AddContent(string content)
        {
            contents.AddContent(content);
        }

        internal void AddContentLine(string content)
        {
            contents.AddContentLine(content);
        }

        internal void SaveGraphicState()
        {
            AddContentLine("q");
        }

        internal void RestoreGraphicState()
        {
            AddContentLine("Q");
        }

        internal void AddFont(PdfFont font)
        {
            fonts.SetEntry(font.PdfName, font.Reference);
        }

        internal void SetStrokeAlpha(byte alpha)
        {
            UseGraphicState("GSS" + alpha.ToString(CultureInfo.InvariantCulture), Doc.GetGraphicStateAlphaStroke(alpha));
        }

        internal void SetFillAlpha(byte alpha)
        {
            UseGraphicState("GSF" + alpha.ToString(CultureInfo.InvariantCulture), Doc.GetGraphicStateAlphaFill(alpha));
        }

        private void UseGraphicState(string name, PdfGraphicState graphicState)
        {
            graphicStates.SetEntry(name, graphicState.Reference);
            AddContentLine("/" + name + " gs");
        }

        /// <summary>
        /// Draws the image at its pixel size with its upper-left corner at x, y.
        /// </summary>
        internal void AddImage(JpegBitmapEncoder image, double x, double y)
        {
            BitmapFrame frame = image.Frames[0];
            AddImage(image, x, y + frame.PixelHeight, frame.PixelWidth, frame.PixelHeight);
        }

        /// <summary>
        /// Draws the image into width by height with its lower-left corner at x, y. The page's y
        /// axis points down, so the height is negated to keep the image upright.
        /// </summary>
        internal void AddImage(JpegBitmapEncoder image, double x, double y, double width, double height)
        {
            string name = "Im" + (++imageCount).ToString(CultureInfo.InvariantCulture);
            images.SetEntry(name, GetImage(image).Reference);
            AddContentLine(string.Format(CultureInfo.InvariantCulture, "q {0:F4} 0 0 {1:F4} {2:F4} {3:F4} cm /{4} Do Q",
                width, -height, x, y, name));
        }

        /// <summary>
        /// Makes the image, tiled in width by height cells placed by matrix, the fill colour.
        /// </summary>
        internal void TileImage(JpegBitmapEncoder image, int width, int height, Matrix matrix)
        {
            string name = "P" + (++patternCount).ToString(CultureInfo.InvariantCulture);
            patterns.SetEntry(name, Doc.GetPdfPattern(GetImage(image), width, height, matrix).Reference);
            AddContentLine("/Pattern cs /" + name + " scn");
        }

        /// <summary>
        /// The document's shared image, or, when the document does not reuse images, a new one
        /// that the page owns.
        /// </summary>
        private PdfImage GetImage(JpegBitmapEncoder image)
        {
            PdfImage pdfImage = Doc.GetPdfImage(image);
            if (!Doc.ReuseImages)
            {
                ownImages.Add(pdfImage);
            }
            return pdfImage;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue && disposing)
            {
                disposedValue = true;
                foreach (PdfImage image in ownImages)
                    image.Dispose();
            }
        }
    }
}
