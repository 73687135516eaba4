/*
 * Checks that ScriptAdjust.GetGlyphs maps each character of a string, the space included, to one
 * glyph, and that sorting the list restores text order.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GARRETRA.Pdf.Generator.Tests
{
    public class ScriptAdjustTests
    {
        [Fact]
        public void OneGlyphPerCharacterInTextOrder()
        {
            FontInfo font = Fonts.Read(Fonts.Sans);
            List<GlyphInfo> glyphs = ScriptAdjust.GetGlyphs("WA W", font);

            Assert.Equal(new[] { 'W', 'A', ' ', 'W' }, glyphs.Select(g => g.Chars.Single()));
            // In DejaVu Sans, 'W' is glyph 58, 'A' is 36 and the space is 3.
            Assert.Equal(new[] { 58, 36, 3, 58 }, glyphs.Select(g => g.Glyphs.Single()));
            Assert.Equal(2025f, glyphs[0].GetWidth());

            // DrawString sorts the list; the order is the characters' positions, not glyph ids.
            glyphs.Reverse();
            // Both W entries share glyph 58, so only position-based ordering gives back "WA W".
            glyphs.Sort();
            Assert.Equal("WA W", new string(glyphs.Select(g => g.Chars.Single()).ToArray()));
        }
    }
}
