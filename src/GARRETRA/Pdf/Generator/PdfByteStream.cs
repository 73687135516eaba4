/*
 * Builds a PDF stream object from bytes gathered in a MemoryStream plus the stream dictionary that
 * describes them. Content methods append or replace bytes and keep the Length entry current. At
 * write time the bytes are wrapped as a zlib stream unless compressStream is off, and Length and
 * Filter are set to match. The dictionary, the stream keyword, the bytes and endstream are then
 * written in that order. Disposal releases the buffer, the dictionary and any objects whose
 * ownership was handed over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GARRETRA.Pdf.Generator
{
    internal class PdfByteStream : PdfObject, IDisposable
    {
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Ownership of stream is for the duration of the byteStream. Stream will be disposed with the byteStream")]
        private MemoryStream streamContent;

        private readonly PdfDictionary dictionary;
        /// <summary>
        /// Subclasses can turn this off to write the bytes raw, in which case any Filter entry is
        /// removed.
        /// </summary>
        protected bool compressStream = true;
        private bool disposedValue;
        /// <summary>
        /// Objects set with assumeOwnership are disposed along with this stream.
        /// </summary>
        private readonly List<IDisposable> itemsToDispose = new List<IDisposable>();

        internal PdfByteStream(PdfDocument doc)
            : base(doc)
        {
            streamContent = new MemoryStream();
            dictionary = new PdfDictionary(doc, false);
        }

        internal bool IsEmpty => streamContent.Length == 0;


        internal void SetEntry(string key, string value)
        {
            dictionary.SetEntry(key, value);
        }

        protected void SetEntry(string key, PdfObject value, bool assumeOwnership = false)
        {
            dictionary.SetEntry(key, value);
            if (assumeOwnership)
            {
                IDisposable disposable = value as IDisposable;
                if (disposable != null)
                    itemsToDispose.Add(disposable);
            }
        }


        internal override void WriteObjectBody(PdfWriter writer)
        {
            // Compression has to run before the dictionary is written, because it replaces the
            // content and rewrites Length, which the dictionary must carry.
            CompressStream();
            dictionary.WriteObjectBody(writer);
            writer.Write("stream\n");
            streamContent.Flush();
            try
            {
                // With compression on, the buffer holds at least the 2-byte header and the 4-byte
                // checksum, so it is not empty here.
                if (!IsEmpty)
                    streamContent.WriteTo(writer.BaseStream);
            }
            catch (ArgumentNullException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            writer.Write("\nendstream");
        }

        private void CompressStream()
        {
            if (compressStream)
            {
                // The old buffer is disposed when this block ends, after its bytes have been
                // copied out.
                using (var origStream = streamContent)
                {
                    try
                    {
                        streamContent = new MemoryStream();

                        //Header of simple ZLIB deflate stream  http://www.faqs.org/rfcs/rfc1950.html
                        streamContent.Write(new byte[] {0x78, 0x9C}, 0, 2);
                        //As we only write linearly to MemoryStream we should never hit so mem issues
                        // ReSharper disable once UseObjectOrCollectionInitializer
                        byte[] data = origStream.ToArray();
                        // DeflateStream writes raw deflate data. leaveOpen true keeps
                        // streamContent usable for the checksum, and disposing the deflater
                        // flushes its last block.
                        using (var deflate = new DeflateStream(streamContent, CompressionMode.Compress, true))
                        {
                            deflate.Write(data, 0, data.Length);
                        }
                        // The zlib stream ends with the Adler-32 checksum of the uncompressed bytes.
                        uint a = 1, b = 0;
                        // For the single byte 'a' (97), a = 98 and b = 98, which gives the trailer
                        // 00 62 00 62; 65521 is the largest prime below 65536.
                        foreach (byte value in data)
                        {
                            a = (a + value) % 65521;
                            b = (b + a) % 65521;
                        }
                        // The checksum is stored big-endian, with b before a.
                        streamContent.Write(new[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a }, 0, 4);
                    }
                    catch (ArgumentNullException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                // Length is the compressed size, including the header and the trailer.
                dictionary.SetEntry("Length", streamContent.Length.ToString(CultureInfo.InvariantCulture));
                dictionary.SetEntry("Filter", "/FlateDecode");
            }
            else
            {
                dictionary.ClearEntry("Filter");
            }
        }

        internal void ResetContent()
        {
            if (streamContent.Length > 0)
                streamContent = new MemoryStream();
        }

        /// <summary>
        ///     Sets the actual content for this (overriding anything set with the AddContent methods).
        /// </summary>
        /// <value>The content.</value>
        internal void SetContent(byte[] content)
        {
            if (streamContent != null)
                streamContent.Dispose();
            // Length is set to the raw size here; CompressStream overwrites it at write time when
            // compression is on.
            streamContent = new MemoryStream(content);
            dictionary.SetEntry("Length", streamContent.Length.ToString(CultureInfo.InvariantCulture));
        }

        internal void AddContentLine(string content)
        {
            AddContent(content);
            AddContent("\n");
        }

        internal void AddContent(string content)
        {
            // Strings are encoded as UTF-8 before they are appended.
            AddContent(Encoding.UTF8.GetBytes(content));
        }

        internal void AddContent(byte[] content)
        {
            try
            {
                streamContent.Write(content, 0, content.Length);
            }
            catch (ArgumentNullException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // After every append, Length is updated to the total buffered so far.
            dictionary.SetEntry("Length", streamContent.Length.ToString(CultureInfo.InvariantCulture));
        }


        #region IDisposable Support

        public virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The flag is set only on a disposing call, so a call with false does nothing
                    // and a later Dispose() can still clean up.
                    disposedValue = true;
                    streamContent?.Dispose();
                    dictionary?.Dispose();

                    foreach (var dispose in itemsToDispose)
                    {
                        dispose?.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
