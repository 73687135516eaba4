/*
 * Builds the document catalog dictionary, which owns the page tree. It writes a /Pages reference
 * to that tree ahead of its other entries and hands out new pages attached to the tree. Disposal
 * releases the base dictionary first, then the page tree.
 */
using System;

namespace GARRETRA.Pdf.Generator
{
    internal class PdfCatalog : PdfDictionary
    {
        readonly PdfPageTree pageTree;
        private bool disposedValue;

        public PdfCatalog(PdfDocument doc) : base(doc)
        {
            pageTree = new PdfPageTree(doc);
            SetEntry("Type", "/Catalog");
        }

        protected override void WriteEntries(PdfWriter writer)
        {
            writer.Write("/Pages ");
            writer.Write(pageTree.Reference);
            writer.Write("\n");
            base.WriteEntries(writer);
        }

        internal PdfPage StartNewPage()
        {
            PdfPage page = null;
            try
            {
                // The page is disposed in finally only if AddPage throws; on success, page is
                // cleared first so that ownership passes to the caller.
                page = new PdfPage(Doc, pageTree);
                pageTree.AddPage(page);

                var res = page;
                page = null;

                return res;
            }
            finally
            {
                page?.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    disposedValue = true;
                    pageTree?.Dispose();
                }
            }
        }
    }
}
