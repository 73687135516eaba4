/*
 * Names the DejaVu TrueType files the tests read from a fixed system folder, and parses one of
 * them into a FontInfo built from its bytes.
 */
using System.IO;

namespace GARRETRA.Pdf.Generator.Tests
{
    /// <summary>
    /// TrueType files from Debian's fonts-dejavu-core.
    /// </summary>
    internal static class Fonts
    {
        internal const string Folder = "/usr/share/fonts/truetype/dejavu/";
        internal const string Sans = Folder + "DejaVuSans.ttf";
        internal const string SansBold = Folder + "DejaVuSans-Bold.ttf";
        internal const string SansMono = Folder + "DejaVuSansMono.ttf";

        internal static FontInfo Read(string path)
        {
            // The whole file is read into memory first, so a missing font fails here with a file
            // error.
            return new FontInfo(File.ReadAllBytes(path), 0, false, 0);
        }
    }
}
