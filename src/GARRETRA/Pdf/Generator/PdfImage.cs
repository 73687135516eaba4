using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// An image XObject holding JPEG bytes as they are; PDF decodes them itself (DCTDecode).
    /// </summary>
    internal class PdfImage : PdfByteStream
    {
        internal PdfImage(PdfDocument doc, JpegBitmapEncoder image)
            : base(doc)
        {
            // The JPEG data must not be deflated again.
            compressStream = false;
            byte[] jpeg = Encode(image);
            // Size and colour space are read back from the JPEG itself: the encoder turns formats
            // other than grey and CMYK into RGB, and its rotation may swap width and height.
            BitmapFrame encoded;
            using (var memory = new MemoryStream(jpeg))
                encoded = new JpegBitmapDecoder(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            SetEntry("Type", "/XObject");
            SetEntry("Subtype", "/Image");
            SetEntry("Width", encoded.PixelWidth.ToString(CultureInfo.InvariantCulture));
            SetEntry("Height", encoded.PixelHeight.ToString(CultureInfo.InvariantCulture));
            SetEntry("ColorSpace", ColorSpace(encoded.Format));
            SetEntry("BitsPerComponent", "8");
            SetEntry("Filter", "/DCTDecode");
            SetContent(jpeg);
        }

        /// <summary>
        /// An encoder saves only once, so its frames and settings are saved through a copy; the
        /// same encoder can then make more than one image.
        /// </summary>
        private static byte[] Encode(JpegBitmapEncoder image)
        {
            var copy = new JpegBitmapEncoder
            {
                QualityLevel = image.QualityLevel,
                Rotation = image.Rotation,
                FlipHorizontal = image.FlipHorizontal,
                FlipVertical = image.FlipVertical
            };
            foreach (BitmapFrame frame in image.Frames)
                copy.Frames.Add(frame);
            using (var memory = new MemoryStream())
            {
                copy.Save(memory);
                return memory.ToArray();
            }
        }

        private static string ColorSpace(PixelFormat format)
        {
            if (format == PixelFormats.Gray8)
                return "/DeviceGray";
            if (format == PixelFormats.Cmyk32)
                return "/DeviceCMYK";
            return "/DeviceRGB";
        }
    }
}
