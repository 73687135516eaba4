using System.Collections.Generic;
using System.Globalization;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// The PdfPageTree class represents a root in the page tree.
    ///
    /// The catalog of a PDF document must contain the root of
    /// the page tree. The pages are written directly into this
    /// dictionary.
    /// </summary>
    internal class PdfPageTree : PdfDictionary
    {
        private readonly PdfPageTree parent;
        private readonly IList<PdfObject> kids;
        private int pageCount = 0;
        /// <summary>
        /// Creates a new page tree of the specified document
        /// as the root of the page tree.
        /// <seealso cref="GARRETRA.Pdf.Generator.PdfDocument"/>
        /// </summary>
        /// <param name="doc">The document this page tree should be
        /// added to as the root of the page tree</param>
        internal PdfPageTree(PdfDocument doc)
            : this(doc, null)
        {
            // no extra code
        }

        /// <summary>
        /// Creates a new page tree as a child of an existing
        /// page tree as an intermediate node in the page tree.
        /// </summary>
        /// <param name="doc">The document this page tree should be
        /// added to</param>
        /// <param name="parent">The parent page tree of this page
        /// tree.<seealso cref="PdfPageTree(PdfDocument)"/></param>
        internal PdfPageTree(PdfDocument doc, PdfPageTree parent)
            : base(doc)
        {
            kids = new List<PdfObject>();
            this.parent = parent;
            // PDF requires every page tree node to have the type /Pages.
            SetEntry("Type", "/Pages");
        }

        /// <summary>
        /// Writes the page tree entries to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write the object iunformation to</param>
        protected override void WriteEntries(PdfWriter writer)
        {
            // Base entries, including /Type /Pages set in the constructor, come first; the entries
            // below are appended to the same dictionary.
            base.WriteEntries(writer);
            if (parent != null)
            {
                // Only intermediate nodes carry /Parent; the root made by the single-argument
                // constructor has none.
                writer.Write(string.Format(CultureInfo.InvariantCulture,
                    "/Parent {0} ", parent.Reference));
            }
            writer.Write("\n");
            // Invariant culture keeps the number free of locale group separators.
            writer.Write(string.Format(CultureInfo.InvariantCulture,
                "/Count {0:d} ", pageCount));
            writer.Write("\n");
            writer.Write("/Kids [");
            foreach (PdfObject kid in kids)
            {
                // Kids are written as references in the order they were added, which is the page
                // order of the document.
                writer.Write(kid.Reference);
                writer.Write(' ');
            }
            writer.Write("]");
            writer.Write("\n");
        }

        /// <summary>
        /// Adds a page to this pages tree as one of the leaf nodes
        /// in the tree<seealso cref="GARRETRA.Pdf.Generator.PdfPage"/>
        /// </summary>
        /// <param name="page">The page to be added to this page tree</param>
        internal void AddPage(PdfPage page)
        {
            // The count and the kid list grow together, so /Count matches the number of pages
            // added directly to this node; child trees are not counted.
            pageCount++;
            kids.Add(page);
        }
    }
}
