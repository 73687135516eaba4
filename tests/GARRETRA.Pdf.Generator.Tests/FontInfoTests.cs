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

            // A glyph taken from the glyph id array is offset by the segment's idDelta, unless it
            // is 0 (missing).
            FontInfo cmapOnly = new FontInfo(CmapOnlyFont(), 0, false, 0);
            Assert.Equal(15, cmapOnly.GlyphIndex('A'));
            Assert.Equal(0, cmapOnly.GlyphIndex('B'));
        }

        /// <summary>
        /// A font of one table: a (3,1) format 4 cmap whose segment 'A' to 'B' has idDelta 5 and
        /// points into the glyph id array [10, 0]; the 0xFFFF segment ends it.
        /// </summary>
        private static byte[] CmapOnlyFont()
        {
            ushort[] words =
            {
                1, 0, 1, 0, 0, 0,                          // offset table, one table
                0x636D, 0x6170, 0, 0, 0, 28, 0, 48,        // "cmap" at 28, 48 bytes long
                0, 1, 3, 1, 0, 12,                         // one (3,1) subtable, 12 bytes in
                4, 36, 0, 4, 0, 0, 0,                      // format 4, 36 bytes, 2 segments
                0x42, 0xFFFF, 0, 0x41, 0xFFFF,             // end codes, pad, start codes
                5, 1, 4, 0,                                // idDelta, idRangeOffset
                10, 0                                      // glyph id array
            };
            byte[] bytes = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            {
                bytes[2 * i] = (byte)(words[i] >> 8);
                bytes[2 * i + 1] = (byte)words[i];
            }
            return bytes;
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
