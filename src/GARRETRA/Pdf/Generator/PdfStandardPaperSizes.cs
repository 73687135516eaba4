/*
 * Holds a paper format: a key name, a display name returned by ToString, and a width and height
 * that Size combines into a System.Windows.Size.
 */
using System;

namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// 标准纸张的属性类
    /// </summary>
    [Serializable]
    public class PdfStandardPaperSizes
    {
        public PdfStandardPaperSizes(string paperName,string displayName,double width,double height)
        {
            this.paperName = paperName;
            this.displayName = displayName;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Set only by the constructor; unlike the other fields it has no property setter, so the
        /// ToString text cannot change later.
        /// </summary>
        private readonly string displayName;
        private string paperName;

        /// <summary>
        /// A new Size is built from Width and Height on each read, so setter changes show up here
        /// at once.
        /// </summary>
        public System.Windows.Size Size
        {
            get
            {
                return new System.Windows.Size(Width,Height);
            }
        }

        public override string ToString()
        {
            return displayName;
        }

        public string PaperName
        {
            get
            {
                return paperName;
            }
            set
            {
                paperName = value;
            }
        }
        private double height;

        private double width;

        public double Width { get => width; set => width = value; }
        public double Height { get => height; set => height = value; }
    }
}
