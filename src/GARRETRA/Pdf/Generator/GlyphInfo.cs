using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Orders by index, the position the glyph was recorded in, not by glyph id.
    /// </summary>
    internal class GlyphInfo : IComparable<GlyphInfo>
    {
        private readonly int index;
        private readonly FontInfo fontInfo;
        private readonly List<int> glyphs = new List<int>();
        private readonly List<char> chars = new List<char>();


        public GlyphInfo(FontInfo fontInfo, char c, int glyph, int index)
        {
            this.fontInfo = fontInfo;
            chars.Add(c);
            this.glyphs.Add(glyph);
            this.index = index;
        }

        public GlyphInfo(FontInfo fontInfo, char c, List<int> glyphs, int index)
        {
            this.fontInfo = fontInfo;
            chars.Add(c);
            this.glyphs.AddRange(glyphs);
            this.index = index;
        }

        public GlyphInfo(FontInfo fontInfo, string chars, int glyph, int index)
        {
            this.fontInfo = fontInfo;
            this.chars.AddRange(chars);
            glyphs.Add(glyph);
            this.index = index;
        }

        /// <summary>
        /// Sum of advances in font units for every glyph that makes up this entry.
        /// </summary>
        public float GetWidth()
        {
            float width = 0;
            foreach (int i in glyphs)
                width += fontInfo.GlyphWidth(i);
            return width;
        }


        /// <summary>
        /// The char (or chars) corresponding to this glyph.
        /// Used to rebuild text strings to extract in a string.
        /// While one glyph in a font file may correspond to multiple chars it is very rare and they should usually not be seperated.
        /// </summary>
        public ReadOnlyCollection<char> Chars => chars.AsReadOnly();


        /// <summary>
        /// A list of gyph indexes.
        /// 
        /// When we print a string we build a list of glyphs and this is use to map them to chars to draw to UI and then extract back to PDF and vice versa for import. 
        /// </summary>
        /// <value>
        /// The glyphs.
        /// </value>
        public ReadOnlyCollection<int> Glyphs => glyphs.AsReadOnly();

        /// <summary>
        /// This glyphs font (ie glyphs are not shared between fonts).
        /// </summary>
        /// <value>
        /// The font information.
        /// </value>
        public FontInfo FontInfo => fontInfo;

        public int CompareTo(GlyphInfo other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            return index.CompareTo(other.index);
        }
    }
}
