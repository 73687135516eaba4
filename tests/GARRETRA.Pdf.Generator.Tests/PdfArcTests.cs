/*
 * Checks that PdfArc turns the 30 to 300 degree arc of the ellipse inscribed in Box into cubic
 * Bezier segments. Each segment must end on the ellipse, and points sampled inside each segment
 * must stay close to it.
 */
using System;
using System.Windows;
using Xunit;

namespace GARRETRA.Pdf.Generator.Tests
{
    public class PdfArcTests
    {
        private static readonly Rect Box = new Rect(10, 20, 200, 100);

        /// <summary>0 on the ellipse inscribed in Box, positive outside it.</summary>
        private static double Off(Point p)
        {
            // Box is centred at (110, 70) with radii 100 and 50, so dividing by them maps the
            // ellipse onto the unit circle; for example, (210, 70) gives x = 1, y = 0 and Off 0.
            double x = (p.X - 110) / 100;
            double y = (p.Y - 70) / 50;
            return x * x + y * y - 1;
        }

        private static Point Bezier(Point p0, Point p1, Point p2, Point p3, double t)
        {
            double u = 1 - t;
            return new Point(
                u * u * u * p0.X + 3 * u * u * t * p1.X + 3 * u * t * t * p2.X + t * t * t * p3.X,
                u * u * u * p0.Y + 3 * u * u * t * p1.Y + 3 * u * t * t * p2.Y + t * t * t * p3.Y);
        }

        [Fact]
        public void SegmentsStartAndEndOnTheEllipseAndFollowIt()
        {
            Point[] points = new PdfArc(Box, 30, 300).ControlPoints;

            // 270 degrees make 270 / 90 + 1 = 4 segments of 3 points after the start.
            Assert.Equal(13, points.Length);
            // 30 degrees is PI/6 and 300 degrees is 5PI/3, with the sine added to Y.
            Assert.Equal(110 + 100 * Math.Cos(Math.PI / 6), points[0].X, 9);
            Assert.Equal(70 + 50 * Math.Sin(Math.PI / 6), points[0].Y, 9);
            Assert.Equal(110 + 100 * Math.Cos(Math.PI * 5 / 3), points[12].X, 9);
            Assert.Equal(70 + 50 * Math.Sin(Math.PI * 5 / 3), points[12].Y, 9);
            // Stepping by 3 visits each segment's start, two control points and end, and each end
            // is the next segment's start.
            for (int i = 0; i < points.Length - 1; i += 3)
            {
                Assert.Equal(0, Off(points[i + 3]), 9);
                // Samples t = 0.25, 0.5 and 0.75; both ends are already checked exactly.
                for (double t = 0.25; t < 1; t += 0.25)
                    Assert.InRange(Off(Bezier(points[i], points[i + 1], points[i + 2], points[i + 3], t)), -1e-3, 1e-3);
            }
        }
    }
}
