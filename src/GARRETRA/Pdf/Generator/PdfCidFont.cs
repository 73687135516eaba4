using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// PDF CIDFont.
    /// A font whose glyph descriptions are identified by character collection and CID, rather than by glyph name
    /// </summary>
    internal class PdfCidFont : PdfDictionary
    {
        private readonly PdfFontDescriptor descriptor;
        private readonly List<GlyphInfo> keepList;
        private readonly PdfWidthArray widthArray;
        private readonly string fontFile;
        private readonly bool bold;
        private readonly bool italic;
        private readonly string pdfName;
        private string baseFontName;
        private readonly string fontLookupName;
        private bool disposedValue;

        internal PdfCidFont(PdfDocument doc, string fontName, bool italic, bool bold, bool trueType) : base(doc)
        {
            fontFile = FontDirectory.FindFont(fontName, italic, bold);
            this.bold = bold;
            this.italic = italic;
            fontLookupName = fontName;
            pdfName = "F" + doc.GetFontID();
            SetEntry("Type", "/Font");
            if (trueType)
                SetEntry("Subtype", "/CIDFontType2");
            else
                SetEntry("Subtype", "/CIDFontType0");
            widthArray = new PdfWidthArray(doc);
            SetEntry("W", widthArray.Reference);

            PdfDictionary cidSystemInfo = null;
            try
            {
                cidSystemInfo = new PdfDictionary(doc, false);
                // Values are written verbatim, so the leading space and PDF string parentheses are
                // part of each value.
                cidSystemInfo.SetEntry("Registry", " (Adobe)");
                cidSystemInfo.SetEntry("Ordering", " (Identity)");
                cidSystemInfo.SetEntry("Supplement", " 0");
                SetEntry("CIDSystemInfo", cidSystemInfo);
                // Ownership has passed to this dictionary; clearing the local stops the finally
                // block from disposing it.
                cidSystemInfo = null;
            }
            finally
            {
                cidSystemInfo?.Dispose();
            }

            descriptor = new PdfFontDescriptor(doc);
            SetEntry("FontDescriptor", descriptor);
            
            keepList = new List<GlyphInfo>();
        }


        /// <summary>
        /// Used to build a reference for use in a drawing text to the font eg G1 (0 1 R) Tf ie Using F1 destinate spec the use "G1"
        /// </summary>
        /// <value>
        /// The name of the PDF.
        /// </value>
        internal string PdfName => pdfName;

        /// <summary>
        /// The final font name - only set once the Update method has been called
        /// </summary>
        /// <value>
        /// Subset tag + Font name
        /// Error::  e.g. "VRIBNG+Anonymous Pro" (without the quotes)
        /// </value>
        /// <remarks>
        /// Not sure is only thing that matter is that it is the same name as is written to the file.
        /// Observed formate is
        /// SUBSET-TAG+FONT_NAME
        /// SUBSET-TAG = a 6 (uppercase) character seudo  randon string  {e.g. VRIBNG}
        /// FONT_NAME = Name of the font
        /// </remarks>
        internal string BaseFontName => baseFontName;


        /// <summary>
        /// We dont know the glphs that we must include in this font - until we have finished an generated the page streams.
        /// But we could we where in the code this opperation needs to take place.
        /// We assume that a when a change of page is happening any other page dependant operation is pausaed for both the
        /// source and destination document.
        /// So to keep any of my code sane we put here where true type tables are updated to only include the glyphs we actually need.
        /// </summary>
        /// <remarks>Not sure that this is really a good idea anymore!!?</remarks>
        internal FontInfo Update()
        {
            byte[] data;
            FontInfo fi;
            ushort unitsPerEm;
            try
            {
                //We include the notdef glpyh ' ' (probably why Acrobat would not open my test mergs)
                var fontInfo = FontDirectory.FindFontInfo(fontLookupName, italic, bold);
                // The space glyph always goes into the subset; it is added again on every call to
                // Update.
                keepList.Add(new GlyphInfo(fontInfo, ' ', fontInfo.GlyphIndex(32), 0));

                // get keep list.
                var keeps = new List<short>();
                foreach (GlyphInfo gi in keepList)
                {
                    foreach (int glyph in gi.Glyphs)
                    {
                        // Keep list entries are 16-bit glyph ids; larger indices would wrap when
                        // cast to short.
                        keeps.Add((short)glyph);
                    }
                }

                // Sorted before being passed to CreateFontPackage.
                keeps.Sort();
                data = FontSubsetter.CreateFontPackage(fontFile, keeps, fontInfo.FromTtc, fontInfo.TtcIndex,
                    fontInfo.CanSubset);
            }
            catch (AccessViolationException)
            {
                // A native fault during subsetting falls back to embedding the whole font file.
                data = File.ReadAllBytes(fontFile);
            }

            // The returned bytes are parsed again so that widths and metrics match the data that
            // is actually embedded.
            fi = new FontInfo(data, 0, false, 0);
            unitsPerEm = fi.UnitsPerEm;
           
            baseFontName = PdfDocument.CreateFontName(fontLookupName, Doc.GetFontID());
            SetEntry("BaseFont", "/" + baseFontName);

            //Takes the first non-zero glyph width as default width - and writes it to DW - needs to be done befor the widthArray is updated
            if (fi.Widths.Count > 0)
            {
                var defaultWidth = 0;
                foreach (int w in fi.Widths)
                {
                    if (w != 0)
                    {
                        defaultWidth = w;
                        break;
                    }
                }

                // Widths are scaled to 1/1000 em and rounded, e.g. 1229 units at 2048 per em gives
                // 600.
                SetEntry("DW",
                    ((int)(defaultWidth * 1000 / (double)unitsPerEm + 0.5)).ToString(CultureInfo.InvariantCulture));
            }

            //Now update the widths array.
            widthArray.Clear();
            // One entry per hmtx metric in glyph order, scaled to 1/1000 em.
            foreach (int width in fi.Widths)
                widthArray.AddEntry(((int)((width * 1000) / (double)unitsPerEm + 0.5)).ToString(CultureInfo.InvariantCulture));

            //Update the font descriptor.
            descriptor.Update(fi, data, baseFontName);
            return fi;
        }

        internal List<GlyphInfo> KeepList
        {
            get { return keepList; }
        }

        /// <summary>
        /// Two entries count as equal when their glyph sequences are equal, whatever their
        /// characters.
        /// </summary>
        internal bool AlreadyAdded(GlyphInfo testGlyph)
        {
            foreach(GlyphInfo currentGlyph in keepList)
            {
                if (testGlyph.Glyphs.Count == currentGlyph.Glyphs.Count)
                {
                    bool equal = true;
                    for (int i = 0; i < testGlyph.Glyphs.Count; i++)
                    {
                        if (testGlyph.Glyphs[i] != currentGlyph.Glyphs[i])
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                        return true;
                }
            }

            return false;
        }

        internal void Add(GlyphInfo glyphs)
        {
            if (!AlreadyAdded(glyphs))
            {
                keepList.Add(glyphs); 
            }
        }

        internal void Add(GlyphInfo[] glyphs)
        {
            foreach (GlyphInfo glyph in glyphs)
            {
                Add(glyph);
            }
        }

        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    disposedValue = true;
                    descriptor?.Dispose();
                }
            }
        }

        #endregion
    }
}
