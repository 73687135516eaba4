using System.Globalization;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Base of every PDF object. An independent object is numbered and listed by the document as
    /// soon as it is made, so the xref follows the numbering; any other object is written inline
    /// into its parent.
    /// </summary>
    internal abstract class PdfObject
    {
        private readonly PdfDocument doc;
        private readonly bool independentObject;
        private readonly int id;
        private long offset;

        internal PdfObject(PdfDocument doc)
            : this(doc, true)
        {
        }

        internal PdfObject(PdfDocument doc, bool independentObject)
        {
            this.doc = doc;
            this.independentObject = independentObject;
            if (independentObject)
            {
                id = doc.GetID();
                doc.AddObject(this);
            }
        }

        internal PdfDocument Doc => doc;

        internal bool IndependentObject => independentObject;

        internal string Reference => string.Format(CultureInfo.InvariantCulture, "{0} 0 R", id);

        internal abstract void WriteObjectBody(PdfWriter writer);

        /// <summary>
        /// Records where the object starts, for its xref entry, then writes it whole.
        /// </summary>
        internal void WriteBody(PdfWriter writer)
        {
            offset = writer.Position;
            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0} 0 obj\n", id));
            WriteObjectBody(writer);
            writer.Write("\nendobj\n");
        }

        /// <summary>
        /// Every xref entry is exactly 20 bytes, the CR LF included.
        /// </summary>
        internal void WriteXRef(PdfWriter writer)
        {
            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", offset));
        }
    }
}
