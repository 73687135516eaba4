using System.Collections.Generic;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// The PdfWidthArray class represents the width array in a
    /// CID-Font.
    ///
    /// The width array is encoded as an ordinary PDF array.
    /// </summary>
    internal class PdfWidthArray : PdfObject
    {
        private readonly IList<string> arrayElements;
        /// <summary>
        /// Creates a new array of widths for a CID-Font.
        /// </summary>
        /// <param name="doc">The document this array should be
        /// added to</param>
        /// <param name="independentObject">Determines wheter this
        /// object should be encoded as an independent object or
        /// inside the contents of another object.</param>
        internal PdfWidthArray(PdfDocument doc, bool independentObject)
            : base(doc, independentObject)
        {
            arrayElements = new List<string>();
        }

        /// <summary>
        /// Creates a new array of widths for a CID-Font.
        ///
        /// This constructor is called when no parameter is specified,
        /// in which case the base constructor is called with true.
        /// </summary>
        /// <param name="doc">The document this array should be added to</param>
        internal PdfWidthArray(PdfDocument doc)
            : this(doc, true)
        {
            // no extra code
        }

        /// <summary>
        /// Clears the array
        /// </summary>
        internal void Clear()
        {
            // Empties the list so the same object can be refilled before it is written.
            arrayElements.Clear();
        }

        /// <summary>
        /// Adds an entry to this array of widths.
        /// </summary>
        /// <param name="entry">The entry to be added to the array</param>
        internal void AddEntry(string entry)
        {
            // The string is written verbatim, so it must already be a valid PDF number.
            arrayElements.Add(entry);
        }

        /// <summary>
        /// Writes the content of the object to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to write the object information to</param>
        /// <see cref="GARRETRA.Pdf.Generator.PdfObject.WriteObjectBody(PdfWriter)"/>
        internal override void WriteObjectBody(PdfWriter writer)
        {
            // The leading 0 is the first CID, so every entry is taken as a consecutive width
            // starting at CID 0; entries must be added in CID order with none skipped.
            writer.Write("[0 [");
            // Counts down so a newline replaces the separator after every 40th entry, keeping
            // lines short; 85 entries give two full lines of 40 and a last line of 5.
            int counter = 40;
            foreach (string s in arrayElements)
            {
                counter--;
                writer.Write(s);
                if (counter == 0)
                {
                    counter = 40;
                    writer.Write('\n');
                }

                else
                {
                    writer.Write(' ');
                }
            }
            // Closes both the inner width list and the outer array, even when no entries were
            // added, which writes "[0 []]".
            writer.Write("]]");
        }
    }
}
