/*
 * Resolves icon and image names to WPF BitmapSource or GDI+ Bitmap objects, mostly from images
 * embedded under "images/" in the application's WPF resources. A bare name is lowercased and
 * suffixed with "icon". It is then routed to a multi-size .ico under "images/icons/" when it
 * appears in loadAsIconList, or else to a PNG under "images/small/" or "images/large/"; a name
 * containing a dot is treated as a file path or URI instead. The static constructor builds a
 * sorted list of every embedded image resource name, and each resource load checks that list
 * first, falling back to the "Missing" icon when a name is absent. Decoded .ico frames of an exact
 * requested width are kept in a static cache keyed by path and width. Built-in IDB identifiers are
 * translated to icon names through the nested map, and shell icons for arbitrary files come from
 * SHGetFileInfoW.
 */
namespace WinHost.CSharp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// A collection of methods for reading image resources.
    /// </summary>
    public static class ImageLoader
    {
        /// <summary>The cache master Image List.</summary>
        private static List<string> masterImageList;

        /// <summary>The list of images to load as icons when available in icon form.</summary>
        private static readonly List<string> loadAsIconList = new List<string>
        {
           "appfileicon" ,
           "appsourcefileicon",
           "browsericon" ,
           "datatablefileicon" ,
           "filterdeleteicon" ,
           "filtericon" ,
           "jmpaddindeficon" ,
           "jmpaddinicon" ,
           "jmpicon" ,
           "jmpquerybuildericon" ,
           "jmpstartericon" ,
           "journalfileicon" ,
           "layouticon" ,
           "projectarchiveicon" ,
           "projecticon" ,
           "reportfileicon" ,
           "scriptfileicon"
        };

        /// <summary>The cached icons.</summary>
        private static readonly Dictionary<string, BitmapSource> cachedIcons = new Dictionary<string, BitmapSource>();

        /// <summary>Initializes static members of the <see cref="ImageLoader"/> class.</summary>
        static ImageLoader()
        {
            // The sorted list must exist before any lookup runs, because IsImageAvailable binary
            // searches it; the static constructor fills it once, before the first static member of
            // the class is used.
            CacheMasterImageList();
        }

        /// <summary>Indicates whether to load the image with the given name as an icon file rather than a PNG.</summary>
        /// <param name="imageName">Name to check.</param>
        /// <returns>True if the image is preferable as an icon file.</returns>
        private static bool PreferIconFormat(string imageName)
        {
            // BinarySearch gives a non-negative index only on an exact match, and it needs
            // loadAsIconList in ascending order, which its entries follow; an entry added out of
            // order can make lookups miss. Names arrive here already lowercased and suffixed, so a
            // caller's "Project" is checked as "projecticon".
            return loadAsIconList.BinarySearch(imageName) >= 0;
        }

        /// <summary>Finds ELRORIA's built-in icon for the given IDB name.</summary>
        /// <param name="resourceId">The built-in icon to search for.</param>
        /// <returns>Returns null if the requested icon could not be found.</returns>
        public static BitmapSource LoadByIDB(string resourceId)
        {
            if (resourceId == null)
            {
                throw new ArgumentNullException("resourceId");
            }

            // The IDB key lookup is case-sensitive, so "IDB_TABLES_SORT" maps to "Sort" while
            // "idb_tables_sort" yields null.
            string resourceName = ImageLoader.MapIDBToResource.LookupIDB(resourceId);
            if (resourceName == null)
            {
                return null;
            }
            // Built-in icons are always loaded small: "Sort" goes through LoadByName as "sorticon"
            // and, not being in loadAsIconList, is read from "images/small/sorticon.png".
            return LoadByName(resourceName, ImageSize.Small);
        }

        /// <summary>Indicates that the given image resource is available.</summary>
        /// <param name="elroriaIconName">Icon name or other file name.</param>
        /// <param name="size">Small or large.</param>
        /// <returns>True of the icon is available.</returns>
        public static bool IconExists(string elroriaIconName, ImageSize size)
        {
            if (elroriaIconName == null)
            {
                throw new ArgumentNullException("elroriaIconName");
            }

            if (elroriaIconName.Contains("."))
            {
                // A name with a dot is taken as a file system path, so this checks the disk rather
                // than the embedded resources, and the size argument is ignored.
                return File.Exists(elroriaIconName);
            }
            else
            {
                elroriaIconName = elroriaIconName.ToLower(CultureInfo.InvariantCulture);
                elroriaIconName += "icon";
                if (PreferIconFormat(elroriaIconName))
                {
                    // Names in loadAsIconList count as present without any check that their .ico
                    // resource exists; a later load of an absent one falls back to the "Missing"
                    // icon.
                    return true;
                }
                else
                {
                    // With size Small, "Sort" is checked as "images/small/sorticon.png", which can
                    // match the master list because both it and the list entries are lowercase.
                    return IsImageAvailable(String.Format(CultureInfo.InvariantCulture, "images/{0}/{1}.png", size == ImageSize.Small ? "small" : "large", elroriaIconName));
                }
            }
        }

        /// <summary>Finds the image with the given name.</summary>
        /// <param name="elroriaIconName">Icon name or other name.</param>
        /// <param name="size">Image size, one of small, large.</param>
        /// <returns>Returns the image source. Returns null if the requested image could not be found.</returns>
        public static BitmapSource LoadByName(string elroriaIconName, ImageSize size)
        {
            if (elroriaIconName == null)
            {
                throw new ArgumentNullException("elroriaIconName");
            }

            // Lowercasing also applies to dotted paths and URIs, which are then opened in lower
            // case.
            elroriaIconName = elroriaIconName.ToLower(CultureInfo.InvariantCulture);

            // if this is just a base name
            if (elroriaIconName.Contains(".") == false)
            {
                elroriaIconName += "icon";
                if (PreferIconFormat(elroriaIconName))
                {
                    // Small asks for a 16-pixel-wide frame and Large for a 32-pixel-wide one;
                    // LoadIconSize picks the frame.
                    return LoadIconSize(elroriaIconName, size == ImageSize.Small ? 16 : 32);
                }
                else
                {
                    // LoadPng substitutes the "Missing" icon rather than returning null when the
                    // PNG is absent.
                    return LoadPng(elroriaIconName, size);
                }
            }

            try
            {
                // OnLoad decodes the whole image during this call, so no file or stream stays open
                // afterwards.
                BitmapFrame bf = BitmapFrame.Create(new Uri(elroriaIconName, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                if (bf != null)
                {
                    if (bf.CanFreeze)
                    {
                        // A frozen bitmap is read-only and can be used from threads other than the
                        // one that created it.
                        bf.Freeze();
                    }
                }

                return bf;
            }
            catch (NotSupportedException)
            {
                // Each of these four exception types yields null, unlike the bare-name paths that
                // substitute the "Missing" icon; any other exception type propagates to the
                // caller.
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (UriFormatException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>Finds the image with the given name.</summary>
        /// <param name="elroriaIconName">The icon name to search for.</param>
        /// <param name="size">ImageSize, one of small, large.</param>
        /// <returns>Returns the bitmap. Returns null if the requested image could not be found.</returns>
        public static System.Drawing.Bitmap LoadByNameAsBitmap(string elroriaIconName, ImageSize size)
        {
            if (elroriaIconName == null)
            {
                throw new ArgumentNullException("elroriaIconName");
            }

            elroriaIconName = elroriaIconName.ToLower(CultureInfo.InvariantCulture);

            // The caller owns the returned GDI+ bitmap and must dispose it.
            System.Drawing.Bitmap result;

            // if this is just a base name
            if (elroriaIconName.Contains(".") == false)
            {
                elroriaIconName += "icon";
                if (PreferIconFormat(elroriaIconName))
                {
                    // Icon-format names are re-encoded as PNG by GetIconStream before GDI+ reads
                    // them. GDI+ reads a bitmap's stream as long as the bitmap lives, so a copy that
                    // needs no stream is returned.
                    using (Stream iconStream = ImageLoader.GetIconStream(elroriaIconName, size == ImageSize.Small ? 16 : 32))
                    using (var loaded = new System.Drawing.Bitmap(iconStream))
                    {
                        result = new System.Drawing.Bitmap(loaded);
                    }
                }
                else
                {
                    // The PNG branch keeps the same copy-then-dispose order; GetPngStream hands
                    // back the "missingicon" PNG stream when the requested PNG is absent.
                    using (Stream pngStream = GetPngStream(elroriaIconName, size))
                    using (var loaded = new System.Drawing.Bitmap(pngStream))
                    {
                        result = new System.Drawing.Bitmap(loaded);
                    }
                }
            }
            else
            {
                try
                {
                    // GDI+ opens the file directly and keeps it locked until this bitmap is
                    // disposed; the four caught exception types give null, and any other
                    // propagates.
                    result = new System.Drawing.Bitmap(elroriaIconName);
                }
                catch (NotSupportedException)
                {
                    result = null;
                }
                catch (ArgumentException)
                {
                    result = null;
                }
                catch (UriFormatException)
                {
                    result = null;
                }
                catch (IOException)
                {
                    result = null;
                }
            }

            return result;
        }

        private static BitmapSource LoadIconSize(string iconName, int desiredWidth)
        {
            if (iconName == null)
            {
                throw new ArgumentNullException("iconName");
            }

            // For "projecticon" and width 16 the file is "images/icons/projecticon.ico" and the
            // cache key is "images/icons/projecticon.ico16", so each width is cached separately.
            String fileName = String.Format(CultureInfo.InvariantCulture, "images/icons/{0}.ico", iconName);
            String cacheName = fileName + desiredWidth.ToString(CultureInfo.InvariantCulture);

            if (cachedIcons.ContainsKey(cacheName))
            {
                // Only frames whose width matched exactly reach the cache; the first-frame
                // fallback below is decoded again on every call.
                return cachedIcons[cacheName];
            }
            else
            {
                // test if icon is available
                if (IsImageAvailable(fileName) == false)
                {
                    // An absent .ico yields the small "Missing" PNG whatever width was asked for,
                    // and that result is not cached.
                    return LoadByName("Missing", ImageSize.Small);
                }

                try
                {
                    // The stream is read through a pack URI into the jmpcs assembly, while
                    // availability was checked against the list built from the executing
                    // assembly's resources.
                    using (Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/jmpcs;Component/" + fileName, UriKind.Absolute)).Stream)
                    {
                        // OnLoad decodes now, as the stream is closed on return and the frames are cached.
                        BitmapDecoder bd = BitmapDecoder.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                        if (bd == null)
                        {
                            return null;
                        }

                        // search for frame that has desired width
                        int ii;
                        for (ii = 0; ii < bd.Frames.Count; ii++)
                        {
                            // Width is compared exactly, so a 20-wide frame never serves a 16 or
                            // 32 request; the first exact match in frame order wins.
                            if (bd.Frames[ii].Width == desiredWidth)
                            {
                                BitmapSource bs = bd.Frames[ii];
                                cachedIcons.Add(cacheName, bs);
                                return bs;
                            }
                        }

                        // otherwise return the first frame
                        return bd.Frames[0];
                    }
                }
                catch (Exception)
                {
                    // Any failure while opening or decoding, including an icon with no frames,
                    // yields null here rather than the "Missing" icon.
                    return null;
                }
            }
        }

        /// <summary>Open an icon file, pick a size, and return it.</summary>
        /// <param name="iconName">The icon name.</param>
        /// <returns>Returns the bitmap source.</returns>
        public static BitmapSource LoadIconByName(string iconName)
        {
            if (iconName == null)
            {
                throw new ArgumentNullException("iconName");
            }

            // Unlike LoadByName, the name is used as given, with no lowercasing and no "icon"
            // suffix; because the master list is lowercase, "projecticon" is found while
            // "ProjectIcon" falls back to "Missing".
            String fileName = String.Format(CultureInfo.InvariantCulture, "images/icons/{0}.ico", iconName);

            // test if icon is available
            if (IsImageAvailable(fileName) == false)
            {
                return LoadByName("Missing", ImageSize.Small);
            }

            try
            {
                // No frame is chosen by width here and nothing is cached, unlike LoadIconSize; any
                // exception yields null.
                BitmapFrame bf = BitmapFrame.Create(new Uri("pack://application:,,,/jmpcs;Component/" + fileName, UriKind.Absolute));
                if (bf != null)
                {
                    if (bf.CanFreeze)
                    {
                        bf.Freeze();
                    }
                }

                return bf;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static BitmapSource LoadPng(string imageName, ImageSize size)
        {
            if (imageName == null)
            {
                throw new ArgumentNullException("imageName");
            }

            // stringbuilder is faster than sprintf like functions
            StringBuilder uri;
            if (size == ImageSize.Small)
            {
                uri = new StringBuilder("images/small/");
            }
            else
            {
                uri = new StringBuilder("images/large/");
            }
            uri.Append(imageName);
            uri.Append(".png");

            // For "sorticon" and Large this builds "images/large/sorticon.png".
            string fileName = uri.ToString();

            // test if icon is available
            if (IsImageAvailable(fileName) == false)
            {
                // The fallback is always the small "Missing" image, even for a Large request.
                return LoadByName("Missing", ImageSize.Small);
            }

            try
            {
                BitmapFrame bf = BitmapFrame.Create(new Uri("pack://application:,,,/jmpcs;Component/" + fileName, UriKind.Absolute));
                if (bf != null)
                {
                    if (bf.CanFreeze)
                    {
                        bf.Freeze();
                    }
                }

                return bf;
            }
            catch (Exception)
            {
                // Unlike the dotted-name path in LoadByName, a failure here becomes the "Missing"
                // icon rather than null.
                return LoadByName("Missing", ImageSize.Small);
            }
        }

        private static Stream GetPngStream(string imageName, ImageSize size)
        {
            if (imageName == null)
            {
                throw new ArgumentNullException("imageName");
            }

            // stringbuilder is faster than sprintf like functions
            StringBuilder uri;
            if (size == ImageSize.Small)
            {
                uri = new StringBuilder("images/small/");
            }
            else
            {
                uri = new StringBuilder("images/large/");
            }
            uri.Append(imageName);
            uri.Append(".png");

            string fileName = uri.ToString();

            // test if icon is available
            if (IsImageAvailable(fileName) == false)
            {
                // Falls back to the small "missingicon" PNG; the caller owns and must dispose
                // whichever stream is returned.
                return GetPngStream("missingicon", ImageSize.Small);
            }

            try
            {
                return Application.GetResourceStream(new Uri("pack://application:,,,/jmpcs;Component/" + fileName, UriKind.Absolute)).Stream;
            }
            catch (Exception)
            {
                return GetPngStream("missingicon", ImageSize.Small);
            }
        }

        private static Stream GetIconStream(string iconName, int desiredWidth)
        {
            // result receives the stream only after encoding succeeds. memory stays non-null until
            // then, so the finally block closes it only when an exception is thrown first;
            // otherwise ownership passes to the caller, who must dispose it.
            MemoryStream result = null;
            MemoryStream memory = null;
            try
            {
                memory = new MemoryStream();
                // For an absent .ico this returns the "Missing" PNG, which is re-encoded like any
                // icon frame; when it returns null, the stream comes back empty at position zero.
                BitmapSource bs = LoadIconSize(iconName, desiredWidth);

                if (bs != null)
                {
                    // save it as a png
                    PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                    bitmapEncoder.Frames.Add(BitmapFrame.Create(bs));
                    bitmapEncoder.Save(memory);
                    // Save leaves the position at the end of the data, so a reader starting there
                    // would see nothing without this rewind.
                    memory.Seek(0, SeekOrigin.Begin);
                }

                // while unusual, detach the tracker object here to avoid additional instantiation
                result = memory;
                memory = null;
            }
            finally
            {
                if (memory != null)
                {
                    memory.Close();
                }
            }

            return result;
        }

        /// <summary>Loads an icon from any file extension or a directory.</summary>
        /// <param name="fileName">The filepath.</param>
        /// <param name="size">ImageSize, one of small, large.</param>
        /// <returns>Returns the bitmap source of the icon.</returns>
        public static BitmapSource LoadAssociatedIcon(string fileName, ImageSize size)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            NativeMethods.SHFILEINFO shfi = default(NativeMethods.SHFILEINFO);
            // cbFileInfo tells SHGetFileInfoW the size of the structure it fills in.
            uint cbFileInfo = (uint)Marshal.SizeOf(shfi);

            // SHGFI_ICON | SHGFI_USEFILEATTRIBUTES (large icon by default)
            uint flags = 0x110;
            if (size == ImageSize.Small)
            {
                // SHGFI_SMALLICON
                flags |= 0x1;
            }

            // first try the path as provided
            NativeMethods.SHGetFileInfoW(fileName, 0, ref shfi, cbFileInfo, flags);

            // hIcon stays zero when the shell produced no icon for the path.
            IntPtr hicon = shfi.hIcon;

            // likely not a valid icon, so try to get a file based icon
            if (hicon == IntPtr.Zero)
            {
                // The retry passes only the last path segment, so a full path ending in
                // "report.txt" becomes "report.txt"; with USEFILEATTRIBUTES set the shell picks
                // the icon from that name's extension.
                NativeMethods.SHGetFileInfoW(Path.GetFileName(fileName), 0, ref shfi, cbFileInfo, flags);
                hicon = shfi.hIcon;
            }

            if (hicon == IntPtr.Zero)
            {
                return null;
            }

            // The WPF bitmap is built from the handle before DestroyIcon runs, because the icon
            // handle returned by SHGetFileInfoW belongs to the caller and would otherwise leak.
            BitmapSource bs = Imaging.CreateBitmapSourceFromHIcon(hicon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            NativeMethods.DestroyIcon(hicon);

            return bs;
        }

        /// <summary>Indicates that the given image resource is available.</summary>
        /// <param name="resourceName">Name of the icon.</param>
        /// <returns>Returns true of the icon is available.</returns>
        private static bool IsImageAvailable(string resourceName)
        {
            if (resourceName == null)
            {
                throw new ArgumentNullException("resourceName");
            }

            // Names must match exactly as lowercase relative paths with extension, such as
            // "images/small/sorticon.png".
            return masterImageList.BinarySearch(resourceName) >= 0;
        }

        /// <summary>Fills the cached image list.</summary>
        private static void CacheMasterImageList()
        {
            masterImageList = new List<string>();
            Assembly assembly = Assembly.GetExecutingAssembly();

            // A WPF build places compiled resources such as images in the "<AssemblyName>.g"
            // resource set, keyed by their relative paths.
            var jmpcsResManager = new ResourceManager(assembly.GetName().Name + ".g", assembly);
            // Both flags are true, so the set is loaded if it is not yet loaded and parent
            // cultures down to the neutral one are tried.
            using (ResourceSet elroriaCsResources = jmpcsResManager.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, /* createIfNotExists*/ true))
            {
                foreach (DictionaryEntry resource in elroriaCsResources)
                {
                    var resourceName = resource.Key as string;
                    if (resourceName != null)
                    {
                        // Keys are lowercased so that the lowercase paths built by the other
                        // methods can match them.
                        resourceName = resourceName.ToLower(CultureInfo.InvariantCulture);
                        // assembly may contain other embedded resources besides images
                        if (resourceName.StartsWith("image", StringComparison.Ordinal))
                        {
                            // Only keys beginning with "image" are kept, so entries such as
                            // "images/icons/projecticon.ico" and "images/small/sorticon.png" land
                            // here.
                            masterImageList.Add(resourceName);
                        }
                    }
                }

                // Sorting with the default comparer matches the comparer BinarySearch uses in
                // IsImageAvailable, which those searches need in order to find entries.
                masterImageList.Sort();
            }

            // The using block disposes the set, and this releases any sets the manager cached,
            // since only the name list is kept.
            jmpcsResManager.ReleaseAllResources();
        }

        /// <summary>Provides mapping operations from IDB names to ELRORIA resource IDs.</summary>
        internal class MapIDBToResource
        {
            /// <summary>Provides a mapping between ELRORIA IDB built-in icons and ELRORIA icon names.</summary>
            private static readonly Dictionary<string, string> IDBNameMap = new Dictionary<string, string>
            {
                // Write Default Icon
                { "IDB_USERBMP", "Missing" },

                // File menu
                { "IDB_FILE_NEW_DATA_TABLE", "WinFileNewDt" },
                { "IDB_FILE_NEW_SCRIPT", "WinFileNewScript" },
                { "IDB_FILE_NEW_JOURNAL", "WinFileNewJournal" },
                { "IDB_FILE_NEW_PROJECT", "WinFileNewProject" },
                { "IDB_FILE_NEW_JMPAPP", "NewApplication" },
                { "IDB_FILE_OPEN", "WinFileOpen" },
                { "IDB_FILE_SAVE", "WinFileSave" },
                { "IDB_FILE_PRINT_PREVIEW", "WinFilePrintPreview" },
                { "IDB_FILE_PRINT", "WinFilePrint" },

                // Edit menu
                { "IDB_EDIT_CUT", "WinEditCut" },
                { "IDB_EDIT_COPY", "WinEditCopy" },
                { "IDB_EDIT_PASTE", "WinEditPaste" },

                // Tools
                { "IDB_EDIT_SUBMIT_SCRIPT", "WinEditSubmitScript" },
                { "IDB_EDIT_SUBMIT_SCRIPTDEBUG", "WinEditSubmitScriptDebug" },
                { "IDB_EDIT_SEARCH_FIND", "WinEditSearchFind" },
                { "IDB_EDIT_SEARCH_FIND_NEXT", "WinEditSearchFindNext" },
                { "IDB_TOOLS_ARROW", "WinToolsArrow" },
                { "IDB_TOOLS_HELP", "WinToolsHelp" },
                { "IDB_TOOLS_SELECTION", "WinToolsSelection" },
                { "IDB_TOOLS_ANNOTATE", "WinToolsAnnotate" },
                { "IDB_TOOLS_SCROLLER", "WinToolsScroller" },
                { "IDB_TOOLS_HAND", "WinToolsHand" },
                { "IDB_TOOLS_BRUSH", "WinToolsBrush" },
                { "IDB_TOOLS_LASSO", "WinToolsLasso" },
                { "IDB_TOOLS_MAGNIFIER", "WinToolsMagnifier" },
                { "IDB_TOOLS_CROSSHAIR", "WinToolsCrosshair" },
                { "IDB_TOOLS_LINE", "WinToolsLine" },
                { "IDB_TOOLS_POLYGON", "WinToolsPolygon" },
                { "IDB_TOOLS_SIMPLE_SHAPE", "WinToolsSimpleShape" },

                // Help menu
                { "IDB_HELP_SEARCH", "WinHelpSearch" },
                { "IDB_HELP_ABOUT_ELRORIA", "WinHelpAbout" },
                { "IDB_GARRETRA_NEW_PROGRAM", "GARRETRANewProgram" },
                { "IDB_GARRETRA_BROWSEDATA", "GARRETRATableMeta" },
                { "IDB_GARRETRA_QUERYBUILDER", "QueryBuilder" },
                { "IDB_GARRETRA_SASFOLDERS", "GARRETRAFolders" },
                { "IDB_GARRETRA_SERVER", "GARRETRAServer" },
                { "IDB_GARRETRA_LOG", "GARRETRALog" },
                { "IDB_GARRETRA_REPORT", "GARRETRAReport" },
                { "IDB_GARRETRA_ADDINS", "GARRETRALogo" },
                { "IDB_GARRETRA_EXPORTDATA", "GARRETRAExportData" },

                // DATA
                { "IDB_DATA_ROWS_DATA_FILTER", "DataFilter" },

                // DOE
                { "IDB_DOE_SCREENING_DESIGN", "DOEScreening" },
                { "IDB_DOE_RESPONSE_SURFACE_DESIGN", "RSM" },
                { "IDB_DOE_SPACEFILLSMALL", "SpaceFilling" },
                { "IDB_DOE_MIXTURE_DESIGN", "Mixture" },
                { "IDB_DOE_FULL_FACTORIAL_DESIGN", "Factorial" },
                { "IDB_DOE_TAGUCHI_ARRAYS", "Taguchi" },
                { "IDB_DOE_NONLINEAR_DESIGN", "NlinDesign" },
                { "IDB_DOE_CUSTOMIZED_DESIGN", "DOECustomized" },
                { "IDB_DOE_AUGMENT_DESIGN", "AugmentDesign" },
                { "IDB_DOE_CHOICE_DESIGN", "ChoiceDesign" },
                { "IDB_DOE_SAMPLE_SIZE_AND_POWER", "SampleSizePower" },

                // ANALYZE NODES
                { "IDB_GRAPH_CHART", "Chart" },
                { "IDB_GRAPH_OVERLAY_PLOT", "Overlay" },
                { "IDB_GRAPH_SPINNING_PLOT", "SpinPlot" },
                { "IDB_GRAPH_CONTOUR_PLOT", "Contour" },
                { "IDB_GRAPH_VARIABILITY_CHART", "Variability" },
                { "IDB_GRAPH_PARETO_PLOT", "Pareto" },
                { "IDB_GRAPH_TERNARY_PLOT", "Ternary" },
                { "IDB_GRAPH_PROFILER", "Profiler" },
                { "IDB_GRAPH_CONTOUR_PROFILER", "ContourProfiler" },
                { "IDB_GRAPH_DIAGRAM", "Diagram" },
                { "IDB_GRAPH_PARALLEL_PLOT", "ParallelPlot" },
                { "IDB_GRAPH_CELL_PLOT", "CellPlot" },
                { "IDB_GRAPH_ITEM_ANALYSIS", "ItemAnalysis" },
                { "IDB_GRAPH_TABULATE", "Tabulate" },
                { "IDB_GRAPH_SURFACE_PLOT", "SurfacePlot" },
                { "IDB_GRAPH_ATTRIBUTE_CHART", "AttributeChart" },
                { "IDB_GRAPH_CUSTOMPROFILER", "CustomProfiler" },
                { "IDB_GRAPH_TREE_MAP", "TreeMap" },
                { "IDB_GRAPH_BUBBLEPLOT", "BubblePlot" },
                { "IDB_GRAPH_SCATTERPLOT3D", "Scatter3D" },
                { "IDB_GRAPH_SCATTERPLOTMATRIX", "ScatterplotMatrix" },
                { "IDB_GRAPH_CAPABILITY", "Capability" },
                { "IDB_GRAPH_BUILDER", "Trellis" },
                { "IDB_GRAPH_MIXTUREPROFILER", "MixtureProfiler" },
                { "IDB_ANALYZE_PRINCIPAL_COMPONENTS", "PrincipalComponents" },
                { "IDB_ANALYZE_DISTRIBUTION", "Distrib" },
                { "IDB_ANALYZE_FIT_Y_BY_X", "FitYByX" },
                { "IDB_ANALYZE_MATCHED_PAIRS", "Paired" },
                { "IDB_ANALYZE_FIT_MODEL", "Model" },
                { "IDB_ANALYZE_NONLINEAR", "NonLinear" },
                { "IDB_ANALYZE_MULTIVARIATE", "Multiv" },
                { "IDB_ANALYZE_CLUSTER", "HierCluster" },
                { "IDB_ANALYZE_DISCRIMINANT", "Discriminant" },
                { "IDB_ANALYZE_SURVIVAL", "Survival" },
                { "IDB_ANALYZE_TIME_SERIES", "TimeSeries" },
                { "IDB_ANALYZE_FIT_PARAMETRIC_SURVIVAL", "ParamReg" },
                { "IDB_ANALYZE_FIT_PROPORTIONAL_HAZARDS", "PropHazards" },
                { "IDB_ANALYZE_RECURRENCE_ANALYSIS", "Recurrence" },
                { "IDB_ANALYZE_PARTITION", "Partition" },
                { "IDB_ANALYZE_PLS", "PLS" },
                { "IDB_ANALYZE_NEURAL_NET", "NeuralNet" },
                { "IDB_ANALYZE_SCREENING", "Screening" },
                { "IDB_ANALYZE_GAUSSIAN_PROCESS", "GaussianProcess" },
                { "IDB_ANALYZE_CATEGORICAL", "Categorical" },
                { "IDB_ANALYZE_CHOICE_FIT", "ChoiceFit" },
                { "IDB_ANALYZE_RELIABILITY_LIFE_DIST", "ReliabilityLifeDist" },
                { "IDB_ANALYZE_RELIABILITY_LIFE_FIT", "ReliabilityLifeFit" },
                { "IDB_ANALYZE_RELIABILITY_DEGRADATION", "ReliabilityDegradation" },
                { "IDB_ANALYZE_BIVARIATE", "Bivariate" },
                { "IDB_ANALYZE_CONTINGENCY", "Conting" },
                { "IDB_ANALYZE_KMEANS", "KMeans" },
                { "IDB_ANALYZE_LOGISTIC", "Logistic" },
                { "IDB_ANALYZE_ONEWAY", "Oneway" },

                // TABLE MENU
                { "IDB_TABLES_SUMMARY", "Summary" },
                { "IDB_TABLES_SUBSET", "Subset" },
                { "IDB_TABLES_SORT", "Sort" },
                { "IDB_TABLES_STACK", "Stack" },
                { "IDB_TABLES_SPLIT", "Split" },
                { "IDB_TABLES_TRANSPOSE", "Transpose" },
                { "IDB_TABLES_CONCATENATE", "Concat" },
                { "IDB_TABLES_JOIN", "Join" },
                { "IDB_TABLES_UPDATE", "Update" },
                { "IDB_TABLES_MISSING_DATA", "MissingData" },
            };

            // Prevent class from being created.
            private MapIDBToResource()
            {
            }

            /// <summary>Looks up the given builtin icon name to a .NET resource name.</summary>
            /// <param name="builtinIcon">ELRORIA built icon name.</param>
            /// <returns>Returns the .Net resource name.</returns>
            public static string LookupIDB(string builtinIcon)
            {
                if (builtinIcon == null)
                {
                    throw new ArgumentNullException("builtinIcon");
                }

                // Names absent from IDBNameMap return null, which LoadByIDB passes straight back
                // to its caller.
                if (IDBNameMap.ContainsKey(builtinIcon) == false)
                {
                    return null;
                }

                return IDBNameMap[builtinIcon];
            }
        }
    }
}
