using System;
using System.IO;
using System.Text;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Writes text and bytes straight into the stream it is given, so BaseStream and Position are
    /// always current. Text is encoded without a byte-order mark. A failed write is recorded in
    /// Success and ErrorMessage, and later writes are skipped.
    /// </summary>
    internal sealed class PdfWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly Encoding encoding;

        internal PdfWriter(Stream stream, Encoding encoding)
        {
            this.stream = stream;
            this.encoding = encoding;
        }

        internal Stream BaseStream => stream;

        internal long Position => stream.Position;

        internal bool Success { get; private set; } = true;

        internal string ErrorMessage { get; private set; } = string.Empty;

        internal void Write(string text)
        {
            Write(encoding.GetBytes(text));
        }

        internal void Write(char c)
        {
            Write(c.ToString());
        }

        internal void Write(byte b)
        {
            Write(new[] { b });
        }

        internal void Write(byte[] data)
        {
            if (!Success)
                return;
            try
            {
                stream.Write(data, 0, data.Length);
            }
            catch (IOException x)
            {
                Success = false;
                ErrorMessage = "Unable to write pdf file: " + x.Message;
            }
        }

        public void Dispose()
        {
            stream.Flush();
        }
    }
}
