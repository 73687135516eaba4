using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace WinHost.CSharp
{
    /// <summary>
    /// Reports a hit only where the bitmap pixel under the point is fully opaque. Other points fall
    /// through to whatever lies beneath.
    /// </summary>
    public class ClickThruImage : Image
    {
        /// <summary>
        /// One-pixel buffer reused across hit tests. It assumes 4 bytes per pixel with alpha in the
        /// last byte.
        /// </summary>
        private readonly byte[] pixels = new byte[4];


        /// <summary>
        /// When set, hits are reported against this visual instead of the image.
        /// </summary>
        public Visual ClickThruVisual { get; set; } = null;


        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (hitTestParameters != null)
            {
                BitmapSource bs = Source as BitmapSource;

                if (bs != null)
                {
                    try
                    {
                        int pixel_x = (int)hitTestParameters.HitPoint.X;
                        int pixel_y = (int)hitTestParameters.HitPoint.Y;

                        // Workaround for bug in WPF, where the click location at
                        // the right and bottom borders of the image can give
                        // values outside the image pixel range.
                        //
                        if ((this.ActualWidth > 0) && (pixel_x == (int)this.ActualWidth))
                            pixel_x--;

                        if ((this.ActualHeight > 0) && (pixel_y == (int)this.ActualHeight))
                            pixel_y--;

                        // Scale point from image coordinates to bitmap pixel
                        // coordinates.
                        //
                        if ((int)bs.DpiX != 96)
                            pixel_x = (int)(pixel_x * (bs.DpiX / 96.0));

                        if ((int)bs.DpiY != 96)
                            pixel_y = (int)(pixel_y * (bs.DpiY / 96.0));

                        // Copy the pixel under the hit point.
                        //
                        bs.CopyPixels(new Int32Rect(pixel_x, pixel_y, 1, 1), pixels, 4, 0);
                    }
                    catch (System.Exception) // Out-of-bounds argument exception
                    {
                        return null;
                    }


                    // Return null or hit-point depending on alpha pixel
                    // value.
                    //
                    if (pixels[3] != 255)
                        return null;
                    else
                        return new PointHitTestResult(ClickThruVisual ?? this, hitTestParameters.HitPoint);
                }
            }

            return null;
        }
    }
}
