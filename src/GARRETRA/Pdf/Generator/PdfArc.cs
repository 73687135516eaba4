/*
 * Approximates the arc of the ellipse inscribed in a rectangle with a chain of cubic Bezier
 * segments and exposes their points. The constructor splits the angle span into equal segments.
 * For each segment it places the end point on the ellipse and two control points along the
 * tangents at the segment's ends, scaled by GetTheta. ControlPoints holds the start point followed
 * by three points per segment: control 1, control 2 and the end point.
 */
using System;
using System.Windows;

namespace GARRETRA.Pdf.Generator
{
    internal class PdfArc
    {
        private readonly double centerX;
        private readonly double centerY;
        private readonly double semiMajor;
        private readonly double semiMinor;
        private readonly Point[] controlPoints;

        public PdfArc(Rect rect, double startAngleDegrees, double endAngleDegrees)
        {
            semiMajor = rect.Width/2.0;
            semiMinor = rect.Height/2.0;

            centerX = (rect.Left + rect.Right)/2.0;
            centerY = (rect.Top + rect.Bottom)/2.0;

            double startAngle = (startAngleDegrees/360)*2*Math.PI;
            double endAngle = (endAngleDegrees/360)*2*Math.PI;

            // floor(|span| / 90) + 1 segments keep each segment under 90 degrees; for example, 90
            // degrees gives 2 segments of 45, and 180 gives 3 segments of 60.
            int numOfArcs = (int) (Math.Abs(endAngleDegrees - startAngleDegrees)/90) + 1;

            controlPoints = new Point[numOfArcs*3 + 1];
            controlPoints[0] = GetEllipsePoint(startAngle);

            double currentStart = startAngle;
            double totalTheta = endAngle - startAngle;
            for (int i = 0; i < numOfArcs; i++)
            {
                double currentEnd = startAngle + ((i + 1)*totalTheta/numOfArcs);
                controlPoints[i*3 + 1] = GetControlPoint1(currentStart, currentEnd);
                controlPoints[i*3 + 2] = GetControlPoint2(currentStart, currentEnd);
                controlPoints[i*3 + 3] = GetEllipsePoint(currentEnd);
                currentStart = currentEnd;
            }
        }

        public Point[] ControlPoints => controlPoints;

        private static double GetTheta(double startAngle, double endAngle)
        {
            // This is the tangent scale for a Bezier segment spanning an angle d: sin(d) * (sqrt(4
            // + 3 tan^2(d/2)) - 1) / 3. For d = 45 degrees it is about 0.2651.
            double halfAngleTangent = Math.Tan((endAngle - startAngle)/2);
            double halfAngleTangentSquared = halfAngleTangent*halfAngleTangent;
            return Math.Sin(endAngle - startAngle)*(Math.Sqrt(4 + 3*halfAngleTangentSquared) - 1)/3;
        }

        private Point GetEllipsePoint(double angle)
        {
            // Angle 0 is the point to the right of the center, and 90 degrees lies at centerY +
            // semiMinor; angles are in radians here.
            return new Point(centerX + semiMajor*Math.Cos(angle), centerY + semiMinor*Math.Sin(angle));
        }

        private Point EPrime(double angle, double theta)
        {
            // This is the derivative of GetEllipsePoint with respect to the angle, scaled by
            // theta. Adding it at the start and subtracting it at the end puts the control points
            // on the tangents.
            return new Point(theta*(-semiMajor*Math.Sin(angle)), theta*(semiMinor*Math.Cos(angle)));
        }

        private Point GetControlPoint1(double startAngle, double endAngle)
        {
            double theta = GetTheta(startAngle, endAngle);
            Point p = GetEllipsePoint(startAngle);
            Point d = EPrime(startAngle, theta);

            return new Point(p.X + d.X, p.Y + d.Y);
        }

        private Point GetControlPoint2(double startAngle, double endAngle)
        {
            double theta = GetTheta(startAngle, endAngle);
            Point p = GetEllipsePoint(endAngle);
            Point d = EPrime(endAngle, theta);

            return new Point(p.X - d.X, p.Y - d.Y);
        }
    }
}
