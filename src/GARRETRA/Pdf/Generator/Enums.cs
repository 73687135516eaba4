namespace GARRETRA.Pdf.Generator
{
    /// <summary>
    /// Specifies the point type of a path point.
    /// </summary>
    public enum PdfPointType
    {
        /// <summary>
        /// Unknown point type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A path marker.
        /// </summary>
        Mark = 1,

        /// <summary>
        /// A line of the path. 
        /// </summary>
        Line = 2,

        /// <summary>
        /// A Bezier curve.
        /// </summary>
        Bezier = 3,

        /// <summary>
        /// ControlPoint.
        /// </summary>
        ControlPoint = 4,

        /// <summary>
        /// A path figure close marker.
        /// </summary>
        Close = 128
    }
}
