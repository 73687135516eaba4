/*
 * Holds the entries of a PDF dictionary object and writes them in "<< ... >>" form, keeping
 * string-valued and object-valued entries in separate maps. When the dictionary is written, string
 * values go out as given. Nested objects go out either as a reference or inline, depending on
 * their IndependentObject flag. Disposing the dictionary disposes the nested objects it holds that
 * support it.
 */
using System;
using System.Collections.Generic;

namespace GARRETRA.Pdf.Generator
{
    internal class PdfDictionary : PdfObject, IDisposable
    {
        private readonly IDictionary<string, string> stringDictionary;
        private readonly IDictionary<string, PdfObject> objectDictionary;

        /// <summary>
        /// Defaults independentObject to true; PdfCMap passes false for its CIDSystemInfo
        /// dictionary so that it is written inline.
        /// </summary>
        internal PdfDictionary(PdfDocument doc) : this(doc, true)
        {
        }

        internal PdfDictionary(PdfDocument doc, bool independentObject) : base(doc, independentObject)
        {
            this.stringDictionary = new Dictionary<string, string>();
            this.objectDictionary = new Dictionary<string, PdfObject>();
        }

        internal override void WriteObjectBody(PdfWriter writer)
        {
            writer.Write("<<");
            this.WriteEntries(writer);
            writer.Write(">>");
        }

        /// <summary>
        /// String entries are written before object entries, each on its own line, in the maps'
        /// enumeration order. A value starting with '/' is a name and follows the key directly, so
        /// ("Type", "/CMap") gives "/Type/CMap"; any other non-empty value gets a separating space,
        /// as in "/Supplement 0".
        /// </summary>
        protected virtual void WriteEntries(PdfWriter writer)
        {
            foreach (KeyValuePair<string, string> pair in this.stringDictionary)
            {
                writer.Write("/");
                writer.Write(pair.Key);
                if (pair.Value.Length > 0 && pair.Value[0] != '/')
                {
                    writer.Write(" ");
                }
                writer.Write(pair.Value);
                writer.Write("\n");
            }
            foreach (KeyValuePair<string, PdfObject> pair in this.objectDictionary)
            {
                writer.Write("/");
                writer.Write(pair.Key);
                writer.Write(" ");
                // Independent objects are written as their reference; others have their body
                // written inline, so a nested dictionary such as CIDSystemInfo appears as
                // "<<...>>" inside this one.
                if (pair.Value.IndependentObject)
                {
                    writer.Write(pair.Value.Reference);
                }
                else
                {
                    pair.Value.WriteObjectBody(writer);
                }
                writer.Write("\n");
            }
        }

        /// <summary>
        /// Setting the same key again replaces its earlier value in the string map.
        /// </summary>
        internal void SetEntry(string key, string value)
        {
            this.stringDictionary[key] = value;
        }

        internal void SetEntry(string key, PdfObject value)
        {
            this.objectDictionary[key] = value;
        }

        internal void ClearEntry(string key)
        {
            if (this.objectDictionary.ContainsKey(key))
            {
                this.objectDictionary.Remove(key);
            }
        }

        #region IDisposable Support

        private bool disposedValue = false; // Test redundanter Aufrufe

        /// <summary>
        /// The flag makes repeated calls do nothing. Only object entries that implement IDisposable
        /// are disposed, after which the object map is emptied; string entries are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.disposedValue = true;
                    foreach (KeyValuePair<string, PdfObject> pair in this.objectDictionary)
                    {
                        if (pair.Value is IDisposable dpo)
                        {
                            dpo.Dispose();
                        }
                    }
                    this.objectDictionary.Clear();
                }
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            this.Dispose(true);
        }
        #endregion
    }
}
