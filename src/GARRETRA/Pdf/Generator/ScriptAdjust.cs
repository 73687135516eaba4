using System.Collections.Generic;

namespace GARRETRA.Pdf.Generator
{
    internal static class ScriptAdjust
    {
        /// <summary>
        /// One glyph per character of text, in order, each indexed by its character's position, so
        /// the layout code can map glyphs back to the text.
        /// </summary>
        internal static List<GlyphInfo> GetGlyphs(string text, FontInfo fontInfo)
        {
            var glyphs = new List<GlyphInfo>(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                glyphs.Add(new GlyphInfo(fontInfo, text[i], fontInfo.GlyphIndex(text[i]), i));
            }
            return glyphs;
        }
    }
}
