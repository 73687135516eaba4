/*
 * Writes a string as a PDF literal: UTF-16BE bytes of the NFC-normalized text after an FE FF
 * byte-order mark, each parenthesis or backslash byte preceded by a backslash.
 */
using System.Collections.Generic;
using System.Text;

namespace GARRETRA.Pdf.Generator
{
	internal class PdfString : PdfObject
	{
		private readonly string content;

		internal PdfString(string s)
			: base(null, false)
		{
			this.content = s;
		}

		internal override void WriteObjectBody(PdfWriter writer)
		{
			List<byte> data = new List<byte>(Encoding.BigEndianUnicode.GetBytes(this.content.Normalize(NormalizationForm.FormC)));

			for (int i = 0; i < data.Count; i++)
			{
				if (data[i] == 0x28 || data[i] == 0x29 || data[i] == 0x5c)
				{
					data.Insert(i, 0x5c);
					// Skips the escaped byte, now at i + 1, so it is not escaped again.
					i++;
				}
			}

			writer.Write("(");
			writer.Write((byte)0xfe);
			writer.Write((byte)0xff);
			writer.Write(data.ToArray());
			writer.Write(")");
		}
	}
}
