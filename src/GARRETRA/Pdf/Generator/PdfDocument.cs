/*
 * Builds a PDF file in memory and writes it to disk. Drawing calls for lines, rectangles,
 * ellipses, arcs, Bézier and typed paths, images and wrapped text each become content-stream
 * operators on the active page. Objects join the document through AddObject and take numbers from
 * GetID. WriteFile walks that list to write the header, each body, the cross-reference table and
 * the trailer, in that order. Fonts, alpha graphic states, tiling patterns and, while ReuseImages
 * is on, images are cached so each is shared, and Dispose releases them. A transform matrix and
 * optional clip rectangle are tracked beside the page's own state stack, so StartNewPage must run
 * before any drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Globalization;
using WFDashStyle = System.Drawing.Drawing2D.DashStyle;
using System.Security;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Owns the pages, fonts, images, patterns and graphic states it creates, and releases them in
    /// Dispose.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Object numbers start at 1 because entry 0 of the cross-reference table is the fixed free
        /// entry that WriteXRef writes first. GetID hands numbers out in increasing order.
        /// </summary>
        private int objectId = 1;
        /// <summary>
        /// Separate counter handed out by GetFontID, also starting at 1 and kept apart from object
        /// numbers.
        /// </summary>
        private int fontID = 1;
        /// <summary>
        /// Root of the document. It is built in the constructor, creates each page in StartNewPage,
        /// and its reference becomes the trailer's Root entry.
        /// </summary>
        private readonly PdfCatalog catalog;
        /// <summary>
        /// Document information dictionary. It is filled in the constructor and written as the
        /// trailer's Info entry.
        /// </summary>
        private readonly PdfDictionary info;
        /// <summary>
        /// Page that receives every content line. It is null until the first StartNewPage, so
        /// drawing and SelectFont need a page first.
        /// </summary>
        private PdfPage activePage;
        /// <summary>
        /// Finished pages kept for Dispose. The first StartNewPage adds the null initial page,
        /// which Dispose skips.
        /// </summary>
        private readonly List<PdfPage> pagesToDispose = new List<PdfPage>();
        /// <summary>
        /// Objects in the order they were added. WriteBody writes them in this order, and WriteXRef
        /// lists them in this order from number 1 up, so the order is expected to follow the
        /// numbers from GetID.
        /// </summary>
        private readonly IList<PdfObject> pdfObjectList;

        /// <summary>
        /// Font caches keyed by upper-cased name, one per style combination. RetrieveFont fills
        /// them, WriteFile calls Update on each, and Dispose releases them.
        /// </summary>
        private readonly Dictionary<string, PdfFont> plainFonts;
        private readonly Dictionary<string, PdfFont> boldFonts;
        private readonly Dictionary<string, PdfFont> italicFonts;
        private readonly Dictionary<string, PdfFont> boldItalicFonts;

        /// <summary>
        /// Font chosen by the last SelectFont. DrawGlyphs may switch it while writing a run and
        /// puts the earlier one back when it ends.
        /// </summary>
        private PdfFont activeFont;
        /// <summary>
        /// Size as written into the Tf operator, already divided by PageScale in SelectFont.
        /// </summary>
        private double activeFontSize;
        /// <summary>
        /// Current clip rectangle in the caller's coordinates, or null for none. It is saved and
        /// restored through clipStack.
        /// </summary>
        private Rect? clip;
        /// <summary>
        /// Extra width added to every MeasureTextExact result.
        /// </summary>
        private const int MeasureCheat = 1;
        /// <summary>
        /// Page size in points, 72 per inch. The default of 612 by 792 is 8.5 by 11 inches.
        /// </summary>
        private Rect mediaBox;
        /// <summary>
        /// Divides pen widths, font sizes and measured text, and multiplies the base transform
        /// written for a new page or a clip. A value of 1 means caller units are points.
        /// </summary>
        private double pageScale = 1.0D;
        /// <summary>
        /// Transform last set by the caller. It is written again after SetClip's restore and gives
        /// ScaledMediaBox its scale.
        /// </summary>
        private Matrix matrix;
        private bool disposedValue;
        private bool adjustToGraphicsCoordinates = true;
        /// <summary>
        /// When true, GetPdfImage hands back one shared image for each encoder object.
        /// </summary>
        private bool reuseImages = true;
        /// <summary>
        /// Keyed by the encoder object, so repeated draws of the same encoder reuse one image
        /// object.
        /// </summary>
        private readonly Dictionary<JpegBitmapEncoder, PdfImage> imageMap = new Dictionary<JpegBitmapEncoder, PdfImage>();
        /// <summary>
        /// One graphic state per alpha byte, at most 256 in each map. Each distinct fill or stroke
        /// alpha is therefore built once and shared by every page that uses it.
        /// </summary>
        private readonly Dictionary<byte, PdfGraphicState> alphaFillMap = new Dictionary<byte, PdfGraphicState>();
        private readonly Dictionary<byte, PdfGraphicState> alphaStrokeMap = new Dictionary<byte, PdfGraphicState>();
        /// <summary>
        /// Tiling patterns keyed by image, scaled size and matrix, so an identical fill reuses one
        /// pattern object.
        /// </summary>
        private readonly Dictionary<PatternEntry, PdfImagePattern> patternMap = new Dictionary<PatternEntry, PdfImagePattern>();
        /// <summary>
        /// Pushed together in SaveGraphicState and popped together in RestoreGraphicState,
        /// alongside the page's own save and restore. Both stacks are cleared at each new page.
        /// </summary>
        private readonly Stack<Matrix> transformStack = new Stack<Matrix>();
        private readonly Stack<Rect?> clipStack = new Stack<Rect?>();

        #endregion

        #region Constructors

        /// <summary>
        /// Sets up an empty document with a US Letter media box, the catalog, empty font caches, an
        /// identity transform and the info dictionary. No page exists yet, so StartNewPage must be
        /// called before drawing.
        /// </summary>
        public PdfDocument(string producerInfo, string title)
        {
            // Created before the catalog and the info dictionary, which both take this document as
            // their owner.
            pdfObjectList = new List<PdfObject>();

            mediaBox = new Rect(0, 0, 612, 792);

            catalog = new PdfCatalog(this);
            boldItalicFonts = new Dictionary<string, PdfFont>();
            plainFonts = new Dictionary<string, PdfFont>();
            boldFonts = new Dictionary<string, PdfFont>();
            italicFonts = new Dictionary<string, PdfFont>();
            clip = null;
            matrix = new Matrix();

            info = new PdfDictionary(this);
            info.SetEntry("Author", new PdfString(""));
            info.SetEntry("Creator", new PdfString("Elroria"));
            info.SetEntry("Producer", new PdfString(producerInfo));
            info.SetEntry("Title", new PdfString(title));
            // PdfNow already wraps the date in parentheses, the PDF literal string form, so it is
            // set as is rather than through PdfString.
            info.SetEntry("CreationDate", PdfNow);
        }

        #endregion Constructors

        /// <summary>
        /// Set the size of the page in inches.
        /// </summary>
        /// <param name="width">width in inches</param>
        /// <param name="height">height in inches</param>
        public void SetPageSize(double width, double height)
        {
            // Inches become points at 72 per inch, truncated to whole points. For example, 8.5 by
            // 11 gives 612 by 792, and a width of 8.3 gives 597.6, stored as 597. The y flip in
            // StartNewPage reads the height when a page starts.
            mediaBox = new Rect(0, 0, (int)(width * 72), (int)(height * 72));
        }

        #region Pdf Utility Methods

        /// <summary>
        /// Local time of the call in PDF date form, as a literal string.
        /// </summary>
        private static string PdfNow
        {
            get
            {
                // For example, a zone five and a half hours west of UTC has Hours -5 and Minutes
                // -30. The negative format section turns that into -05, and the absolute minutes
                // into 30, giving -05'30'.
                TimeSpan tzo = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                // The PDF date form is D:YYYYMMDDHHmmSS followed by the UTC offset as +HH'mm'. The
                // sign stands before the hours only, and the minutes take two digits.
                return "(D:" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tzo.Hours.ToString("+00;-#00", CultureInfo.InvariantCulture) + '\'' + Math.Abs(tzo.Minutes).ToString("00", CultureInfo.InvariantCulture) + "')";
            }
        }

        #endregion


        #region Pdf Object Methods
        /// <summary>
        /// Finishes the current page and starts another. The old page goes to the dispose list, the
        /// catalog makes the new one, and the transform resets to a flip that puts the origin at
        /// the top left with y growing downward. The active font is registered on the new page, so
        /// text can follow without another SelectFont.
        /// </summary>
        public void StartNewPage()
        {
            pagesToDispose.Add(activePage);
            activePage = catalog.StartNewPage();
            // Matrix (1, 0, 0, -1, 0, H) maps y to H - y. On a 792-point page, caller y 0 lands at
            // the top edge and y 100 at 692 points from the bottom.
            matrix = new Matrix(1, 0, 0, -1, 0, MediaBox.Height);
            clip = null;
            // Saved states belong to the page they were saved on.
            transformStack.Clear();
            clipStack.Clear();
            // This outer save is the state that SetClip's restore returns to, before it writes the
            // transform and the clip again.
            activePage.SaveGraphicState();
            // Passing true folds PageScale into the flip, so PageScale must be set before the page
            // starts to affect its base transform.
            UpdateMatrix(true);

            if (activeFont != null)
            {
                activePage.AddFont(activeFont);
            }
        }

        #endregion

        #region Image Methods

        public bool AdjustToGraphicsCoordinates
        {
            get
            {
                return adjustToGraphicsCoordinates;
            }
            set
            {
                adjustToGraphicsCoordinates = value;
            }
        }

        public bool ReuseImages
        {
            get
            {
                return reuseImages;
            }
            set
            {
                reuseImages = value;
                if (!value)
                {
                    // Clearing the map means that turning reuse back on starts from an empty cache
                    // and builds new images.
                    imageMap.Clear();
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the shared graphic state for this stroke alpha, building and caching it on first
        /// request. For example, two calls with 128 return the same object, so pages refer to one
        /// resource.
        /// </summary>
        internal PdfGraphicState GetGraphicStateAlphaStroke(byte stroke)
        {
            if (alphaStrokeMap.ContainsKey(stroke))
            {
                return alphaStrokeMap[stroke];
            }
            var graphicState = new PdfGraphicState(this);
            graphicState.SetAlphaStroke(stroke);
            alphaStrokeMap[stroke] = graphicState;
            return graphicState;
        }

        /// <summary>
        /// Same as the stroke version, for the fill alpha. Fill and stroke states are cached apart,
        /// so one alpha byte can have two objects.
        /// </summary>
        internal PdfGraphicState GetGraphicStateAlphaFill(byte fill)
        {
            if (alphaFillMap.ContainsKey(fill))
            {
                return alphaFillMap[fill];
            }
            var graphicState = new PdfGraphicState(this);
            graphicState.SetAlphaFill(fill);
            alphaFillMap[fill] = graphicState;
            return graphicState;
        }

        internal PdfImage GetPdfImage(JpegBitmapEncoder image)
        {
            // With reuse on, the same encoder object maps to one shared image object. With reuse
            // off, a new image is built on every call, and the caller owns it.
            if (reuseImages && imageMap.ContainsKey(image))
            {
                return imageMap[image];
            }
            PdfImage localImage = null;
            PdfImage ret = null;

            // The finally disposes a new image if caching it throws. Setting localImage to null
            // hands ownership to ret, so a successful image is left alone.
            try
            {
                localImage = new PdfImage(this, image);
                if (reuseImages)
                {
                    imageMap[image] = localImage;
                }
                ret = localImage;
                localImage = null;
            }
            finally
            {
                if (localImage != null)
                {
                    localImage.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Cache key for tiling patterns. As a struct without its own Equals, dictionary lookups
        /// compare all four fields, so a pattern is shared only when the image, both sizes and the
        /// matrix all match.
        /// </summary>
        private struct PatternEntry
        {
            private readonly PdfImage pdfImage;
            private readonly int scaledWidth;
            private readonly int scaledHeight;
            private readonly Matrix matrix;

            internal PatternEntry(PdfImage pdfImage, int scaledWidth, int scaledHeight, Matrix matrix)
            {
                this.pdfImage = pdfImage;
                this.scaledWidth = scaledWidth;
                this.scaledHeight = scaledHeight;
                this.matrix = matrix;
            }
        }

        /// <summary>
        /// Returns the cached pattern for this image, size and matrix, or builds and caches a new
        /// one. It uses the same try/finally hand-off as GetPdfImage, so a pattern that fails to
        /// cache is disposed.
        /// </summary>
        internal PdfImagePattern GetPdfPattern(PdfImage pdfImage, int scaledWidth, int scaledHeight, Matrix patternMatrix)
        {
            var patternEntry = new PatternEntry(pdfImage, scaledWidth, scaledHeight, patternMatrix);
            if (patternMap.ContainsKey(patternEntry))
            {
                return patternMap[patternEntry];
            }
            PdfImagePattern localPattern = null;
            PdfImagePattern ret = null;

            try
            {
                localPattern = new PdfImagePattern(this, pdfImage, scaledWidth, scaledHeight, patternMatrix);
                patternMap[patternEntry] = localPattern;
                ret = localPattern;
                localPattern = null;
            }
            finally
            {
                if (localPattern != null)
                {
                    localPattern.Dispose();
                }
            }
            return ret;
        }


        /// <summary>
        /// Save the document to a pdf file
        /// </summary>
        /// <param name="fileName">fileName</param>
        /// <param name="owner">Window owner to display from, can be null</param>
        /// <param name="showUI">false if UI should not be displayed</param>
        /// <returns>string.empty if it's successful, message if not </returns>
        public string WriteFile(string fileName, Window owner, bool showUI)
        {
            // All of the fonts need to be finalized.
            foreach (PdfFont font in plainFonts.Values) font.Update();
            // All four caches are updated before the file opens, after drawing has added its last
            // glyphs.
            foreach (PdfFont font in boldFonts.Values) font.Update();
            foreach (PdfFont font in italicFonts.Values) font.Update();
            foreach (PdfFont font in boldItalicFonts.Values) font.Update();
            // The loop retries opening the file. loop stays true only while the FileStream
            // constructor keeps failing, and it turns false as soon as the file is open.
            bool loop = true;
            while (loop)
            {
                try
                {
                    using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // Cleared right after the open succeeds. The outer IOException handler
                        // reads it to tell a failed open from a failure while flushing or closing.
                        loop = false;
                        using (var writer = new PdfWriter(stream, Encoding.UTF8))
                        {
                            try
                            {
                                WriteHeader(writer);
                                WriteBody(writer);
                                // The position just before the table is kept so the trailer's
                                // startxref can point at it.
                                long xrefStart = writer.Position;
                                WriteXRef(writer);
                                WriteTrailer(writer, xrefStart);
                                // PdfWriter reports failures through Success and ErrorMessage
                                // rather than throwing. Returning from inside the using blocks
                                // still closes the writer and the stream.
                                if (!writer.Success)
                                {
                                    return writer.ErrorMessage;
                                }
                            }
                            catch (ArgumentException x)
                            {
                                // Errors while writing return a message and are not retried, since
                                // loop is already false by then.
                                return "Unable to save pdf file: " + fileName + "\r\n" + x.Message;
                            }
                            catch (IOException x)
                            {
                                return "Unable to save pdf file: " + fileName + "\r\n" + x.Message;
                            }
                            catch (ObjectDisposedException x)
                            {
                                return "Unable to save pdf file: " + fileName + "\r\n" + x.Message;
                            }
                        }
                    }
                }
                catch (IOException x)
                {
                    // Once the file is open, a failure to flush or close it is a failed save.
                    if (!loop)
                    {
                        return "Unable to save pdf file: " + fileName + "\r\n" + x.Message;
                    }
                    // ignore...most likely file is locked. We'll deal with after the using clause.
                }
                catch (UnauthorizedAccessException)
                {
                    // ignore...probably file is locked. We'll deal with after the using clause.
                }
                catch (ArgumentException)
                {
                    // ignore...probably file contains illegal characters. We'll deal with after the using clause.
                }
                catch (SecurityException)
                {
                    // ignore...not ours to handle.We'll deal with after the using clause.
                }
                catch (NotSupportedException)
                {
                    // ignore...not ours to handle.We'll deal with after the using clause.
                }

                // Reached only after a failed open. With UI, OK retries and Cancel gives up.
                // Without UI, the first failure ends the call with a message.
                if (loop)
                {
                    if (showUI)
                    {
                        if (owner == null)
                        {
                            loop = (MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "File open fail {0}. Try again?", fileName), "File open fail", MessageBoxButton.OKCancel) == MessageBoxResult.OK);
                        }
                        else
                        {
                            loop = (MessageBox.Show(owner, string.Format(CultureInfo.CurrentCulture,
                                "File open fail {0}. Try again?", fileName), "File open fail", MessageBoxButton.OKCancel) ==
                                    MessageBoxResult.OK);
                        }
                    }
                    if (!loop || !showUI)
                    {
                        return "Unable to open file while saving pdf: " + fileName;
                    }
                }
            }
            // An empty string means the whole file was written.
            return string.Empty;
        }

        #endregion


        #region Font Methods

        /// <summary>
        /// A font counts as valid when FontDirectory returns a non-empty string for that face and
        /// style.
        /// </summary>
        public static bool IsValidFont(string fontName, bool italic, bool bold)
        {
            return !string.IsNullOrEmpty(FontDirectory.FindFont(fontName, italic, bold));
        }

        /// <summary>
        /// Makes the font active for later text and registers it on the current page, so an active
        /// page is needed. With PageScale 2, a 12-point request is stored as 6.
        /// </summary>
        public void SelectFont(string fontName, double size, bool italic, bool bold)
        {
            activeFont = RetrieveFont(fontName, italic, bold);
            if (activeFont != null)
            {
                activePage.AddFont(activeFont);
                // cheat for now   PageScale is to overcome the one point cap on page size.
                activeFontSize = size / PageScale;
            }
        }
        #endregion


        #region Matrix, Clip and Graphics State Methods

        /// <summary>
        /// Saves the page state and pushes the current matrix and clip, so RestoreGraphicState can
        /// bring back this document's tracked values along with the page's own.
        /// </summary>
        public void SaveGraphicState()
        {
            activePage.SaveGraphicState();
            transformStack.Push(matrix);
            clipStack.Push(clip);
        }

        /// <summary>
        /// Pops the page state and, where anything was saved, the matrix and clip. On empty stacks
        /// the tracked values stay as they are.
        /// </summary>
        public void RestoreGraphicState()
        {
            activePage.RestoreGraphicState();
            if (transformStack.Count > 0)
            {
                matrix = transformStack.Pop();
            }
            // Every save pushes the clip, none included, so the clip pops with its own matrix.
            if (clipStack.Count > 0)
            {
                clip = clipStack.Pop();
            }
        }
        #endregion

        #region Graphic Methods

        /// <summary>
        /// Writes every stroke setting from the pen: width divided by PageScale, miter limit, join,
        /// cap, dash and colour. Each caller wraps it in a save and restore, so the settings end
        /// with the shape.
        /// </summary>
        private void SetPenState(Pen pen)
        {
            // cheat for now
            // PageScale is to overcome the one point cap on page size.
            // which causes the overall image to be scaled on inches instead of 1.5 inches ie pageScale = 4.0 inches/ 6.0 inches
            SetLineWidth(pen.Width / PageScale);
            SetLineMiterLimit(pen.MiterLimit);
            SetLineJoin(pen.LineJoin);
            SetLineCaps(pen.StartCap, pen.EndCap);
            // A pattern is passed only for Custom, because the named styles use fixed arrays and
            // SetLineStyle throws on a Custom style with a null pattern.
            SetLineStyle(pen.DashStyle, pen.DashOffset, pen.DashStyle == WFDashStyle.Custom ? pen.DashPattern : null);
            SetStrokeColor(pen.Color);
        }

        public void SetStrokeAlpha(byte alpha)
        {
            activePage.SetStrokeAlpha(alpha);
        }

        /// <summary>
        /// Writes the RG operator with each channel divided by 256 and printed with two decimals.
        /// For example, 255 gives 0.996, printed as 1.00, and 128 gives 0.50. The alpha channel
        /// goes through SetStrokeAlpha instead.
        /// </summary>
        public void SetStrokeColor(Color color)
        {
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:f} {1:f} {2:f} RG", color.R / 256.0, color.G / 256.0, color.B / 256.0));
        }

        public void SetFillAlpha(byte alpha)
        {
            activePage.SetFillAlpha(alpha);
        }

        /// <summary>
        /// Writes the rg operator for the non-stroking colour used by fills and filled text, with
        /// the same scaling as SetStrokeColor.
        /// </summary>
        public void SetFillColor(Color color)
        {
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:f} {1:f} {2:f} rg", color.R / 256.0, color.G / 256.0, color.B / 256.0));
        }

        /// <summary>
        /// The f format prints two decimals, so widths are rounded to hundredths; for example,
        /// 0.3333 is written as 0.33.
        /// </summary>
        public void SetLineWidth(double width)
        {
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:f} w", width));
        }

        public void SetLineMiterLimit(double miterLimit)
        {
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:f} M", miterLimit));
        }

        /// <summary>
        /// Maps to PDF join codes: miter 0, round 1, bevel 2. Any other value falls back to miter.
        /// </summary>
        public void SetLineJoin(PenLineJoin lineJoin)
        {
            switch (lineJoin)
            {
                case PenLineJoin.Bevel:
                    activePage.AddContentLine("2 j");
                    break;
                case PenLineJoin.Miter:
                    activePage.AddContentLine("0 j");
                    break;
                case PenLineJoin.Round:
                    activePage.AddContentLine("1 j");
                    break;
                default:
                    activePage.AddContentLine("0 j");
                    break;
            }
        }

        /// <summary>
        /// The PDF J operator sets one cap style for every open end of the path, and the start cap
        /// chooses it: Flat 0, Round 1, Square 2. Other cap values write nothing, so the previous
        /// cap stays.
        /// </summary>
        public void SetLineCaps(PenLineCap startCap, PenLineCap endCap)
        {
            switch (startCap)
            {
                case PenLineCap.Flat:
                    activePage.AddContentLine("0 J");
                    break;
                case PenLineCap.Round:
                    activePage.AddContentLine("1 J");
                    break;
                case PenLineCap.Square:
                    activePage.AddContentLine("2 J");
                    break;
            }
        }

        /// <summary>
        /// Writes the d operator, an array of dash and gap lengths followed by the phase. Custom
        /// values are doubled: {3, 1} with offset 0 gives [6.00 2.00 ] 0.00 d. Named styles use
        /// fixed arrays of 6-unit dashes and 2-unit dots. Any other style writes an empty array, a
        /// solid line, with phase 0.
        /// </summary>
        public void SetLineStyle(WFDashStyle dashStyle, double dashOffset, double[] dashPattern)
        {
            switch (dashStyle)
            {
                case WFDashStyle.Custom:
                    if (dashPattern == null)
                    {
                        // Custom needs a pattern; a null one throws before anything is written to
                        // the page.
                        throw new ArgumentNullException("dashPattern");
                    }
                    activePage.AddContent("[");
                    foreach (double value in dashPattern)
                    {
                        activePage.AddContent(string.Format(CultureInfo.InvariantCulture, "{0:f} ", value * 2D));
                    }
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "] {0:f} d", dashOffset));
                    break;
                case WFDashStyle.Dash:
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "[6 2] {0:f} d", dashOffset));
                    break;
                case WFDashStyle.DashDot:
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "[6 2 2 2] {0:f} d", dashOffset));
                    break;
                case WFDashStyle.DashDotDot:
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "[6 2 2 2 2 2] {0:f} d", dashOffset));
                    break;
                case WFDashStyle.Dot:
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "[2 6] {0:f} d", dashOffset));
                    break;
                default:
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "[] 0 d"));
                    break;
            }
        }

        #endregion


        #region Properties


        /// <summary>
        /// Page size in points, set here or through SetPageSize. StartNewPage reads its height for
        /// the y flip.
        /// </summary>
        public Rect MediaBox
        {
            get
            {
                return mediaBox;
            }
            set
            {
                mediaBox = value;
            }
        }

        /// <summary>
        /// Returns the mediaBox scaled by the transform. Basically the "physical" page size.
        /// </summary>
        private Rect ScaledMediaBox
        {
            get
            {
                // The scale reads Transform and PageScale, so the result is the media box
                // expressed in the coordinates the caller draws in. Only the size of each scale
                // counts, as the page's base transform flips y.
                double scaleX = Math.Abs(Transform.M11 * PageScale);
                double scaleY = Math.Abs(Transform.M22 * PageScale);
                // For example, after ScaleTransform(2, 2) with PageScale 1, a 612 by 792 box reads
                // as 306 by 396. Right after StartNewPage, M22 is -1, and its absolute value keeps
                // the box at full size.
                return new Rect(mediaBox.Left / scaleX, mediaBox.Top / scaleY, mediaBox.Width / scaleX, mediaBox.Height / scaleY);
            }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Builds a subset-style name: GARRETRA, a three-letter tag from id in base 26, a plus
        /// sign, then the font name with spaces written as #20. For example, id 1 gives AAB, id 27
        /// gives ABB and id 703 gives BBB. Three letters cover ids 0 to 17575.
        /// </summary>
        internal static string CreateFontName(string fontName, int id)
        {
            var subsetTag = new StringBuilder();
            subsetTag.Append((char)('A' + id / 26 / 26));
            // Removes the first letter's share, so the last two letters encode what is left: 703
            // drops 676 and leaves 27.
            id -= (id / 26 / 26) * 26 * 26;
            subsetTag.Append((char)('A' + id / 26));
            subsetTag.Append((char)('A' + id % 26));

            var sb = new StringBuilder();
            foreach (char c in fontName)
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                    continue;
                }
                sb.Append(string.Format(CultureInfo.InvariantCulture, "#{0:x}", (int)c));
            }
            return string.Format(CultureInfo.InvariantCulture, "GARRETRA{0}+{1}", subsetTag.ToString(), fontName.Replace(" ", "#20"));
        }

        /// <summary>
        /// Writes the trailer dictionary, the startxref offset taken before WriteXRef, and the
        /// end-of-file marker. Readers find the table from that offset.
        /// </summary>
        private void WriteTrailer(PdfWriter writer, long xrefStart)
        {
            writer.Write("trailer\n");
            using (PdfDictionary trailerDictionary = CreateTrailerDictionary())
            {
                trailerDictionary.WriteObjectBody(writer);
                writer.Write("\nstartxref\n");
                writer.Write(xrefStart.ToString("d", CultureInfo.InvariantCulture));
                writer.Write("\n%%EOF\n");
            }
        }

        /// <summary>
        /// Size counts the objects plus the free entry 0, matching the subsection WriteXRef writes.
        /// The trailer is written inline after the table and takes no object number.
        /// </summary>
        private PdfDictionary CreateTrailerDictionary()
        {
            // Create the trailer dictionary, but do not add it to the list
            var dictionary = new PdfDictionary(this, false);

            dictionary.SetEntry("Size", (pdfObjectList.Count + 1).ToString("d", CultureInfo.InvariantCulture));
            dictionary.SetEntry("Root", catalog.Reference);
            dictionary.SetEntry("Info", info);

            // ID is a 32 byte id...create a guid and remove the "-"
            string id = Guid.NewGuid().ToString().Replace("-", "");
            // The 32 hex digits go out as a hex string, and the same value fills both entries of
            // the ID array.
            dictionary.SetEntry("ID", string.Format(CultureInfo.InvariantCulture, "[<{0}><{0}>]", id));

            return dictionary;
        }

        /// <summary>
        /// Writes one subsection that starts at object 0 with Count + 1 entries: the fixed free
        /// entry, then each object's own entry in list order. Each entry in the standard is 20
        /// bytes, which is why the free entry ends in a two-character line end.
        /// </summary>
        private void WriteXRef(PdfWriter writer)
        {
            writer.Write("xref\n");
            writer.Write(string.Format(CultureInfo.InvariantCulture, "0 {0}\n", pdfObjectList.Count + 1));
            writer.Write("0000000000 65535 f\r\n");
            foreach (PdfObject o in pdfObjectList)
            {
                o.WriteXRef(writer);
            }
        }

        /// <summary>
        /// Writes every object in list order. WriteFile runs this before WriteXRef, so each body
        /// exists in the file before its table entry is written.
        /// </summary>
        private void WriteBody(PdfWriter writer)
        {
            foreach (PdfObject o in pdfObjectList)
            {
                o.WriteBody(writer);
            }
        }

        /// <summary>
        /// Appends an object. It is written in the body and listed in the table in the order of
        /// these calls.
        /// </summary>
        internal void AddObject(PdfObject pdfObject)
        {
            pdfObjectList.Add(pdfObject);
        }

        /// <summary>
        /// Returns the next object number and advances the counter: 1, then 2, then 3.
        /// </summary>
        internal int GetID()
        {
            return objectId++;
        }


        /// <summary>
        /// Returns the next font number with the same scheme, apart from the object numbers.
        /// </summary>
        internal int GetFontID()
        {
            return fontID++;
        }

        /// <summary>
        /// Picks the cache for the style, then looks up the upper-cased name and creates a
        /// PdfType0Font on first use. The try/finally disposes a font that was built but could not
        /// be cached.
        /// </summary>
        private PdfFont RetrieveFont(string fontName, bool italic, bool bold)
        {
            Dictionary<string, PdfFont> fonts;
            // Invariant upper-casing makes the key independent of case and of the current culture,
            // so Arial and ARIAL in one style share a font.
            fontName = fontName.ToUpper(CultureInfo.InvariantCulture);
            if (bold && italic)
            {
                fonts = boldItalicFonts;
            }
            else if (bold)
            {
                fonts = boldFonts;
            }
            else if (italic)
            {
                fonts = italicFonts;
            }
            else
            {
                fonts = plainFonts;
            }
            if (!fonts.ContainsKey(fontName))
            {
                PdfType0Font localFont = null;
                try
                {
                    localFont = new PdfType0Font(this, fontName, italic, bold, true);
                    fonts[fontName] = localFont;
                    localFont = null;
                }
                finally
                {
                    if (localFont != null)
                    {
                        localFont.Dispose();
                    }
                }
            }
            return fonts[fontName];
        }

        /// <summary>
        /// Writes the version line, then the marker line described below. Both come before the
        /// first object, so body offsets start after them.
        /// </summary>
        private static void WriteHeader(PdfWriter writer)
        {
            writer.Write("%PDF-1.4\n");
            // Add 4 bytes with character > 127 so Acrobat understands we are transmitting binary characters
            writer.Write(new byte[] { 0x25, 0x80, 0x80, 0x80, 0x80, 0x0a });
        }

        #endregion

        #region Drawing Methods

        /// <summary>
        /// Returns the height unchanged. The flip is done by the page transform set in
        /// StartNewPage, and drawing code routes heights through here.
        /// </summary>
        private static double AdjustHeight(double height)
        {
            return height;
        }

        /// <summary>
        /// Returns y unchanged, for the same reason as AdjustHeight. Every drawing call passes its
        /// y values through here.
        /// </summary>
        private static double AdjustY(double y)
        {
            return y;
        }

        /// <summary>
        /// Writes one text object for the glyph runs: render mode, font and size, text matrix,
        /// start position, then the glyph ids as two-byte hex in a show string. When a glyph comes
        /// from another font, the string is closed, SelectFont switches fonts and a new string
        /// opens. activeFont is put back afterwards, even on failure.
        /// </summary>
        private void DrawGlyphs(List<GlyphInfo> glyphs, double x, double y, Matrix tm, TextMode textMode)
        {
            PdfFont prevFont = activeFont;
            try
            {
                activePage.AddContentLine("BT");
                // Tr 1 strokes the glyph outlines and Tr 2 fills and strokes them. Fill, mode 0,
                // needs no operator here.
                if (TextMode.Stroke == textMode)
                {
                    activePage.AddContentLine("1 Tr");
                }
                else if (TextMode.StrokeAndFill == textMode)
                {
                    activePage.AddContentLine("2 Tr");
                }

                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "/{0} {1:F4} Tf", activeFont.PdfName, activeFontSize));

                FontInfo fontInfo = FontDirectory.FindFontInfo(activeFont.FontName, activeFont.Italic, activeFont.Bold);
                // Moves the baseline down by the ascent, so y names the top of the text rather
                // than the baseline. For example, size 12 with ascent 1854 and 2048 units per em
                // moves y by about 10.86.
                y += activeFontSize * fontInfo.Ascent / fontInfo.UnitsPerEm;

                if (!tm.IsIdentity)
                {
                    // The second row is negated to flip y, as the identity case below does. The
                    // offsets are negated because tm, built by appending, turns about the negated
                    // pivot.
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} {4:F4} {5:F4} Tm",
                        tm.M11, tm.M12, -tm.M21, -tm.M22, -tm.OffsetX, -tm.OffsetY));
                }
                else
                {
                    // This text matrix flips y back, so glyphs stand upright under the page's
                    // flipped transform.
                    activePage.AddContentLine("1 0 0 -1 0 0 Tm");
                }
                // Under the flipped text matrix, a Td of x and -y lands at x, y in the caller's
                // downward coordinates.
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} Td", x, -AdjustY(y)));
                activePage.AddContent("<");
                foreach (var g in glyphs)
                {
                    if (string.Compare(this.activeFont.FontName, g.FontInfo.FontNames[0], StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // Need to switch fonts...this is a special case.
                        // Note that this case will go away when we can have shadowed fonts.
                        SelectFont(g.FontInfo.FontNames[0], activeFontSize * this.pageScale, activeFont.Italic, activeFont.Bold);
                        // The open string is shown before the new Tf, because one show string uses
                        // a single font.
                        activePage.AddContentLine("> Tj");
                        activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "/{0} {1:F4} Tf", activeFont.PdfName, activeFontSize));
                        activePage.AddContent("<");
                    }
                    // Records the glyph with the font that shows it, before its ids are written.
                    activeFont.Add(g);
                    foreach (int gi in g.Glyphs)
                    {
                        // Each glyph id is written as two bytes, high then low; id 300 becomes
                        // 012C.
                        activePage.AddContent(((gi & 0xFF00) >> 8).ToString("X02", CultureInfo.InvariantCulture));
                        activePage.AddContent((gi & 0xFF).ToString("X02", CultureInfo.InvariantCulture));
                    }
                }
                activePage.AddContentLine("> Tj");
                // The render mode outlives ET, so a stroked string sets it back to fill.
                if (TextMode.Fill != textMode)
                {
                    activePage.AddContentLine("0 Tr");
                }
                activePage.AddContentLine("ET");
            }
            finally
            {
                // The font from before the call is restored, so a switch inside a run doesn't
                // change which font later text starts with.
                activeFont = prevFont;
            }
        }

        /// <summary>
        /// Draws one line at x, y with the active font and the current fill colour, and no
        /// rotation. A font must have been selected, because the metrics lookup reads activeFont.
        /// </summary>
        public void DrawString(string text, double x, double y, TextMode textMode)
        {
            if (text == null) { throw new ArgumentNullException("text"); }
            DrawString(text, x, y, Matrix.Identity, textMode);
        }

        /// <summary>
        /// Looks up the active font's metrics and turns the text into glyphs through ScriptAdjust
        /// before drawing them.
        /// </summary>
        private void DrawString(string text, double x, double y, Matrix tm, TextMode textMode)
        {
            if (text == null) { throw new ArgumentNullException("text"); }
            FontInfo fi = FontDirectory.FindFontInfo(activeFont.FontName, activeFont.Italic, activeFont.Bold);
            // Trailing spaces are trimmed from the text being printed.
            DrawGlyphs(ScriptAdjust.GetGlyphs(text.TrimEnd(' '), fi), x, y, tm, textMode);
        }

        /// <summary>
        /// Selects the font and fill colour, then draws one line. No save surrounds it, so the
        /// colour and the font stay set after the call.
        /// </summary>
        public void DrawString(string text, Font font, Color brushColor, double xPosition, double yPosition, TextMode textMode)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            SelectFont(font.Name, font.Size, font.Italic, font.Bold);
            SetFillColor(brushColor);
            DrawString(text, xPosition, yPosition, textMode);
        }

        /// <summary>
        /// Wraps text inside layoutRect, aligned left and top, with no rotation.
        /// </summary>
        public void DrawString(string text, Font font, Rect layoutRect, TextMode textMode)
        {
            DrawString(text, font, layoutRect, AlignmentX.Left, AlignmentY.Top, textMode);
        }

        public void DrawString(string text, Font font, double x, double y, AlignmentX xAlign, AlignmentY yAlign, TextMode textMode)
        {
            // The alignment says which part of the text stands at the point, so the text is laid
            // out in a rectangle of its own size placed around the point.
            Size size = MeasureString(text, font);
            // For example, centred text 40 wide at x 100 starts at 80, and right-aligned it starts
            // at 60.
            double left = xAlign == AlignmentX.Center ? x - size.Width / 2.0 : xAlign == AlignmentX.Right ? x - size.Width : x;
            double top = yAlign == AlignmentY.Center ? y - size.Height / 2.0 : yAlign == AlignmentY.Bottom ? y - size.Height : y;
            DrawString(text, font, new Rect(left, top, size.Width, size.Height), xAlign, yAlign, textMode);
        }

        /// <summary>
        /// Metrics lookup for a font's face and style, the same lookup the measuring and drawing
        /// code uses.
        /// </summary>
        public static FontInfo GetFontInfo(Font font)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            return FontDirectory.FindFontInfo(font.Name, font.Italic, font.Bold);
        }

        /// <summary>
        /// Same as the full overload with an angle of 0, so no rotation matrix is built.
        /// </summary>
        public void DrawString(string text, Font font, Rect layoutRect, AlignmentX xAlignment, AlignmentY yAlignment, TextMode textMode)
        {
            DrawString(text, font, layoutRect, xAlignment, yAlignment, 0.0, 0.0, 0.0, textMode);
        }

        /// <summary>
        /// Breaks text into lines that fit layoutRect's width and draws each through DrawString at
        /// an aligned position. Breaks come at whitespace, after hyphens and at line breaks, and
        /// mid-word only when a word alone is too wide. Line height is ascent minus descent plus
        /// line gap, scaled by size and PageScale. Center and Bottom shift the block down, never
        /// up.
        /// </summary>
        public void DrawString(string text, Font font, Rect layoutRect, AlignmentX xAlignment, AlignmentY yAlignment, double angle, double rotX, double rotY, TextMode textMode)
        {
            if (text == null) { throw new ArgumentNullException("text"); }
            if (font == null) { throw new ArgumentNullException("font"); }
            var rotTrans = new Matrix();
            Matrix tm = Matrix.Identity;
            // The rotation matrix is built only for a non-zero angle. Otherwise text keeps the
            // identity, and DrawGlyphs writes the plain flip.
            if (!WinHost.CSharp.DoubleUtil.AreClose(angle, 0.0))
            {
                rotTrans.Translate(rotX, AdjustY(rotY));
                rotTrans.Rotate(angle);
                rotTrans.Translate(-rotX, -AdjustY(rotY));
                tm = rotTrans;
            }
            // The page state saved here is restored in the finally block, even when drawing
            // throws.
            SaveGraphicState();
            try
            {
                SelectFont(font.Name, font.Size, font.Italic, font.Bold);
                FontInfo fi = FontDirectory.FindFontInfo(font.Name, font.Italic, font.Bold);
                double yPos = 0.0;
                // For example, size 12 with ascent 1854, descent -434, line gap 67 and 2048 units
                // per em gives 12 × 2355 / 2048, about 13.8, at PageScale 1.
                double height = font.Size * (fi.LineGap + fi.Ascent - fi.Descent) / (fi.UnitsPerEm * PageScale);
                double layoutRight = layoutRect.Width;
                // lineWidth is the current line's width so far, fitLineWidth its width up to the
                // last break point, and splitWidth the width gathered since that point. wordSplit
                // and lastSplit mark the last break point and the start of the current line.
                double lineWidth = 0.0;
                double fitLineWidth = 0.0;
                double splitWidth = 0.0;
                int wordSplit = 0;
                int lastSplit = 0;
                var lineList = new List<string>();
                var pointList = new List<Point>();
                List<GlyphInfo> glyphs = ScriptAdjust.GetGlyphs(text, fi);
                glyphs.Sort();
                for (int gi = 0; gi < glyphs.Count; gi++)
                {
                    GlyphInfo glyph = glyphs[gi];
                    double charWidth = glyph.GetWidth() * font.Size / (glyph.FontInfo.UnitsPerEm * this.PageScale);
                    bool forceBreak = false;
                    // A line break ends the line here and adds no width. A carriage return
                    // followed by a line feed is stepped over as one break.
                    if (glyph.Chars.Contains('\r') || glyph.Chars.Contains('\n'))
                    {
                        charWidth = 0.0;
                        forceBreak = true;
                        wordSplit = gi;
                        if (gi + 1 < text.Length && text[gi + 1] == '\n' && text[gi] == '\r')
                        {
                            ++gi;
                        }
                        splitWidth = 0.0;
                        fitLineWidth = lineWidth;
                    }

                    bool canBreak = false;
                    foreach (char c in glyph.Chars)
                    {
                        if (char.IsWhiteSpace(c))
                        {
                            canBreak = true;
                            break;
                        }
                    }
                    
                    if (lineWidth + charWidth > layoutRight + 1 || forceBreak)
                    {
                        // The line is aligned by its width up to the break point, which leaves out
                        // a trailing space.
                        double xPos;
                        if (xAlignment == AlignmentX.Center)
                        {
                            xPos = (layoutRect.Width - fitLineWidth) / 2.0;
                        }
                        else if (xAlignment == AlignmentX.Right)
                        {
                            xPos = layoutRight - fitLineWidth;
                        }
                        else
                        {
                            xPos = 0.0;
                        }

                        // A line is kept only when it has characters, so a break right at the line
                        // start adds nothing.
                        if (wordSplit - lastSplit > 0)
                        {
                            lineList.Add(text.Substring(lastSplit, wordSplit - lastSplit));
                            pointList.Add(new Point(layoutRect.X + xPos, yPos));
                        }
                        // The next line starts with the part of the word after the break point.
                        // That is nothing when the break is this glyph, this glyph's width when it
                        // follows the break, and otherwise the width gathered since the break.
                        if (wordSplit == gi)
                        {
                            splitWidth = 0.0;
                        }
                        else if ((wordSplit + 1) == gi)
                        {
                            splitWidth = charWidth;
                        }
                        lineWidth = splitWidth;
                        // After a forced break the next line starts past the break character.
                        // Otherwise it starts at the break point and carries the unfinished word
                        // down.
                        if (forceBreak)
                        {
                            lastSplit = gi + 1;
                        }
                        else
                        {
                            lastSplit = wordSplit;
                        }
                        // A whitespace glyph that opens a fresh line adds no width, so wrapped
                        // lines don't begin with a space.
                        if (!canBreak || lineWidth > 0.0)
                        {
                            lineWidth += charWidth;
                        }
                        // y advances one line height for each break after the start of the text.
                        if (wordSplit > 0)
                        {
                            yPos += height;
                        }
                        wordSplit = gi + 1;
                        fitLineWidth = lineWidth;
                    }
                    else
                    {
                        splitWidth += charWidth;
                        lineWidth += charWidth;
                    }

                    // Whitespace and hyphens mark a new break point. For whitespace, the fitting
                    // width leaves out the space itself, while a hyphen stays counted on its line.
                    if (canBreak || glyph.Chars.Contains('-'))
                    {
                        splitWidth = 0.0;
                        wordSplit = gi + 1;
                        fitLineWidth = lineWidth;
                        if (canBreak)
                        {
                            fitLineWidth -= charWidth;
                        }
                    }
                }

                // Whatever follows the last break becomes the final line, aligned by its full
                // width.
                if (text.Length > lastSplit)
                {
                    double xPos;
                    if (xAlignment == AlignmentX.Center)
                    {
                        xPos = (layoutRect.Width - lineWidth) / 2.0;
                    }
                    else if (xAlignment == AlignmentX.Right)
                    {
                        xPos = layoutRight - lineWidth;
                    }
                    else
                    {
                        xPos = 0.0;
                    }

                    lineList.Add(text.Substring(lastSplit, text.Length - lastSplit));
                    pointList.Add(new Point(layoutRect.X + xPos, yPos));
                }

                // Bottom and Center use the room left below the last line: box height minus the
                // last line's top minus one line height. A 100-high box with three 13.8 lines has
                // yPos 27.6 and room 58.6, so Center shifts by 29.3.
                double yOffset = 0.0;
                switch (yAlignment)
                {
                    case AlignmentY.Bottom:
                        yOffset = layoutRect.Height - yPos - height;
                        break;
                    case AlignmentY.Center:
                        yOffset = (layoutRect.Height - yPos - height) / 2.0;
                        break;
                    case AlignmentY.Top:
                        break;
                }

                // When the text is taller than the box the offset comes out negative; clamping it
                // starts the text at the top, and the text runs past the bottom.
                yOffset = Math.Max(0.0, yOffset);
                for (int index = 0; index < lineList.Count; index++)
                {
                    DrawString(lineList[index], pointList[index].X, layoutRect.Y + pointList[index].Y + yOffset, tm, textMode);
                }
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// Measures one line as the sum of glyph advances, scaled by size over units per em and
        /// PageScale, with a height of one line. Text with line breaks is split and measured line
        /// by line: the widest line sets the width and the heights add up. Null text measures as
        /// zero.
        /// </summary>
        private Size MeasureString(string text, Font font, bool exact)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            if (text == null)
            {
                return new Size(0.0, 0.0);
            }

            if (text.Contains("\r") || text.Contains("\n"))
            {
                var size = new Size(0.0, 0.0);
                // A carriage return and line feed pair becomes one break first, so a, CR, LF, b
                // measures two lines rather than three with an empty middle one.
                text = text.Replace("\r\n", "\r");
                foreach (string s in text.Split('\r', '\n'))
                {
                    Size lineSize = this.MeasureString(s, font, exact);
                    size.Height += lineSize.Height;
                    size.Width = Math.Max(size.Width, lineSize.Width);
                }

                return size;
            }

            FontInfo fi = FontDirectory.FindFontInfo(font.Name, font.Italic, font.Bold);
            double width = 0.0;
            List<GlyphInfo> glyphs = ScriptAdjust.GetGlyphs(text, fi);
            foreach (GlyphInfo g in glyphs)
            {
                // For example, an advance of 1139 units at size 12 and 2048 units per em adds
                // about 6.67.
                width += (g.GetWidth() * font.Size) / (this.pageScale * g.FontInfo.UnitsPerEm);
            }
            return new Size(width, font.Size * (fi.LineGap + fi.Ascent - fi.Descent) / (fi.UnitsPerEm * this.PageScale));
        }

        /// <summary>
        /// Single-line measure of the whole text, trailing spaces included; only explicit line
        /// breaks add lines.
        /// </summary>
        public Size MeasureString(string text, Font font)
        {
            return MeasureString(text, font, false);
        }

        /// <summary>
        /// Counts lines by dividing the wrapped height from the width overload by one line height
        /// and rounding to the nearest whole number. Three lines give 3.0, and adding 0.5 then
        /// truncating gives 3. Null text gives 0.
        /// </summary>
        public int MeasureLines(string text, Font font, int width)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            FontInfo fi = FontDirectory.FindFontInfo(font.Name, font.Italic, font.Bold);
            Size size = MeasureString(text, font, width);
            return (int)(size.Height / (font.Size * (fi.LineGap + fi.Ascent - fi.Descent) / (fi.UnitsPerEm * this.PageScale)) + 0.5);
        }

        /// <summary>
        /// Simulates wrapping at width, with the same one-unit allowance as the drawing wrap, to
        /// count lines and find the widest one. The width returned is the widest line plus one, and
        /// at least 1. The height is the line count times one line height, so empty text still
        /// reports one line. A carriage return breaks the line, and a line feed right after it is
        /// skipped.
        /// </summary>
        public Size MeasureString(string text, Font font, int width)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            if (text == null)
            {
                return new Size(0.0, 0.0);
            }

            FontInfo fi = FontDirectory.FindFontInfo(font.Name, font.Italic, font.Bold);
            double maxWidth = 1.0;
            double lineWidth = 0.0;
            int lineCount = 1;
            double splitWidth = 0.0;
            bool finishedLine = false;
            List<GlyphInfo> glyphs = ScriptAdjust.GetGlyphs(text, fi);
            glyphs.Sort();
            foreach (GlyphInfo glyph in glyphs)
            {
                double charWidth = glyph.GetWidth() * font.Size / (glyph.FontInfo.UnitsPerEm * this.PageScale);
                bool forceBreak = false;

                if (glyph.Chars.Contains('\n'))
                {
                    if (finishedLine)
                    {
                        finishedLine = false;
                        continue;
                    }
                    forceBreak = true;
                }
                else if (glyph.Chars.Contains('\r'))
                {
                    forceBreak = true;
                    finishedLine = true;
                }
                else
                {
                    finishedLine = false;
                }

                if ((lineWidth + charWidth) > (width + 1) || forceBreak)
                {
                    // maxWidth keeps the widest finished line, plus one.
                    maxWidth = Math.Max(lineWidth + 1.0, maxWidth);
                    if (forceBreak)
                    {
                        lineWidth = 0.0;
                    }
                    else
                    {
                        lineWidth = splitWidth;
                    }
                    // A single whitespace glyph landing at the start of a new line adds no width.
                    if (lineWidth > 0.0 || glyph.Chars.Count != 1 || !char.IsWhiteSpace(glyph.Chars[0]))
                    {
                        lineWidth += charWidth;
                    }
                    lineCount++;
                }
                else
                {
                    lineWidth += charWidth;
                    splitWidth += charWidth;
                }
                // A single whitespace glyph or a hyphen is a break point, so the width carried to
                // a wrapped line restarts there.
                if ((glyph.Chars.Count == 1 && char.IsWhiteSpace(glyph.Chars[0])) || glyph.Chars.Contains('-'))
                {
                    splitWidth = 0.0;
                }
            }
            maxWidth = Math.Max(lineWidth + 1.0, maxWidth);
            return new Size(maxWidth, lineCount * font.Size * (fi.LineGap + fi.Ascent - fi.Descent) / (fi.UnitsPerEm * this.PageScale));
        }

        public Size MeasureString(string text, Font font, Point origin, AlignmentX xAlign, AlignmentY yAlign)
        {
            return MeasureString(text, font);
        }

        public Size MeasureString(string text, Font font, Size layoutArea, AlignmentX xAlign, AlignmentY yAlign, out int charactersFitted, out int linesOut)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            // Null text throws here, unlike the other measuring overloads, which return an empty
            // size or rect.
            if (text == null) { throw new ArgumentNullException("text"); }
            charactersFitted = text.Length;
            linesOut = 1;
            return MeasureString(text, font);
        }

        /// <summary>
        /// Returns a rectanagle that is the exact size of the string. Only works for the ELRORIA version. There will be problems
        /// when used to replicate some of the XRGraphic functionality into Crystal Reports.
        /// the exact size of the string. Exactness doesn't quite work with Text in CR.
        /// </summary>
        /// <param name="text">string to be measured.</param>
        /// <param name="font">Font to be used</param>
        /// <param name="measureTrailingSpaces">When true the trailing spaces will be included.</param>
        /// <returns></returns>
        public Rect MeasureTextExact(string text, Font font, bool measureTrailingSpaces)
        {
            if (font == null) { throw new ArgumentNullException("font"); }
            if (text == null)
            {
                return Rect.Empty;
            }
            // Trailing whitespace of any kind is trimmed, and all-whitespace text gives
            // Rect.Empty. For example, ab followed by a space and a tab is measured as ab.
            if (!measureTrailingSpaces)
            {
                int i;
                for (i = text.Length - 1; i >= 0; i--)
                {
                    if (!char.IsWhiteSpace(text, i))
                    {
                        break;
                    }
                }
                if (i == -1)
                {
                    return Rect.Empty;
                }
                text = text.Substring(0, i + 1);
            }
            var s = MeasureString(text, font, true);
            // The rect starts at the origin and widens the measured width by MeasureCheat.
            return new Rect(0, 0, s.Width + MeasureCheat, s.Height);
        }
        #endregion

        #region Draw Line

        /// <summary>
        /// Strokes one segment with whatever stroke settings the page has: move, line, stroke.
        /// </summary>
        public void DrawLine(double startX, double startY, double endX, double endY)
        {
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} m", startX, AdjustY(startY)));
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} l", endX, AdjustY(endY)));
            activePage.AddContentLine("S");
        }

        public void DrawLine(double startX, double startY, double endX, double endY, Color color)
        {
            // The colour is written without a save, so it stays set for later strokes on this
            // page.
            SetStrokeColor(color);
            DrawLine(startX, startY, endX, endY);
        }

        public void DrawLine(Pen pen, Point point1, Point point2)
        {
            DrawLine(pen, point1.X, point1.Y, point2.X, point2.Y);
        }

        public void DrawLine(Pen pen, double x1, double y1, double x2, double y2)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            // A zero-width pen draws nothing. Otherwise the pen is applied inside a save and
            // restore, so its settings end with the line.
            if (pen.Width == 0.0) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                DrawLine(x1, y1, x2, y2);
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        #endregion

        #region Draw, Fill Rectangle Methods

        public void DrawRectangle(Pen pen, Rect rect)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            // Passes left, top, width and height on unchanged.
            DrawRectangle(pen, rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public void DrawRectangle(Pen pen, double x, double y, double width, double height)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (pen.Width == 0.0) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                // re takes a corner and a size. In the flipped page space the corner is the top
                // left and the height grows downward.
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} re", x, AdjustY(y), width, AdjustHeight(height)));
                activePage.AddContentLine("S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        public void FillRectangle(Color fillColor, double x, double y, double width, double height)
        {
            // A colour with alpha 0 draws nothing. Otherwise the fill uses the colour's red, green
            // and blue channels.
            if (fillColor.A == 0) { return; }
            try
            {
                SaveGraphicState();
                SetFillColor(fillColor);
                double yPos = AdjustY(y);
                double yHeight = AdjustHeight(height);

                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} re", x, yPos, width, yHeight));
                activePage.AddContentLine("f");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        public void FillRectangle(Color fillColor, Rect rect)
        {
            FillRectangle(fillColor, rect.Left, rect.Top, rect.Width, rect.Height);
        }

        [CLSCompliant(false)]
        public void FillRectangle(Color fillColor, int x, int y, int width, int height)
        {
            // Converts to double and forwards to the main overload.
            FillRectangle(fillColor, (double)x, (double)y, (double)width, (double)height);
        }

        #endregion

        #region Draw, Fill Ellipse Methods

        /// <summary>
        /// Traces an ellipse as four cubic Bézier quarters, from the left middle through the top,
        /// right and bottom back to the start. Each control point sits C times the half-axis away
        /// from its on-curve point, along the tangent.
        /// </summary>
        private void DrawEllipsePath(Rect rect)
        {
            // C is 4(√2 − 1)/3, the standard factor for approximating a quarter circle with one
            // cubic curve.
            const double C = 0.5522847771644592D;
            var points = new Point[13];
            double centerX = rect.Left + rect.Width / 2D;
            double centerY = rect.Top + rect.Height / 2D;
            // For a 100 by 50 rect, tX is about 27.6 and tY about 13.8.
            double tX = C * rect.Width / 2D;
            double tY = C * rect.Height / 2D;

            points[0] = new Point(rect.Left, centerY);
            points[1] = new Point(rect.Left, centerY - tY);
            points[2] = new Point(centerX - tX, rect.Top);
            points[3] = new Point(centerX, rect.Top);
            points[4] = new Point(centerX + tX, rect.Top);
            points[5] = new Point(rect.Right, centerY - tY);
            points[6] = new Point(rect.Right, centerY);
            points[7] = new Point(rect.Right, centerY + tY);
            points[8] = new Point(centerX + tX, rect.Bottom);
            points[9] = new Point(centerX, rect.Bottom);
            points[10] = new Point(centerX - tX, rect.Bottom);
            points[11] = new Point(rect.Left, centerY + tY);
            // The thirteenth point repeats the first, so the last curve closes the shape: one move
            // point plus four groups of three.
            points[12] = points[0];

            DrawBezierPath(points);
        }

        /// <summary>
        /// Strokes the ellipse path with the pen inside a save and restore. Zero-width pens draw
        /// nothing.
        /// </summary>
        public void DrawEllipse(Pen pen, Rect rect)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (pen.Width == 0.0) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                DrawEllipsePath(rect);
                activePage.AddContentLine("S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// Fills the ellipse path with the nonzero rule inside a save and restore. Colours with
        /// alpha 0 skip drawing.
        /// </summary>
        public void FillEllipse(Color fillColor, double x, double y, double width, double height)
        {
            if (fillColor.A == 0) { return; }
            try
            {
                SaveGraphicState();
                SetFillColor(fillColor);
                DrawEllipsePath(new Rect(x, y, width, height));
                activePage.AddContentLine("f");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        public void FillEllipse(Color fillColor, Rect rect)
        {
            FillEllipse(fillColor, rect.Left, rect.Top, rect.Width, rect.Height);
        }

        [CLSCompliant(false)]
        public void FillEllipse(Color fillColor, int x, int y,
            int width, int height)
        {
            FillEllipse(fillColor, (double)x, (double)y, (double)width, (double)height);
        }
        #endregion

        #region Draw, FillPath Methods

        /// <summary>
        /// Moves to the first point, then writes a c curve for each following group of three: two
        /// control points and an end point. Points after the last full group are not written, so 7,
        /// 8 or 9 points all give two curves. Nothing is painted here; callers add S or f.
        /// </summary>
        private void DrawBezierPath(Point[] points)
        {
            if (points == null) { throw new ArgumentNullException("points"); }
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} m", points[0].X, AdjustY(points[0].Y)));
            for (int i = 1; i < points.Length - 2; i += 3)
            {
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} {4:F4} {5:F4} c",
                    points[i].X, AdjustY(points[i].Y), points[i + 1].X, AdjustY(points[i + 1].Y), points[i + 2].X, AdjustY(points[i + 2].Y)));
            }
        }

        /// <summary>
        /// Needs a non-zero pen width and at least three points; otherwise nothing is drawn.
        /// </summary>
        public void DrawBezier(Pen pen, Point[] points)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (points == null) { throw new ArgumentNullException("points"); }
            if (pen.Width == 0.0) { return; }
            if (points.Length < 3) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                DrawBezierPath(points);
                activePage.AddContentLine("S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// This method draws the path defined by AddLine and AddBezier calls to the drawing context, in the provided pen.
        /// </summary>
        /// <param name="pen">A <see cref="Pen"/> used to specify the style of the path to be drawn.</param>
        /// <param name="points">An array of <see cref="Point"/> structures that represents the point collection of the path to render.</param>
        public void DrawLines(Pen pen, Point[] points)
        {
            if (points == null) { throw new ArgumentNullException("points"); }
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (pen.Width == 0.0) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                // At least two points are needed before any path is built.
                if (points.Length > 1)
                {
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} m", points[0].X, AdjustY(points[0].Y)));
                    for (int i = 0; i < points.Length; i++)
                    {
                        activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} l", points[i].X, AdjustY(points[i].Y)));
                    }
                }
                activePage.AddContentLine("S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// Builds a path without painting it. With no types, the points form one closed polygon.
        /// With types, each point's Close flag is masked off. Mark starts a subpath, Line adds a
        /// segment, ControlPoint writes bare coordinates, and Bezier writes its end point with c,
        /// using the two control points before it. A Close flag closes the subpath with h.
        /// </summary>
        private void DrawPolygonPath(Point[] points, PdfPointType[] types)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }
            // Fewer than two points writes nothing.
            if (points.Length > 1)
            {
                int i;
                if (types == null)
                {
                    activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} m", points[0].X, AdjustY(points[0].Y)));
                    for (i = 0; i < points.Length; i++)
                    {
                        activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} l", points[i].X, AdjustY(points[i].Y)));
                    }
                    activePage.AddContentLine("h");
                }
                else
                {
                    int curve = 0;
                    // Leading Mark points are skipped down to the last one before the first other
                    // type; types Mark, Mark, Line start at index 1. If every point is a Mark,
                    // nothing is written.
                    for (i = 0; i < points.Length; i++)
                    {
                        if ((types[i] & ~PdfPointType.Close) != PdfPointType.Mark)
                        {
                            i = Math.Max(0, i - 1);
                            break;
                        }
                    }
                    for (; i < points.Length; i++)
                    {
                        if ((types[i] & ~PdfPointType.Close) == PdfPointType.Mark)
                        {
                            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} m",
                                points[i].X, AdjustY(points[i].Y)));
                            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} l",
                                points[i].X, AdjustY(points[i].Y)));
                        }
                        else if ((types[i] & ~PdfPointType.Close) == PdfPointType.Line)
                        {
                            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} l",
                                points[i].X, AdjustY(points[i].Y)));
                        }
                        else if ((types[i] & ~PdfPointType.Close) == PdfPointType.ControlPoint)
                        {
                            // Two ControlPoint entries and then a Bezier entry form one operator:
                            // x1 y1 x2 y2 x3 y3 c.
                            activePage.AddContent(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} ",
                                points[i].X, AdjustY(points[i].Y)));
                            curve++;
                        }
                        else if ((types[i] & ~PdfPointType.Close) == PdfPointType.Bezier)
                        {
                            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} c",
                                points[i].X, AdjustY(points[i].Y)));
                            curve = 0;
                        }
                        if ((types[i] & PdfPointType.Close) == PdfPointType.Close)
                        {
                            activePage.AddContentLine("h");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Intersects the page's clip with the path by the nonzero rule. W sets the clip and n ends
        /// the path without painting. The clip lasts until the enclosing graphic state is restored.
        /// </summary>
        public void AddClip(Point[] points, PdfPointType[] pointTypes)
        {
            DrawPolygonPath(points, pointTypes);
            activePage.AddContentLine("W n");
        }

        /// <summary>
        /// Strokes the typed path with the pen inside a save and restore. Here the types are
        /// required, so the untyped polygon mode is never used.
        /// </summary>
        public void DrawPath(Pen pen, Point[] points, PdfPointType[] pointTypes)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (points == null) { throw new ArgumentNullException("points"); }
            if (pointTypes == null) { throw new ArgumentNullException("pointTypes"); }
            if (pen.Width == 0.0) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                DrawPolygonPath(points, pointTypes);
                activePage.AddContentLine("S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// Fills the path with the image tiled by the page, inside a save and restore so the
        /// pattern fill ends with the call. evenOddFill picks f*, the even-odd rule, over f, the
        /// nonzero rule. Fewer than three points draws nothing. Null types fill the points as one
        /// closed polygon.
        /// </summary>
        public void FillPath(JpegBitmapEncoder image, Point[] points, PdfPointType[] pointTypes, bool evenOddFill, Matrix patternMatrix)
        {
            if (image == null) { throw new ArgumentNullException("image"); }
            if (points == null) { throw new ArgumentNullException("points"); }
            if (points.Length < 3) { return; }
            try
            {
                SaveGraphicState();
                activePage.TileImage(image, 1, 1, patternMatrix);
                DrawPolygonPath(points, pointTypes);
                if (evenOddFill)
                {
                    activePage.AddContentLine("f*");
                }
                else
                {
                    activePage.AddContentLine("f");
                }
            }
            finally
            {
                RestoreGraphicState();
            }
        }

        /// <summary>
        /// Same rules as the image fill, with a solid colour. A colour with alpha 0 skips drawing.
        /// </summary>
        public void FillPath(Color fillColor, Point[] points, PdfPointType[] pointTypes, bool evenOddFill)
        {
            if (points == null) { throw new ArgumentNullException("points"); }
            if (points.Length < 3) { return; }
            if (fillColor.A == 0) { return; }
            try
            {
                SaveGraphicState();
                SetFillColor(fillColor);
                DrawPolygonPath(points, pointTypes);
                if (evenOddFill)
                {
                    activePage.AddContentLine("f*");
                }
                else
                {
                    activePage.AddContentLine("f");
                }
            }
            finally
            {
                RestoreGraphicState();
            }
        }
        #endregion

        #region DrawArc, Pie Methods

        /// <summary>
        /// Draws nothing for a zero-width pen or equal angles. A rect with negative size is rebuilt
        /// from its smaller corner and absolute size, and the Bézier points PdfArc builds are then
        /// stroked.
        /// </summary>
        public void DrawArc(Pen pen, Rect rect, double startAngle, double endAngle)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (pen.Width == 0.0) { return; }
            if (WinHost.CSharp.DoubleUtil.AreClose(startAngle, endAngle)) { return; }
            if (rect.Width < 0.0 || rect.Height < 0.0)
            {
                rect = new Rect(Math.Min(rect.Left, rect.Right),
                    Math.Min(rect.Top, rect.Bottom), Math.Abs(rect.Width),
                    Math.Abs(rect.Height));
            }
            var arc = new PdfArc(rect, startAngle, endAngle);
            DrawBezier(pen, arc.ControlPoints);
        }

        /// <summary>
        /// Strokes the arc, closed through the rect's centre back to the arc's start. It also fills
        /// the wedge when the colour's alpha isn't 0. The same checks as DrawArc apply first.
        /// </summary>
        public void DrawPie(Pen pen, Color fillColor, Rect rect, double startAngle, double endAngle)
        {
            if (pen == null) { throw new ArgumentNullException("pen"); }
            if (pen.Width == 0.0) { return; }
            if (WinHost.CSharp.DoubleUtil.AreClose(startAngle, endAngle)) { return; }
            if (rect.Width < 0.0 || rect.Height < 0.0)
            {
                rect = new Rect(Math.Min(rect.Left, rect.Right),
                    Math.Min(rect.Top, rect.Bottom), Math.Abs(rect.Width),
                    Math.Abs(rect.Height));
            }
            var arc = new PdfArc(rect, startAngle, endAngle);
            Point[] points = arc.ControlPoints;
            // An arc with fewer than three points makes no curve, so nothing is drawn.
            if (points.Length < 3) { return; }
            try
            {
                SaveGraphicState();
                SetPenState(pen);
                if (fillColor.A != 0)
                {
                    SetFillColor(fillColor);
                }
                DrawBezierPath(points);
                // The centre closes the wedge: one segment from the arc's end to the centre, then
                // one back to the arc's start.
                var center = new Point(rect.Left + rect.Width / 2.0,
                    rect.Top + rect.Height / 2.0);
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture,
                    "{0:F4} {1:F4} l", center.X, AdjustY(center.Y)));
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture,
                    "{0:F4} {1:F4} l", points[0].X, AdjustY(points[0].Y)));
                // "B" fills and strokes the path in one operator; without a fill it is only
                // stroked.
                activePage.AddContentLine(fillColor.A != 0 ? "B" : "S");
            }
            finally
            {
                RestoreGraphicState();
            }
        }
        #endregion

        #region DrawImage methods
        /// <summary>
        /// Draws an image from the upper left at x,y. Drawn at the size it was saved.
        /// </summary>
        /// <param name="image">PdfImage already created with BitmapImage or PngBitmapDecoder. CreatePdfImage.</param>
        /// <param name="x"></param>
        /// <param name="y"></param>        
        public void DrawImage(JpegBitmapEncoder image, double x, double y, double alpha)
        {
            if (image == null) { return; }
            // The alpha is set inside its own save and restore, so later drawing keeps its own.
            activePage.SaveGraphicState();
            // An alpha close to 1 writes no alpha state for the image.
            if (!WinHost.CSharp.DoubleUtil.AreClose(alpha, 1.0))
            {
                // The alpha is converted to a byte by truncation, for example 0.5 becomes 127.
                activePage.SetFillAlpha((byte)(alpha * 255.0));
            }
            activePage.AddImage(image, x, y);
            activePage.RestoreGraphicState();
        }

        public void DrawImage(JpegBitmapEncoder image, Rect rect, double alpha)
        {

            if (image == null) { return; }

            // Uses the whole first frame as the source rect and draws the image into rect.
            DrawImage(image, rect, new Rect(0, 0, image.Frames[0].PixelWidth, image.Frames[0].PixelHeight), alpha);
        }

        /// <summary>
        /// Draws a scaled image 
        /// </summary>
        /// <param name="image">PdfImage already created with BitmapImage or PngBitmapDecoder. CreatePdfImage.</param>
        /// <param name="x">Upper left X for the "box" the image will be placed in</param>
        /// <param name="y">Upper left y for the "box" the image will be placed in</param>
        /// <param name="width">the width of the "box" the image will be placed in</param>
        /// <param name="height">the height of the "box" the image will be placed in</param>

        [CLSCompliant(false)]
        public void DrawImage(JpegBitmapEncoder image, int x, int y, int width, int height, double alpha)
        {
            if(image == null) { return; }
            activePage.SaveGraphicState();
            if (!WinHost.CSharp.DoubleUtil.AreClose(alpha, 1.0))
            {
                activePage.SetFillAlpha((byte)(alpha * 255.0));
            }
            // Image is drawn in the lower left coordinate, so y and height need to be edited
            activePage.AddImage(image, x, AdjustY(y) + AdjustHeight(height), width, height);
            activePage.RestoreGraphicState();
        }

        public void DrawImage(JpegBitmapEncoder image, Rect rect, Rect sourceRect, double alpha)
        {
            // Forwards the source rect's corner and size to the full overload.
            DrawImage(image, rect, sourceRect.Left, sourceRect.Y, sourceRect.Width, sourceRect.Height, alpha);
        }

        public void DrawImage(JpegBitmapEncoder image, Rect destinationRect, double sourceX, double sourceY, double sourceWidth, double sourceHeight, double alpha)
        {
            // The sourceRect is currently ignored.
            activePage.SaveGraphicState();
            if (!WinHost.CSharp.DoubleUtil.AreClose(alpha, 1.0))
            {
                activePage.SetFillAlpha((byte)(alpha * 255.0));
            }
            // The image fills destinationRect and is placed by its bottom edge, Top plus Height.
            activePage.AddImage(image, destinationRect.Left, AdjustY(destinationRect.Top) + AdjustHeight(destinationRect.Height),
                destinationRect.Width, destinationRect.Height);
            activePage.RestoreGraphicState();
        }
        #endregion


        #region Clip Methods

        /// <summary>
        /// The current clipping path.
        /// </summary>
        public Rect Clip
        {
            // Returns the clip intersected with the scaled media box, or the scaled box itself
            // when there is no clip; a clip wholly off the page gives Rect.Empty. Setting the
            // property goes through SetClip.
            get
            {
                if (clip.HasValue)
                {
                    Rect tmp = clip.Value;
                    tmp.Intersect(ScaledMediaBox);
                    return tmp;
                }
                return ScaledMediaBox;
            }
            set
            {
                SetClip(value);
            }
        }

        /// <summary>
        /// Returns the bounds of the current clipping area.
        /// </summary>
        public Rect ClipBounds
        {
            // Unlike Clip, returns the stored rectangle without intersecting it with the page.
            get
            {
                if (clip.HasValue)
                {
                    return clip.Value;
                }
                return ScaledMediaBox;
            }
        }

        /// <summary>
        /// Gets the horizontal resolution (dpi) of this <see cref="PdfDocument"/>.
        /// </summary>
        public double DpiX
        {
            // 72 points per inch divided by PageScale, so a PageScale of 0.5 gives 144.
            get { return 72 / this.PageScale; }
        }

        /// <summary>
        /// Gets the vertical resolution (dpi) of this <see cref="PdfDocument"/>.
        /// </summary>
        public double DpiY
        {
            get { return 72 / this.PageScale; }
        }


        /// <summary>
        /// Read when pages start, clips are set, pens and fonts are chosen and text is measured, so
        /// a change affects only later calls.
        /// </summary>
        public double PageScale
        {
            get
            {
                return pageScale;
            }
            set
            {
                this.pageScale = value;
            }
        }

        /// <summary>
        /// Scales the transform by scaleX and scaleY.
        /// </summary>
        /// <param name="scaleX">X scale</param>
        /// <param name="scaleY">Y scale</param>
        public void ScaleTransform(double scaleX, double scaleY)
        {
            // scale = [scaleX, 0, 0, scaleY, 0, 0];
            activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} 0 0 {1:F4} 0 0 cm", scaleX, scaleY));
            // When we do the scale, the new matrix will be an identity matrix so the transform will be set to scale
            matrix = Matrix.Identity;
            // After a call with 2 and 3, the held matrix is a pure scale of 2 by 3 with no offset,
            // which ScaledMediaBox then reads.
            matrix.Scale(scaleX, scaleY);
        }

        /// <summary>
        /// Sets the clipping path to the specified rectangle.
        /// </summary>
        /// <param name="clipRect">*A Rect structure*/</param>
        public void SetClip(Rect clipRect)
        {
            // Restoring first drops the previous clip, since a PDF clip can only shrink within one
            // graphics state, and the save then opens a fresh state for the new clip. The restore
            // also pops one entry from the tracked stacks, and the save pushes those values back.
            RestoreGraphicState();
            SaveGraphicState();

            clip = clipRect;
            // The restore also reset the current transform on the page, so the held matrix is
            // written out again, with the page scale as on a new page, before the clip, which is
            // in the caller's coordinates.
            UpdateMatrix(true);
            UpdateClip();
        }

        /// <summary>
        /// Writes the clip as a rectangle path and applies it with W n. With no clip, nothing is
        /// written.
        /// </summary>
        private void UpdateClip()
        {
            if (clip != null)
            {
                double y = AdjustY(clip.Value.Top);
                double height = AdjustHeight(clip.Value.Height);

                if (height < 0)
                {
                    // Make height positive and change the y position accordingly
                    y += height;
                    // For example, top 100 with height -20 becomes top 80 with height 20.
                    height *= -1;
                }
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} re", clip.Value.Left, y, clip.Value.Width, height));
                activePage.AddContentLine("W n");
            }
        }

        /// <summary>
        /// Writes the held matrix as a cm operator. In PDF, cm multiplies onto the page's current
        /// transform rather than replacing it.
        /// </summary>
        private void UpdateMatrix(bool newPage = false)
        {
            if (newPage)
            {
                // On a new page, and after SetClip's restore to the page's untransformed state,
                // the page scale is folded into the base transform. Other matrices are written
                // as they are, because they apply on top of this one.
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} {4:F4} {5:F4} cm", matrix.M11 * PageScale, matrix.M12, matrix.M21, matrix.M22 * PageScale, matrix.OffsetX, matrix.OffsetY));
            }
            else
            {
                // Apart from a new page or a clip, the matrix is written as it is, on top of the
                // transform the page already has.
                activePage.AddContentLine(string.Format(CultureInfo.InvariantCulture, "{0:F4} {1:F4} {2:F4} {3:F4} {4:F4} {5:F4} cm", matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));
            }
        }

        // added read only as a means to get to the transform
        public Matrix Transform
        {
            // Returns the held matrix. After StartNewPage this is the flip without PageScale,
            // which is folded in only when the matrix is written.
            get
            {
                return matrix;
            }
        }

        /// <summary>
        /// Will replace the current transform with a new base transform.
        /// This could have been done using the Graphics state stack however we don't want to use that because it would undo the Clip.
        /// </summary>
        /// <param name="transform">The Matrix structure for the transform.</param>
        public void ApplyTransform(Matrix transform)
        {
            // The page receives this matrix through cm, and it becomes the held matrix that later
            // SetClip calls write again on the page's base state.
            matrix = transform;
            UpdateMatrix(false);
        }
        #endregion

        #region IDisposable Methods
        /// <summary>
        /// Releases, once, the pages, catalog, active font, info dictionary and every cached font,
        /// image, graphic state and pattern. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Set first, so a repeated call returns at once.
                    disposedValue = true;
                    foreach (PdfPage page in pagesToDispose)
                    {
                        if (page != null)
                        {
                            page.Dispose();
                        }
                    }
                    pagesToDispose.Clear();
                    if (activePage != null)
                    {
                        activePage.Dispose();
                    }
                    if (catalog != null)
                    {
                        catalog.Dispose();
                    }
                    if (activeFont != null)
                    {
                        activeFont.Dispose();
                    }
                    if (info != null)
                    {
                        info.Dispose();
                    }
                    foreach (KeyValuePair<string, PdfFont> entry in plainFonts)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<string, PdfFont> entry in boldFonts)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<string, PdfFont> entry in italicFonts)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<string, PdfFont> entry in boldItalicFonts)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<JpegBitmapEncoder, PdfImage> entry in imageMap)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<byte, PdfGraphicState> entry in alphaFillMap)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<byte, PdfGraphicState> entry in alphaStrokeMap)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                    foreach (KeyValuePair<PatternEntry, PdfImagePattern> entry in patternMap)
                    {
                        if (entry.Value != null)
                        {
                            entry.Value.Dispose();
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Text render modes for DrawGlyphs: Fill writes no operator, Stroke writes 1 Tr and
        /// StrokeAndFill writes 2 Tr, each set back to 0 before the text object ends.
        /// </summary>
        public enum TextMode
        {
            Fill,
            Stroke,
            StrokeAndFill
        }

        #endregion
    }

}
