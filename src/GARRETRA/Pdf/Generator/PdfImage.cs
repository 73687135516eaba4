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
            BitmapFrame frame = image.Frames[0];
            byte[] jpeg = Encode(image);
            SetEntry("Type", "/XObject");
            SetEntry("Subtype", "/Image");
            SetEntry("Width", frame.PixelWidth.ToString(CultureInfo.InvariantCulture));
            SetEntry("Height", frame.PixelHeight.ToString(CultureInfo.InvariantCulture));
            SetEntry("ColorSpace", ColorSpace(jpeg));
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

        /// <summary>
        /// The encoder keeps grey and CMYK frames as such and turns any other format into RGB, so
        /// the colour space is read back from the JPEG itself.
        /// </summary>
        private static string ColorSpace(byte[] jpeg)
        {
            using (var memory = new MemoryStream(jpeg))
            {
                PixelFormat format = new JpegBitmapDecoder(memory, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0].Format;
                if (format == PixelFormats.Gray8)
                    return "/DeviceGray";
                if (format == PixelFormats.Cmyk32)
                    return "/DeviceCMYK";
                return "/DeviceRGB";
            }
        }
    }
}
