using Xunit;

namespace GARRETRA.Pdf.Generator.Tests
{
    /// <summary>
    /// The expected values are those the font files hold in their name, head, OS/2, post, cmap and
    /// hmtx tables.
    /// </summary>
    public class FontInfoTests
    {
        [Fact]
        public void ReadsFamilyNameMetricsAndStyle()
        {
            FontInfo plain = Fonts.Read(Fonts.Sans);
            Assert.Equal(new[] { "DejaVu Sans" }, plain.FontNames);
            Assert.Equal(2048, plain.UnitsPerEm);
            Assert.Equal(1901, plain.Ascent);
            Assert.Equal(-483, plain.Descent);
            Assert.Equal(410, plain.LineGap);
            Assert.False(plain.IsBold);
            Assert.False(plain.IsItalic);
            Assert.False(plain.IsSerif);
            Assert.False(plain.IsSymbolic);
            Assert.False(plain.IsFixedPitch);
            Assert.True(plain.CanEmbed);

            FontInfo bold = Fonts.Read(Fonts.SansBold);
            Assert.Equal(new[] { "DejaVu Sans" }, bold.FontNames);
            Assert.True(bold.IsBold);
            Assert.False(bold.IsItalic);

            Assert.True(Fonts.Read(Fonts.SansMono).IsFixedPitch);
        }

        [Fact]
        public void MapsCharactersToGlyphsAndWidths()
        {
            FontInfo font = Fonts.Read(Fonts.Sans);
            Assert.Equal(36, font.GlyphIndex('A'));
            Assert.Equal(1401f, font.GlyphWidth(36));
            // A character outside every cmap segment has no glyph.
            Assert.Equal(0, font.GlyphIndex(0xE000));
        }

        [Fact]
        public void GlyphsPastTheLongMetricsTakeTheLastWidth()
        {
            // The monospaced face lists 4 long metrics; every later glyph shares the last advance.
            FontInfo mono = Fonts.Read(Fonts.SansMono);
            Assert.Equal(4, mono.Widths.Count);
            Assert.Equal(1233f, mono.GlyphWidth(mono.GlyphIndex('W')));
        }
    }
}
