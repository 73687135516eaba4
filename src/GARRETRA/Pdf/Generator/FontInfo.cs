/*
 * Parses a TrueType font held in a byte array into the metrics, style flags and character-to-glyph
 * map that PDF font output needs. The constructor walks the table directory once and hands the
 * name, OS/2, head, hhea, cmap and post tables to their readers, which fill the private fields.
 * The hmtx table is only located during that walk and is read afterwards, once hhea has supplied
 * the metric count. GlyphIndex then maps a character through the stored format 4 cmap arrays, and
 * GlyphWidth looks up the advance width of the resulting glyph in font units. Multi-byte values
 * are read big-endian by the static helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    ///     Information about a font retreived from reading the embedded binary .ttf font
    /// </summary>
    public class FontInfo
    {
        private IList<int> widths;
        private IList<int> lsbs;
        private string[] internalNames;
        private double italicAngle;
        private short typoLineGap;
        private short winAscent;
        private short winDescent;
        private short capsHeight;
        private bool canEmbed;
        private bool canSubset;
        private bool fixedPitch;
        private bool isItalic;
        private bool isBold;
        /// <summary>
        /// Stays null until an OS/2 table of version 1 or later is read; until then IsSymbolic
        /// falls back to whether a (3,0) cmap record was seen.
        /// </summary>
        private bool? isSymbolic;
        private bool hasSymbolicEncoding;
        private bool isSerif;
        private Rect bbox;
        private ushort[] cMapEndCount;
        private ushort[] cMapStartCount;
        private ushort[] cMapIdDelta;
        private ushort[] cMapIdRangeOffset;
        private ushort[] cMapGlyphIdArray;
        private readonly bool fromTtc;
        private readonly ushort ttcIndex;
        /// <summary>
        /// Starts at 1 so that a font without a head table still gives a non-zero divisor when
        /// widths are scaled by units per em.
        /// </summary>
        private ushort unitsPerEm = 1;

        internal FontInfo(byte[] bytes, int fontOffset, bool fromTtc, ushort ttcIndex)
        {
            this.fromTtc = fromTtc;
            this.ttcIndex = ttcIndex;
            ReadFontInfo(bytes, fontOffset);
        }

        /// <summary>
        /// Each access wraps the list in a new read-only view, so callers can read the parsed
        /// widths but not change them.
        /// </summary>
        internal IList<int> Widths => new ReadOnlyCollection<int>(widths);

        internal double ItalicAngle => italicAngle;

        /// <summary>
        ///     Gets the size of the em-square.
        /// </summary>
        /// <value>
        ///     The number of font units per em.
        /// </value>
        [CLSCompliant(false)]
        public ushort UnitsPerEm => unitsPerEm;

        internal string[] FontNames => internalNames;

        internal bool IsFixedPitch => fixedPitch;

        internal bool IsSerif => isSerif;

        internal bool IsSymbolic => isSymbolic ?? hasSymbolicEncoding;

        internal bool IsScript => false;

        internal bool IsNonSymbolic => !IsSymbolic;

        internal bool IsItalic => isItalic;

        internal bool IsAllCap => false;

        internal bool IsSmallCap => false;

        internal bool IsBold => isBold;

        internal bool CanEmbed => canEmbed;

        internal bool CanSubset => canSubset;

        internal short StemV => 81;

        internal Rect BBox => bbox;

        public short LineGap => typoLineGap;

        public short Ascent => winAscent;

        /// <summary>
        /// winDescent is stored as a positive distance below the baseline, so it is negated here: a
        /// stored 500 gives -500.
        /// </summary>
        public short Descent => (short)(winDescent * -1);

        internal bool FromTtc => fromTtc;

        internal ushort TtcIndex => ttcIndex;

        internal short CapsHeight => capsHeight;


        private void ReadFontInfo(byte[] bytes, int fontOffset)
        {
            widths = new List<int>();
            lsbs = new List<int>();

            ushort numTables = ReadUInt16(bytes, 4 + fontOffset);
            // This placeholder is kept when the directory has no name table.
            internalNames = new[] { "Font_Name_Table_Not_Read" };

            uint numberOfHMetrics = 0;
            uint hmtxOffset = 0;

            for (int i = 0; i < numTables; i++)
            {
                // Table records are 16 bytes (tag, checksum, offset, length) and follow the
                // 12-byte offset subtable, so record i starts 12 + 16*i bytes into the font. The
                // offset read at +8 is used as a position in bytes as is, without adding
                // fontOffset.
                int tableDirLoc = 12 + (i * 16) + fontOffset;
                string tag = Encoding.ASCII.GetString(bytes, tableDirLoc, 4);
                uint tbloffset = ReadUInt32(bytes, tableDirLoc + 8);

                // Tags are compared ignoring case, so "os/2" matches OS/2 and "Post" matches the
                // post table.
                if (string.Compare("name", tag, StringComparison.OrdinalIgnoreCase) == 0)
                    internalNames = ReadFontName(bytes,(int)tbloffset);
                else if (string.Compare("os/2", tag, StringComparison.OrdinalIgnoreCase) == 0)
                    ReadOS2(bytes, tbloffset);
                else if (string.Compare("hmtx", tag, StringComparison.OrdinalIgnoreCase) == 0)
                    hmtxOffset = tbloffset;
                else if (string.Compare("head", tag, StringComparison.OrdinalIgnoreCase) == 0)
                    ReadHead(bytes, tbloffset);
                else if (string.Compare("hhea", tag, StringComparison.OrdinalIgnoreCase) == 0)
                    numberOfHMetrics = ReadHorizontalHeader(bytes, tbloffset);
                else if (string.Compare("cmap", tag, StringComparison.OrdinalIgnoreCase) == 0)
                { //Well-formed fonts are expected to have the MS (3,1) cmap subtable.
                    //Fonts with the Unicode platform (0,3) mapping are also possible, as long as they are well formed.
                    //If a font has both a (3,1) and (0,3) cmap, these two cmaps should be functionally equivalent.
                    ReadCMap(bytes, tbloffset);
                }
                else if (string.Compare("Post", tag, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ReadPostScript(bytes, tbloffset);
                }
            }

            //hhea must be read before hmtx - as such we have to calculate the offsets first then read
            if (hmtxOffset > 0)
            {
                // If no hmtx table was found, widths stays empty and GlyphWidth returns 0 for
                // every glyph.
                ReadHMetrics(bytes, hmtxOffset, numberOfHMetrics);
            }
        }

        private void ReadPostScript(byte[] bytes, uint tableOffset)
        {
            // post stores italicAngle as a 16.16 fixed value at offset 4 and isFixedPitch as a
            // 32-bit value at offset 12, where any non-zero value means monospaced.
            italicAngle = ReadFixed(bytes, tableOffset + 4);
            fixedPitch = ReadUInt32(bytes, tableOffset + 12) != 0;
        }

        private uint ReadHorizontalHeader(byte[] bytes, uint tableOffset)
        {
            // numberOfHMetrics sits at offset 34 of hhea and gives how many full advance/bearing
            // pairs hmtx holds.
            return ReadUInt16(bytes, tableOffset + 34);
        }

        private void ReadCMap(byte[] bytes, uint tableOffset)
        {
            ReadUInt16(bytes, tableOffset); //version
            ushort numberSubTables = ReadUInt16(bytes, tableOffset + 2);

            // Encoding records are 8 bytes each (platform ID, encoding ID, 32-bit offset) and
            // start right after the 4-byte cmap header; their offsets are relative to the start of
            // the cmap table.
            uint subTableOffset = tableOffset + 4;
            while (numberSubTables-- > 0)
            {
                var platformId = ReadUInt16(bytes, subTableOffset);
                ushort specificID = ReadUInt16(bytes, subTableOffset + 2);
                // IsSymbolic uses this flag only when no OS/2 value of version 1 or later was
                // read, whichever table comes first.
                if (platformId == 3 && specificID == 0)
                {
                    hasSymbolicEncoding = true;
                }
                if (platformId == 3)
                {
                    // Only the first Windows record with encoding 0 or 1 is parsed; the method
                    // returns after it, so a later (3,1) record is ignored once a (3,0) record has
                    // been taken.
                    if (specificID == 1 || specificID == 0)
                    {
                        uint offset = ReadUInt32(bytes, subTableOffset + 4);
                        ReadWindowsCMap(bytes, tableOffset + offset);
                        return;
                    }
                }
                subTableOffset += 8;
            }
        }

        private void ReadWindowsCMap(byte[] bytes, uint tableOffset)
        {
            // Only format 4 (segment mapping to delta values) is parsed; any other format leaves
            // the cmap arrays null, and GlyphIndex then returns 0.
            if (ReadUInt16(bytes, tableOffset) != 4) return;
            
            ushort length = ReadUInt16(bytes, tableOffset + 2);
            var segCountX2 = ReadUInt16(bytes, tableOffset + 6);
            var segCount = (ushort) (segCountX2/2);
            cMapEndCount = new ushort[segCount];
            cMapStartCount = new ushort[segCount];
            cMapIdDelta = new ushort[segCount];
            cMapIdRangeOffset = new ushort[segCount];
            // The glyph ID array fills whatever the table length leaves after the 16 bytes of
            // fixed fields and padding and the four per-segment arrays. For example, length 64
            // with 4 segments gives (64 - 48) / 2 = 8 entries.
            cMapGlyphIdArray = new ushort[(length-(16+(segCount*8)))/2];
            
            
            // endCode starts at offset 14; the 2-byte reservedPad after it is why the other arrays
            // start at 16 plus multiples of segCount*2.
            ReadUInt16Array(bytes, tableOffset + 14, cMapEndCount);
            ReadUInt16Array(bytes, tableOffset + 16 + (segCount*2), cMapStartCount);
            ReadUInt16Array(bytes, tableOffset + 16 + (segCount*4), cMapIdDelta);
            ReadUInt16Array(bytes, tableOffset + 16 + (segCount*6), cMapIdRangeOffset);
            ReadUInt16Array(bytes, tableOffset + 16 + (segCount*8), cMapGlyphIdArray);
        }

        private static void ReadUInt16Array(byte[] bytes, long offset, ushort[] dest)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                dest[i] = ReadUInt16(bytes, offset + (i * 2));
            }
        }
        /// <summary>
        ///     Retreives the gyph index for a charater from the cmap - used to convert chars to glyphIndexes
        /// </summary>
        /// <returns>
        ///     glyphIndex
        /// </returns>
        public int GlyphIndex(int character)
        {
            // Without a parsed format 4 cmap, every character maps to glyph 0, the missing glyph.
            if (cMapIdRangeOffset == null || cMapIdRangeOffset.Length < 1)
                return 0; //fixed width font possible?
            if (IsSymbolic)
            {
                // Shifts the code into the 0xF000 range before lookup, so 'A' (0x41) is looked up
                // as 0xF041.
                character += 0xF000; //++Xerces - Workaround for use with PDF Symbol fonts
            }

            int segment;
            int count = cMapEndCount.Length; 
            // Segments are sorted by end code, so the first segment whose end is at or above the
            // character is the only one that can hold it. If that segment starts above the
            // character, the character is unmapped.
            for (segment = 0; segment < count; segment++)
            {
                if (character <= cMapEndCount[segment])
                    break;
            }
            if (segment == count || character < cMapStartCount[segment])
                return 0;
            
            // Reaching this line means 0 <= character <= 0xFFFF, since the character passed both
            // the end and start checks, so the cast loses nothing.
            ushort glyph = (ushort)character;
            if (cMapIdRangeOffset[segment] == 0)
            {
                // idDelta is added modulo 65536, so a stored 0xFFE3 acts as -29: 'A' (0x41) in
                // such a segment gives (65 + 65507) % 65536 = 36.
                return (glyph + cMapIdDelta[segment]) % 65536;
            }
            else
            {
                // idRangeOffset is a byte offset measured from its own slot in the idRangeOffset
                // array; halving it and subtracting the slots left in that array (count - segment)
                // turns it into an index into cMapGlyphIdArray. A glyph found there other than 0
                // (missing) takes idDelta too.
                int index = character - cMapStartCount[segment] + (cMapIdRangeOffset[segment] / 2) - (count - segment);
                if (index >= 0 && index < cMapGlyphIdArray.Length)
                    return cMapGlyphIdArray[index] == 0 ? 0 : (cMapGlyphIdArray[index] + cMapIdDelta[segment]) % 65536;

                //Error !!
                return 0;
                
            }
        }

        private void ReadHead(byte[] bytes, uint tableOffset)
        {
            ReadUInt32(bytes, tableOffset + 12);// should be equal to 0x5F0F3CF5;
            // head keeps unitsPerEm at offset 18 and the signed xMin, yMin, xMax and yMax bounds
            // at offsets 36 to 42, all in font units.
            unitsPerEm = ReadUInt16(bytes, tableOffset + 18);
            //Apple default  ... we hope
            if (unitsPerEm == 0)
                unitsPerEm = 2048;
            var minX = ReadInt16(bytes, tableOffset + 36);
            var minY = ReadInt16(bytes, tableOffset + 38);
            var maxX = ReadInt16(bytes, tableOffset + 40);
            var maxY = ReadInt16(bytes, tableOffset + 42);
            bbox = new Rect(minX, minY, maxX, maxY);
        }

        private void ReadHMetrics(byte[] bytes, uint tableOffset, uint numberOfHMetrics)
        {
            for (uint l = 0; l < numberOfHMetrics; l++)
            {
                // Each hmtx entry is 4 bytes: an unsigned advance width followed by a signed left
                // side bearing. Glyphs beyond numberOfHMetrics have no entry here.
                ushort w = ReadUInt16(bytes, tableOffset + (l *4));
                widths.Add(w);
                short lsb = ReadInt16(bytes, tableOffset + (l*4) + 2);
                lsbs.Add(lsb);
            }
        }

        internal static uint ReadUInt32(byte[] bytes, long offset)
        {
            // Returns 0 instead of throwing when the four bytes would run past the end of the
            // array.
            if (bytes.Length > (offset + 3))
                return (uint)(((uint)bytes[offset] << 24) +
                              (uint)(bytes[offset + 1] << 16) +
                              (uint)(bytes[offset + 2] << 8) +
                              bytes[offset + 3]);
            return 0;
        }

        static ushort ReadUInt16(byte[] bytes, long offset )
        {
            return (ushort)((bytes[offset]<<8) + bytes[offset+1]);
        }

        private static short ReadInt16(byte[] bytes, long offset)
        {
            // The cast to short reads the high bit as the sign, so bytes FF 38 give 0xFF38 = -200.
            return (short)((bytes[offset] << 8) + bytes[offset + 1]);
        }

        private static double ReadFixed(byte[] bytes, long offset)
        {
            var integerPart = ReadInt16(bytes, offset);
            // The signed integer part and the unsigned fraction add up, e.g. -12 with 0x8000
            // gives -11.5.
            return integerPart + (ReadUInt16(bytes, offset + 2)/65536.0);
        }

        private void ReadOS2(byte[] bytes, uint tableOffset)
        {
            var version = ReadUInt16(bytes, tableOffset);
            var fsType = ReadUInt16(bytes, tableOffset + 8);
            // Bits 1 to 3 of fsType give the embedding level, and only the value 2 on its own
            // turns embedding off. For example, 0x0002 gives false, while 0x0000, 0x0004, 0x0008
            // and 0x0006 give true.
            canEmbed = (fsType & 0x0E) != 2;
            // Bit 8 (0x0100) forbids subsetting; when it is set, FontSubsetter is told not to
            // subset and returns the whole file.
            canSubset = (fsType & 0x0100) != 0x0100;
            
            ushort fsselection = ReadUInt16(bytes, tableOffset + 62);
            ReadFSSelection(fsselection);
            typoLineGap = ReadInt16(bytes, tableOffset + 72);
            // A negative sTypoLineGap is clamped to 0, so LineGap is never negative.
            if (typoLineGap < 0) typoLineGap = 0; 
            winAscent = ReadInt16(bytes, tableOffset + 74);
            winDescent = ReadInt16(bytes, tableOffset + 76);
            // sCapHeight exists only from OS/2 version 2 on, so older tables report 0.
            if (version > 1)
            {
                capsHeight = ReadInt16(bytes, tableOffset + 88);
            }
            else
            {
                capsHeight = 0;
            }

            if (version > 0)
            {
                uint codePageRangeHigh = ReadUInt32(bytes, tableOffset + 78);
                // Bit 31 of the 32-bit code-page range at offset 78 marks the symbol character
                // set. A version 0 table has no such field, which leaves isSymbolic null.
                isSymbolic = (codePageRangeHigh & 0x80000000) == 0x80000000;

            }

            // PANOSE starts at offset 32. Any value of its second byte below 11 counts as serif,
            // which includes 0 and 1.
            var pan1 = bytes[tableOffset + 32 + 1]; //Second byte is serif-sans-script
            //Toy,symbol,script indicate serifs or decoritive fonts
            isSerif = pan1 < 11;
        }

        private void ReadFSSelection(ushort fsselection)
        {
            // fsSelection bit 0 means italic and bit 5 means bold.
            isItalic = (fsselection & 0x01) == 1;
            isBold = (fsselection & 0x20) == 0x20;
        }


        private static string[] ReadFontName(byte[] bytes, int tableOffset)
        {
            var names = new List<string>();
            ReadUInt16(bytes, tableOffset);
            var count = ReadUInt16(bytes, tableOffset + 2);
            // The name table header holds format, count and string storage offset, 16 bits each.
            // The 12-byte name records follow from offset 6, with nameID at +6, length at +8 and
            // string offset at +10 within each record.
            var startOfStrings = ReadUInt16(bytes, tableOffset + 4);

            for (int i = 0; i < count; i++)
            {
                int recordStart = (i * 12) + 6;
                var platID = ReadUInt16(bytes, tableOffset + recordStart);
                var nameID = ReadUInt16(bytes, tableOffset + recordStart + 6);
                var strLen = ReadUInt16(bytes, tableOffset + recordStart + 8);
                var strOffset = ReadUInt16(bytes, tableOffset + recordStart + 10);
                // Only the family names (name ID 1) of the Windows platform are kept, decoded as
                // UTF-16BE; string offsets are relative to the string storage offset in the table
                // header.
                if (nameID == 1 && platID == 3)
                {
                    var fname = Encoding.BigEndianUnicode.GetString(bytes, tableOffset + startOfStrings + strOffset,
                        strLen);
                    // Identical names from different records are added only once, in the order
                    // they are read.
                    if (!names.Contains(fname))
                        names.Add(fname);
                }
            }
            // Without a Windows family name the array holds this placeholder, so callers always
            // get at least one entry.
            if (names.Count == 0)
                names.Add("Name_Not_Found");
            return names.ToArray();
        }

        internal float GlyphWidth(int glyph)
        {
            // Negative or out-of-range glyphs take the last width in hmtx, which in the hmtx
            // layout is also the advance of every glyph past numberOfHMetrics.
            if (glyph < 0 || glyph >= Widths.Count)
            {
                //Assume its a space
                if (Widths.Count > 0)
                    return Widths[Widths.Count - 1];

                //Or some other quite appropriate value (?!)
                return 0;
            }
            return Widths[glyph];
        }
    }


}
