/*
 * Event data carrying a page count that stays at -1 unless a value is assigned.
 */
using System;

namespace GARRETRA.Pdf.Generator
{
    public class ScaleChangedEventArgs : EventArgs
    {
        private int pageCount = -1;

        public ScaleChangedEventArgs()
        {
        }
        public int PageCount
        {
            get
            {
                return this.pageCount;
            }
            set
            {
                this.pageCount = value;
            }
        }

    }
}
