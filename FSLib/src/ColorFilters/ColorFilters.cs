/*
 * Per-pixel colour functions for packed 0xRRGGBB integers, each an F# function object that the
 * filters hand to Array2D.map or Array.filter. The blue-sky function unpacks a pixel, converts it
 * to HSV with CommonUtils, raises saturation for hues from 150 to 250 degrees (more the nearer the
 * hue is to 200), then packs it back. Pixels outside that range are repacked unchanged. Other
 * functions make a weighted grey, invert the channels, or test for strongly saturated red.
 */
using System;
using Microsoft.FSharp.Core;
using FSLib;

namespace ColorFilters
{
    internal static class BlueSkyOps
    {
        /// <summary>
        /// Only h is tested and s and v are ignored; both bounds are inclusive, so h=150 and h=250
        /// pass.
        /// </summary>
        internal static bool IsHueInRange<TSaturation, TValue>(double h, TSaturation s, TValue v)
        {
            return 150.0 <= h && h <= 250.0;
        }

        /// <summary>
        /// Keeps h and v and raises saturation by a boost that falls off as 0.2 over the hue's
        /// distance from 200; at the range ends, distance 50, the boost is only 0.004.
        /// </summary>
        internal static Tuple<double, double, TValue> AdjustSaturation<TValue>(double h, double s, TValue v)
        {
            double distance = Math.Abs(200.0 - h);
            double delta;
            // Within one degree of 200 the boost is fixed at 0.2, which stops 0.2/distance from
            // dividing by zero at h=200; at distance 1 both branches agree.
            if (0.0 <= distance && distance <= 1.0)
            {
                delta = 0.2;
            }
            else
            {
                // Example: h=210 and s=0.5 give distance 10, so delta = 0.02.
                delta = 0.2 / distance;
            }
            // The result is capped at 1.0; the example above gives saturation 0.52.
            double saturation = (s + delta > 1.0) ? 1.0 : s + delta;
            return new Tuple<double, double, TValue>(h, saturation, v);
        }

        [Serializable()]
        internal class BlueSkyPixel : FSharpFunc<int, int>
        {
            internal BlueSkyPixel()
            {
            }

            /// <summary>
            /// Channels stay on the 0..255 scale throughout, because rgb2hsv returns v as the
            /// largest channel and hsv2rgb scales by it, so results can be truncated and repacked
            /// directly.
            /// </summary>
            public override int Invoke(int col)
            {
                Tuple<double, double, double> rgb = CommonUtils.toRGBF(col);
                double r = rgb.Item1;
                double g = rgb.Item2;
                double b = rgb.Item3;
                Tuple<double, double, double> hsv = CommonUtils.rgb2hsv(r, g, b);
                double h = hsv.Item1;
                double s = hsv.Item2;
                double v = hsv.Item3;
                if (IsHueInRange(h, s, v))
                {
                    Tuple<double, double, double> adjusted = AdjustSaturation(h, s, v);
                    Tuple<double, double, double> result = CommonUtils.hsv2rgb(adjusted.Item1, adjusted.Item2, adjusted.Item3);
                    return CommonUtils.toValue((int)result.Item1, (int)result.Item2, (int)result.Item3);
                }
                return CommonUtils.toValue((int)r, (int)g, (int)b);
            }
        }
    }

    internal static partial class SilverAvgOps
    {
        [Serializable()]
        internal partial class SilverAvgPixel : FSharpFunc<int, int>
        {
            internal SilverAvgPixel()
            {
            }
        }
    }

    internal static class GrayscaleOps
    {
        [Serializable()]
        internal class GrayscalePixel : FSharpFunc<int, int>
        {
            internal GrayscalePixel()
            {
            }

            public override int Invoke(int x)
            {
                Tuple<double, double, double> rgb = CommonUtils.toRGBF(x);
                double r = rgb.Item1;
                double g = rgb.Item2;
                double b = rgb.Item3;
                // Weighted luma, truncated; pure red 0xFF0000 gives 0.299*255 = 76.245, so 76 in
                // every channel, 0x4C4C4C.
                int gray = (int)(0.299 * r + 0.587 * g + 0.114 * b);
                return CommonUtils.toValue(gray, gray, gray);
            }
        }
    }

    internal static class InvertOps
    {
        [Serializable()]
        internal class InvertPixel : FSharpFunc<int, int>
        {
            internal InvertPixel()
            {
            }

            public override int Invoke(int x)
            {
                // For a colour in 0..0xFFFFFF no channel borrows, so each becomes 255 minus
                // itself: 0x102030 gives 0xEFDFCF.
                return 0xFFFFFF - x;
            }
        }
    }

    internal static class RedDetection
    {
        [Serializable()]
        internal class RedPixelPredicate : FSharpFunc<int, bool>
        {
            internal RedPixelPredicate()
            {
            }

            /// <summary>
            /// Matches strongly saturated reds: hues from 0 up to 30, and above 330.
            /// </summary>
            public override bool Invoke(int x)
            {
                Tuple<double, double, double> rgb = CommonUtils.toRGBF(x);
                Tuple<double, double, double> hsv = CommonUtils.rgb2hsv(rgb.Item1, rgb.Item2, rgb.Item3);
                double h = hsv.Item1;
                double s = hsv.Item2;
                // Both bands need saturation above 0.8, so greys, which rgb2hsv gives h=0 and s=0,
                // never match; pure red has h=0, s=1 and matches.
                if (0.0 <= h && h < 30.0 && s > 0.8)
                {
                    return true;
                }
                if (330.0 < h && h < 360.0)
                {
                    return s > 0.8;
                }
                return false;
            }
        }
    }
}
