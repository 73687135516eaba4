using System.Globalization;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Describes an embedded TrueType font: its flags, metrics in 1/1000 em and the font program.
    /// </summary>
    internal class PdfFontDescriptor : PdfDictionary
    {
        private readonly PdfByteStream fontFile;

        internal PdfFontDescriptor(PdfDocument doc)
            : base(doc)
        {
            SetEntry("Type", "/FontDescriptor");
            fontFile = new PdfByteStream(doc);
            SetEntry("FontFile2", fontFile);
        }

        internal void Update(FontInfo fontInfo, byte[] fontData, string baseFontName)
        {
            SetEntry("FontName", "/" + baseFontName);

            // Bit positions of the PDF font flags, counted from 1.
            int flags = 0;
            if (fontInfo.IsFixedPitch) flags |= 1 << 0;
            if (fontInfo.IsSerif) flags |= 1 << 1;
            if (fontInfo.IsSymbolic) flags |= 1 << 2;
            if (fontInfo.IsScript) flags |= 1 << 3;
            if (fontInfo.IsNonSymbolic) flags |= 1 << 5;
            if (fontInfo.IsItalic) flags |= 1 << 6;
            if (fontInfo.IsAllCap) flags |= 1 << 16;
            if (fontInfo.IsSmallCap) flags |= 1 << 17;
            SetEntry("Flags", flags.ToString(CultureInfo.InvariantCulture));

            // BBox holds xMin, yMin, xMax and yMax as X, Y, Width and Height.
            double scale = 1000.0 / fontInfo.UnitsPerEm;
            SetEntry("FontBBox", string.Format(CultureInfo.InvariantCulture, "[{0} {1} {2} {3}]",
                Scaled(fontInfo.BBox.X, scale), Scaled(fontInfo.BBox.Y, scale),
                Scaled(fontInfo.BBox.Width, scale), Scaled(fontInfo.BBox.Height, scale)));
            SetEntry("ItalicAngle", fontInfo.ItalicAngle.ToString("0.###", CultureInfo.InvariantCulture));
            SetEntry("Ascent", Scaled(fontInfo.Ascent, scale));
            SetEntry("Descent", Scaled(fontInfo.Descent, scale));
            SetEntry("CapHeight", Scaled(fontInfo.CapsHeight, scale));
            SetEntry("StemV", fontInfo.StemV.ToString(CultureInfo.InvariantCulture));

            fontFile.SetContent(fontData);
            fontFile.SetEntry("Length1", fontData.Length.ToString(CultureInfo.InvariantCulture));
        }

        private static string Scaled(double value, double scale)
        {
            return ((int)System.Math.Round(value * scale)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
