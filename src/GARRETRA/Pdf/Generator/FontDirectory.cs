/*
 * Maps font names to font file paths and parsed FontInfo records in four style tables (plain,
 * bold, italic, bold italic), keyed by the upper-case invariant name. The first lookup runs Init,
 * which loads the path tables from a binary cache in the temp folder and falls back to
 * SearchForFonts, a scan of the fonts registered in the Windows registry that also rewrites the
 * cache. A lookup miss triggers one more scan per process, guarded by reReadFonts; after that,
 * misses return an empty string or null. FontInfo records are parsed from the file on first
 * request and kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Security;
using Microsoft.Win32;

namespace GARRETRA.Pdf.Generator
{
	internal static class FontDirectory
	{
		private const string CacheHeader = "FontCache";

		/// <summary>
		/// Null until Init or a scan fills them; the public methods test only plainFonts to decide
		/// whether to initialize.
		/// </summary>
		static Dictionary<string, string> plainFonts;
		static Dictionary<string, string> boldFonts;
		static Dictionary<string, string> italicFonts;
		static Dictionary<string, string> boldItalicFonts;

		/// <summary>
		/// Created eagerly because the cache stores only paths, so after a cache load these fill
		/// only as FindFontInfo parses files.
		/// </summary>
		static Dictionary<string, FontInfo> plainFontsInfo = new Dictionary<string, FontInfo>();
		static Dictionary<string, FontInfo> boldFontsInfo = new Dictionary<string, FontInfo>();
		static Dictionary<string, FontInfo> italicFontsInfo = new Dictionary<string, FontInfo>();
		static Dictionary<string, FontInfo> boldItalicFontsInfo = new Dictionary<string, FontInfo>();

		/// <summary>
		/// True until the first scan; it limits rescans on a miss to one, which also ends the
		/// recursive lookups.
		/// </summary>
		static bool reReadFonts = true;

		public static string FindFont(string fontName, bool italic, bool bold)
		{
			if (plainFonts == null)
				Init();

			fontName = fontName.ToUpper(CultureInfo.InvariantCulture);

			// A styled request falls back to the plain table: bold "ARIAL" with only a plain
			// "ARIAL" entry returns the plain file's path.
			if (bold && italic && boldItalicFonts.ContainsKey(fontName))
			{
				return boldItalicFonts[fontName];
			}
			else if (bold && !italic && boldFonts.ContainsKey(fontName))
			{
				return boldFonts[fontName];
			}
			else if (italic && !bold && italicFonts.ContainsKey(fontName))
			{
				return italicFonts[fontName];
			}
			else if (plainFonts.ContainsKey(fontName))
			{
				return plainFonts[fontName];
			}
			else
			{
				// lazy initialization so that fonts are searched for only when they are needed (performance)
				if (reReadFonts)
				{
					// re-read font folder
					SearchForFonts();
					return FindFont(fontName, italic, bold);
				}
				else
					return String.Empty;
			}
		}

		public static List<string> PlainFonts()
		{
			if (plainFonts == null)
				Init();

			// A new list of the upper-cased keys, so callers can change it without touching the
			// table.
			List<string> allPlainFonts = new List<string>();
			foreach (string key in plainFonts.Keys)
				allPlainFonts.Add(key);

			return allPlainFonts;
		}

		public static FontInfo FindFontInfo(string fontName, bool italic, bool bold)
		{
			if (plainFonts == null)
				Init();

			fontName = fontName.ToUpper(CultureInfo.InvariantCulture);
			// Each branch tries the kept record, then parses the mapped file, which fills the info
			// table through AddFontInfo, and checks again.
			if (bold && italic && boldItalicFonts.ContainsKey(fontName))
			{
				if (boldItalicFontsInfo.ContainsKey(fontName))
					return boldItalicFontsInfo[fontName];

				LoadFontInfo(boldItalicFonts[fontName]);
				if (boldItalicFontsInfo.ContainsKey(fontName))
					return boldItalicFontsInfo[fontName];
			}
			else if (bold && !italic && boldFonts.ContainsKey(fontName))
			{
				if (boldFontsInfo.ContainsKey(fontName))
					return boldFontsInfo[fontName];

				LoadFontInfo(boldFonts[fontName]);
				if (boldFontsInfo.ContainsKey(fontName))
					return boldFontsInfo[fontName];
			}
			else if (italic && !bold && italicFonts.ContainsKey(fontName))
			{
				if (italicFontsInfo.ContainsKey(fontName))
					return italicFontsInfo[fontName];

				LoadFontInfo(italicFonts[fontName]);
				if (italicFontsInfo.ContainsKey(fontName))
					return italicFontsInfo[fontName];
			}

			// Not an else: a style with no entry, or whose file yields no record under this name,
			// falls back to the plain record.
			if (plainFonts.ContainsKey(fontName))
			{
				if (plainFontsInfo.ContainsKey(fontName))
					return plainFontsInfo[fontName];

				LoadFontInfo(plainFonts[fontName]);
				if (plainFontsInfo.ContainsKey(fontName))
					return plainFontsInfo[fontName];
			}

			if (reReadFonts)
			{
				// re-read font folder
				SearchForFonts();
				return FindFontInfo(fontName, italic, bold);
			}

			return null;
		}

		private static void SearchForFonts()
		{
			if (reReadFonts == false)
				return;

			// Cleared first, so re-entrant calls return at once; all eight tables are then
			// replaced, dropping what the cache supplied.
			reReadFonts = false;
			plainFonts = new Dictionary<string, string>();
			boldFonts = new Dictionary<string, string>();
			italicFonts = new Dictionary<string, string>();
			boldItalicFonts = new Dictionary<string, string>();

			plainFontsInfo = new Dictionary<string, FontInfo>();
			boldFontsInfo = new Dictionary<string, FontInfo>();
			italicFontsInfo = new Dictionary<string, FontInfo>();
			boldItalicFontsInfo = new Dictionary<string, FontInfo>();

			string fontsFolder = Path.Combine(Environment.GetEnvironmentVariable("windir"), "Fonts");
			List<string> allFontFiles = new List<string>();

			RegistryKey winNTFonts = null;
			try
			{
				// Each value's data is a font file, as a bare name resolved against %windir%\Fonts
				// or as a full path; blank values are skipped and each path is kept once.
				winNTFonts = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");

				foreach (string name in winNTFonts.GetValueNames())
				{
					string fontFile = winNTFonts.GetValue(name).ToString();
					if (fontFile.Trim().Length > 0)
					{
						if (!Path.IsPathRooted(fontFile))
							fontFile = Path.Combine(fontsFolder, fontFile);

						if (!allFontFiles.Contains(fontFile))
							allFontFiles.Add(fontFile);
					}
				}

				foreach (string fontFile in allFontFiles)
				{
					LoadFontInfo(fontFile);
				}
			}
			catch (SecurityException)
			{
				throw;
			}
			finally
			{
				if (winNTFonts != null)
					winNTFonts.Close();
			}

			// save font lists so you don't have to search for every run of this program
			try
			{
				// Layout, read back by Init in the same order: the header string, then the plain,
				// bold, italic and bold italic tables, each an Int32 count followed by key and
				// path strings with BinaryWriter's UTF-8 length prefix.
				using (Stream fontCache = new FileStream(Path.GetTempPath() + @"ElroriaFontCache.bin", FileMode.OpenOrCreate))
				{
					if (fontCache != null)
					{
						BinaryWriter cacheWriter = new BinaryWriter(fontCache, Encoding.UTF8);
						cacheWriter.Write(CacheHeader);
						WriteFontTable(cacheWriter, plainFonts);
						WriteFontTable(cacheWriter, boldFonts);
						WriteFontTable(cacheWriter, italicFonts);
						WriteFontTable(cacheWriter, boldItalicFonts);
						cacheWriter.Flush();
					}
				}
			}
			catch (SecurityException)
			{
				SearchForFonts();
			}
			catch (IOException)
			{
				// The cache is only a shortcut for the next run; the fonts just scanned stay in use.
			}
			catch (UnauthorizedAccessException)
			{
			}

			SearchForFonts();
		}

		private static void Init()
		{
			try
			{
				// OpenOrCreate leaves an empty file when none exists; UInt32.MinValue is 0, so an
				// empty file skips reading and leads to a scan.
				using (Stream fontCache = new FileStream(Path.GetTempPath() + @"ElroriaFontCache.bin", FileMode.OpenOrCreate))
				{
					if (fontCache.Length > UInt32.MinValue)
					{
						BinaryReader cacheReader = new BinaryReader(fontCache, Encoding.UTF8);
						// On a header mismatch the tables stay null and the check below starts a
						// scan.
						if (cacheReader.ReadString() == CacheHeader)
						{
							plainFonts = ReadFontTable(cacheReader);
							boldFonts = ReadFontTable(cacheReader);
							italicFonts = ReadFontTable(cacheReader);
							boldItalicFonts = ReadFontTable(cacheReader);
						}
					}
				}
			}
			catch (SecurityException)
			{

			}
			catch (IOException)
			{
				// A truncated cache throws EndOfStreamException, an IOException; clearing
				// plainFonts forces the scan below even if some tables were read.
				plainFonts = null;
			}
			catch (UnauthorizedAccessException)
			{
				// A cache that may not be opened for writing is left alone, and the fonts are scanned.
			}
			// Any missing or empty table, including a style with no installed fonts, leads to a
			// full scan.
			if (plainFonts == null || boldFonts == null || italicFonts == null || boldItalicFonts == null ||
				plainFonts.Count == 0 || boldFonts.Count == 0 || italicFonts.Count == 0 || boldItalicFonts.Count == 0)
				SearchForFonts();
		}

		private static void WriteFontTable(BinaryWriter writer, Dictionary<string, string> table)
		{
			writer.Write(table.Count);
			foreach (KeyValuePair<string, string> entry in table)
			{
				writer.Write(entry.Key);
				writer.Write(entry.Value);
			}
		}

		private static Dictionary<string, string> ReadFontTable(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			// Each entry needs at least two bytes, so a count above the stream length cannot be
			// valid; null makes Init scan.
			if (count < 0 || count > reader.BaseStream.Length)
				return null;

			Dictionary<string, string> table = new Dictionary<string, string>(count);
			for (int i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				table[key] = reader.ReadString();
			}
			return table;
		}

		/// <summary>
		/// Parses .ttf, .otf or .ttc files into FontInfo records and registers each through
		/// AddFontInfo; returns false when the file is absent, a collection lacks its tag, or one
		/// of the caught exceptions occurs.
		/// </summary>
		private static bool LoadFontInfo(string fontFile)
		{
			if (File.Exists(fontFile))
			{
				try
				{
					// Collection header: tag at offset 0, font count as a UInt32 at offset 8, then
					// one 4-byte offset per font from 12, so font i = 1 has its offset at 16.
					if (Path.GetExtension(fontFile).ToUpper(CultureInfo.InvariantCulture) == ".TTC")
					{
						byte[] fontFileContent = File.ReadAllBytes(fontFile);
						// check if there is "ttcf" tag
						if (String.Compare(Encoding.ASCII.GetString(fontFileContent, 0, 4), "ttcf", StringComparison.OrdinalIgnoreCase) != 0)
							return false;

						UInt32 numFonts = FontInfo.ReadUInt32(fontFileContent, 8);
						for (UInt16 i = 0; i < numFonts; i++)
						{
							UInt32 fontOffset = FontInfo.ReadUInt32(fontFileContent, 12 + (i * 4));
							FontInfo fontInfo = new FontInfo(fontFileContent, (Int32)fontOffset, true, i);
							AddFontInfo(fontFile, fontInfo);
						}
					}
					else if (Path.GetExtension(fontFile).ToUpper(CultureInfo.InvariantCulture) == ".TTF" ||
						Path.GetExtension(fontFile).ToUpper(CultureInfo.InvariantCulture) == ".OTF")
					{
						FontInfo fontInfo = new FontInfo(File.ReadAllBytes(fontFile), 0, false, 0);
						AddFontInfo(fontFile, fontInfo);
					}
					return true;
				}
				catch (IOException) { }
				catch (System.UnauthorizedAccessException) { }
				catch (ArgumentException) { }
				catch (SecurityException) { }
				catch (NotSupportedException) { }
			}
			return false;
		}

		private static void AddFontInfo(string fontFile, FontInfo fontInfo)
		{
			if (fontInfo != null)
			{
				// Non-embeddable fonts never enter the tables, so lookups cannot return them.
				if (fontInfo.CanEmbed == false)
				{
					// unsupported font
					return;
				}

				if (fontInfo.IsBold && fontInfo.IsItalic)
				{
					foreach (string fontName in fontInfo.FontNames)
					{
						// The path entry takes the latest file registering a name, while the
						// FontInfo entry below keeps the first record added.
						if (!boldItalicFonts.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							boldItalicFonts.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontFile);
						else
							boldItalicFonts[fontName.ToUpper(CultureInfo.InvariantCulture)] = fontFile;

						if (!boldItalicFontsInfo.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							boldItalicFontsInfo.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontInfo);
					}
				}
				else if (fontInfo.IsBold)
				{
					foreach (string fontName in fontInfo.FontNames)
					{
						if (!boldFonts.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							boldFonts.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontFile);
						else
							boldFonts[fontName.ToUpper(CultureInfo.InvariantCulture)] = fontFile;

						if (!boldFontsInfo.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							boldFontsInfo.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontInfo);
					}
				}
				else if (fontInfo.IsItalic)
				{
					foreach (string fontName in fontInfo.FontNames)
					{
						if (!italicFonts.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							italicFonts.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontFile);
						else
							italicFonts[fontName.ToUpper(CultureInfo.InvariantCulture)] = fontFile;

						if (!italicFontsInfo.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							italicFontsInfo.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontInfo);
					}
				}
				else
				{
					foreach (string fontName in fontInfo.FontNames)
					{
						if (!plainFonts.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							plainFonts.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontFile);
						else
							plainFonts[fontName.ToUpper(CultureInfo.InvariantCulture)] = fontFile;

						if (!plainFontsInfo.ContainsKey(fontName.ToUpper(CultureInfo.InvariantCulture)))
							plainFontsInfo.Add(fontName.ToUpper(CultureInfo.InvariantCulture), fontInfo);
					}
				}
			}
		}
	}
}
