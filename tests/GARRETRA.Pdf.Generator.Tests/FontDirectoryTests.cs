using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace GARRETRA.Pdf.Generator.Tests
{
    /// <summary>
    /// FontDirectory scans once per process, so the registered fonts are set up once, before the
    /// first lookup: on Mono, Registry.LocalMachine lives in the folder MONO_REGISTRY_PATH names.
    /// </summary>
    public class FontDirectoryTests
    {
        private const string FontsKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts";

        static FontDirectoryTests()
        {
            string root = Path.Combine(Path.GetTempPath(), "FontDirectoryTests" + Guid.NewGuid().ToString("N"));
            string fontsFolder = Path.Combine(root, "Fonts");
            Directory.CreateDirectory(fontsFolder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("windir", root);
            // A bare file name is found in %windir%\Fonts.
            File.Copy(Fonts.SansBold, Path.Combine(fontsFolder, "DejaVuSans-Bold.ttf"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FontsKey))
            {
                key.SetValue("DejaVu Sans (TrueType)", Fonts.Sans);
                key.SetValue("DejaVu Sans Bold (TrueType)", "DejaVuSans-Bold.ttf");
            }
            // A cache left by an earlier run would be read instead of the registry. The new one is
            // held open, as another process may hold it, so the scan cannot save what it found and
            // every lookup below must answer all the same.
            File.Delete(Path.GetTempPath() + "ElroriaFontCache.bin");
            CacheHeldOpen = new FileStream(Path.GetTempPath() + "ElroriaFontCache.bin", FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        private static readonly FileStream CacheHeldOpen;

        [Fact]
        public void FindsRegisteredFontsByFamilyAndStyle()
        {
            Assert.Equal(Fonts.Sans, FontDirectory.FindFont("DejaVu Sans", false, false));
            Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("windir"), "Fonts", "DejaVuSans-Bold.ttf"),
                FontDirectory.FindFont("dejavu sans", false, true));
            Assert.True(FontDirectory.FindFontInfo("DejaVu Sans", false, true).IsBold);
            Assert.Contains("DEJAVU SANS", FontDirectory.PlainFonts());
        }

        [Fact]
        public void MissingStyleFallsBackToThePlainFace()
        {
            Assert.Equal(Fonts.Sans, FontDirectory.FindFont("DejaVu Sans", true, false));
            Assert.Equal(Fonts.Sans, FontDirectory.FindFont("DejaVu Sans", true, true));
            FontInfo info = FontDirectory.FindFontInfo("DejaVu Sans", true, false);
            Assert.False(info.IsItalic);
            Assert.False(info.IsBold);
        }

        [Fact]
        public void UnknownFamilyFindsNothing()
        {
            Assert.Equal(string.Empty, FontDirectory.FindFont("No Such Family", false, false));
            Assert.Null(FontDirectory.FindFontInfo("No Such Family", false, false));
        }
    }
}
