namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// The font that the text methods of <see cref="PdfDocument"/> take. Name is a family name
    /// that <see cref="PdfDocument.IsValidFont"/> finds; Size is in points.
    /// </summary>
    public class Font
    {
        public string Name { get; set; }

        public double Size { get; set; }

        public bool Italic { get; set; }

        public bool Bold { get; set; }
    }
}
