namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// A font the document keeps per name and style. Glyphs are added as text is drawn, and
    /// Update finishes the font from them before the file is written.
    /// </summary>
    internal abstract class PdfFont : PdfDictionary
    {
        protected PdfFont(PdfDocument doc)
            : base(doc)
        {
        }

        /// <summary>The resource name that pages and the Tf operator use.</summary>
        internal abstract string PdfName { get; }

        internal abstract string FontName { get; }

        internal abstract bool Italic { get; }

        internal abstract bool Bold { get; }

        internal abstract void Add(GlyphInfo glyph);

        internal abstract void Update();
    }
}
