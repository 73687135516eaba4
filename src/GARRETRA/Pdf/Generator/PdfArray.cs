/*
 * Holds PDF array entries as preformatted strings and writes them between square brackets. Each
 * entry is followed by a space, except every fortieth, which is followed by a line break.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Documents;

namespace GARRETRA.Pdf.Generator
{
    internal class PdfArray : PdfObject
    {
        private readonly IList<string> arrayElements;

        internal PdfArray(PdfDocument doc, bool independentObject)
            : base(doc, independentObject)
        {
            arrayElements = new List<string>();
        }

        internal PdfArray(PdfDocument doc)
            : this(doc, true)
        {
        }

        internal void AddEntry(string entry)
        {
            arrayElements.Add(entry);
        }

        internal void AddEntry(int entry)
        {
            arrayElements.Add(entry.ToString(CultureInfo.InvariantCulture));
        }

        internal override void WriteObjectBody(PdfWriter writer)
        {
            writer.Write('[');
            // For example, three entries a, b and c are written as [a b c ], while exactly 40
            // entries end with a newline before the closing bracket.
            int entriesLeftOnLine = 40;
            foreach (string entry in arrayElements)
            {
                entriesLeftOnLine--;
                writer.Write(entry);
                if (entriesLeftOnLine == 0)
                {
                    entriesLeftOnLine = 40;
                    writer.Write('\n');
                }
                else
                {
                    writer.Write(' ');
                }
            }

            writer.Write(']');
        }
    }
}
