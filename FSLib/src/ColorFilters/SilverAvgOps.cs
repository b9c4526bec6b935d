/*
 * Turns one packed pixel value into gray. CommonUtils.toRGBF splits the value into three channel
 * numbers, and the channels' average is packed back by CommonUtils.toValue.
 */
using System;
using FSLib;

namespace ColorFilters
{
    internal static partial class SilverAvgOps
    {
        internal partial class SilverAvgPixel
        {
            public override int Invoke(int x)
            {
                Tuple<double, double, double> rgb = CommonUtils.toRGBF(x);
                double r = rgb.Item1;
                double g = rgb.Item2;
                double b = rgb.Item3;
                // The plain average of the channels, truncated toward zero.
                int avg = (int)((r + g + b) / 3);
                // The same value goes into all three channels, so the pixel has no hue left.
                return CommonUtils.toValue(avg, avg, avg);
            }
        }
    }
}
