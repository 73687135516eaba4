namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// A composite font: text is written as two-byte glyph ids (Identity-H), drawn by one CID font
    /// and mapped back to Unicode through a CMap.
    /// </summary>
    internal class PdfType0Font : PdfFont
    {
        private readonly PdfCidFont cidFont;
        private readonly PdfCMap toUnicode;
        private readonly string fontName;
        private readonly bool italic;
        private readonly bool bold;
        private bool disposedValue;

        internal PdfType0Font(PdfDocument doc, string fontName, bool italic, bool bold, bool trueType)
            : base(doc)
        {
            this.fontName = fontName;
            this.italic = italic;
            this.bold = bold;
            SetEntry("Type", "/Font");
            SetEntry("Subtype", "/Type0");
            SetEntry("Encoding", "/Identity-H");
            cidFont = new PdfCidFont(doc, fontName, italic, bold, trueType);
            SetEntry("DescendantFonts", "[" + cidFont.Reference + "]");
            toUnicode = new PdfCMap(doc);
            SetEntry("ToUnicode", toUnicode);
        }

        internal override string PdfName => cidFont.PdfName;

        internal override string FontName => fontName;

        internal override bool Italic => italic;

        internal override bool Bold => bold;

        internal override void Add(GlyphInfo glyph)
        {
            cidFont.Add(glyph);
        }

        internal override void Update()
        {
            FontInfo fontInfo = cidFont.Update();
            SetEntry("BaseFont", "/" + cidFont.BaseFontName);
            toUnicode.Update(fontInfo, cidFont.KeepList);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue && disposing)
            {
                disposedValue = true;
                cidFont.Dispose();
            }
        }
    }
}
