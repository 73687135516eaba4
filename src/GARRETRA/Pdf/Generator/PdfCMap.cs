/*
 * Builds a glyph-to-character CMap stream for a font in the generated PDF. The constructor takes a
 * number from a static counter to give each instance its own registry, ordering and name. It then
 * fills the stream dictionary with the type, the name and a nested CIDSystemInfo dictionary.
 * Update rewrites the stream content from scratch, wrapping a PostScript CMap header and trailer
 * around the bfchar entries that WriteMappings derives from the glyph list, so it can be called
 * again whenever the glyph set changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GARRETRA.Pdf.Generator
{
    class PdfCMap : PdfByteStream
    {
        /// <summary>
        /// Shared by all instances and incremented once per constructor call, so each CMap created
        /// in the process gets its own number; nothing resets it.
        /// </summary>
        private static int nameCounter = 0;

        private readonly string cmapName;

        private readonly string registry;
        private readonly string ordering;
        private readonly string supplement;


        public PdfCMap(PdfDocument doc)
            : base(doc)
        {
            nameCounter++;
            // D3 pads to at least three digits, so the first instance gets "GARRETRAReg001" and
            // "GARRETRAOrd001", giving the name "GARRETRAReg001-GARRETRAOrd001-000".
            this.registry = string.Format(CultureInfo.InvariantCulture, "GARRETRAReg{0:D3}", nameCounter);
            this.ordering = string.Format(CultureInfo.InvariantCulture, "GARRETRAOrd{0:D3}", nameCounter);
            this.supplement = "0";
            this.cmapName = this.registry + "-" + this.ordering + "-000";

            this.SetEntry("Type", "/CMap");
            this.SetEntry("CMapName", "/" + this.cmapName);
            // The CMap owns the dictionary and disposes it with itself.
            PdfDictionary cidSystemInfo = new PdfDictionary(doc, false);
            // Registry and Ordering are wrapped in parentheses so they are written as PDF literal
            // strings, while Supplement stays a bare number.
            cidSystemInfo.SetEntry("Registry", "(" + registry + ")");
            cidSystemInfo.SetEntry("Ordering", "(" + ordering + ")");
            cidSystemInfo.SetEntry("Supplement", supplement);

            this.SetEntry("CIDSystemInfo", cidSystemInfo, true);
        }

        /// <summary>
        /// Clears the previous content first, so each call replaces the whole stream instead of
        /// appending to it; the registry, ordering, supplement and name written here repeat the
        /// values the constructor put into the dictionary.
        /// </summary>
        internal void Update(FontInfo fontInfo, List<GlyphInfo> glyphInfoList)
        {
            this.ResetContent();
            this.AddContentLine("%!PS-Adobe-3.0 Resource-CMap");
            this.AddContentLine("%%DocumentNeededResources: ProcSet (CIDInit)");
            this.AddContentLine("%%IncludeResource: ProcSet (CIDInit");
            this.AddContentLine("%%BeginResource: CMap " + this.cmapName + ")");
            this.AddContentLine("%%Title: (" + this.cmapName + " " + this.registry + " " + this.ordering + " " + this.supplement);
            this.AddContentLine("%%Version: 1.000");
            this.AddContentLine("%%EndComments");
            this.AddContentLine("/CIDInit /ProcSet findresource begin");
            this.AddContentLine("12 dict begin");
            this.AddContentLine("begincmap");
            this.AddContentLine("/CIDSystemInfo 3 dict dup begin");
            this.AddContentLine("/Registry (" + this.registry + ") def");
            this.AddContentLine("/Ordering (" + this.ordering + ") def");
            this.AddContentLine("/Supplement " + this.supplement + " def");
            this.AddContentLine("end def");
            this.AddContentLine("/CMapName /" + this.cmapName + " def");
            this.AddContentLine("/CMapVersion 1.000");
            this.AddContentLine("/CMapType 2 def");
            this.WriteMappings(fontInfo, glyphInfoList);
            this.AddContentLine("endcmap");
            this.AddContentLine("CMapName currentdict /CMap");
            this.AddContentLine("defineresource pop");
            this.AddContentLine("end");
            this.AddContentLine("end");
            this.AddContentLine("%%EndResource");
            this.AddContentLine("%%EOF");
        }

        /// <summary>
        /// Each glyph code is mapped at most once. An entry with exactly one character maps every
        /// one of its glyphs to that character. An entry with several characters and at least one
        /// glyph maps only its first glyph to its first character. Entries with no characters add
        /// nothing, and an empty list yields no bfchar blocks.
        /// </summary>
        private void WriteMappings(FontInfo fontInfo, List<GlyphInfo> glyphInfoList)
        {
            // Der folgende Code geht davon aus, dass es pro Glyphcode nur ein Zeichen gibt.

            // Alle Glyphcodes sammeln
            List<int> glyphCodes = new List<int>();
            Dictionary<int, char> charDict = new Dictionary<int, char>();
            foreach (GlyphInfo glyphInfo in glyphInfoList)
            {
                if (glyphInfo.Chars.Count == 1)
                {

                    foreach (var glyphCode in glyphInfo.Glyphs)
                    {
                        // Skipping codes already collected keeps the first character seen for a
                        // glyph; if glyph 5 appears first under 'a' and later under 'b', it maps
                        // to 'a'.
                        if (!glyphCodes.Contains(glyphCode))
                        {
                            glyphCodes.Add(glyphCode);
                            charDict[glyphCode] = glyphInfo.Chars[0];
                        }
                    }
                }
                else if (glyphInfo.Chars.Count > 0 && glyphInfo.Glyphs.Count > 0)
                {
                    // Bricht mit der Behauptung.
                    if (!glyphCodes.Contains(glyphInfo.Glyphs[0]))
                    {
                        glyphCodes.Add(glyphInfo.Glyphs[0]);
                        charDict[glyphInfo.Glyphs[0]] = glyphInfo.Chars[0];
                    }
                }
            }

            // Sorting ascending makes the output order depend only on the glyph codes, not on the
            // order of glyphInfoList.
            glyphCodes.Sort();
            foreach (int glyphCode in glyphCodes)
            {
                // Each mapping gets its own one-entry beginbfchar block, as a ToUnicode CMap
                // takes. The glyph code and the character are written as four hex digits each.
                // For example, glyph 0x24 mapped to 'A' gives "<0024> <0041>".
                this.AddContentLine("1 beginbfchar");
                this.AddContentLine(string.Format(CultureInfo.InvariantCulture, "<{0:x04}> <{1:x04}>", glyphCode, (int)charDict[glyphCode]));
                this.AddContentLine("endbfchar");
            }
        }
    }
}
