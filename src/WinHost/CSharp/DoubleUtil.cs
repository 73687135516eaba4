using System;

namespace WinHost.CSharp
{
    public static class DoubleUtil
    {
        /// <summary>
        /// True when the two values differ by no more than rounding error: a few units in the last
        /// place of the larger one, with a floor that lets values near zero compare close.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
                return true;
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131e-16;
            return Math.Abs(value1 - value2) < tolerance;
        }
    }
}
