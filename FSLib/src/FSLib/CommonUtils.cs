using System;
using FSLib;

namespace FSLib
{
    public static class CommonUtils
    {
        /// <summary>
        /// h is in degrees. If s is 0, every channel is v (grey) and h is ignored.
        /// </summary>
        public static Tuple<double, double, double> hsv2rgb(double h, double s, double v)
        {
            if (s == 0)
            {
                return new Tuple<double, double, double>(v, v, v);
            }
            else
            {
                // The hue is divided into 60-degree sectors. Example: h=90 gives fh=1.5, fi=1 and
                // f=0.5, which selects case 1.
                double fh = h / 60;
                double fi = Math.Floor(fh);
                double f = fh - fi;
                double p = v * (1 - s);
                double q = v * (1 - s * f);
                double t = v * (1 - s * (1 - f));

                switch ((int)fi)
                {
                    case 0:
                        return new Tuple<double, double, double>(v, t, p);
                    case 1:
                        return new Tuple<double, double, double>(q, v, p);
                    case 2:
                        return new Tuple<double, double, double>(p, v, t);
                    case 3:
                        return new Tuple<double, double, double>(p, q, v);
                    case 4:
                        return new Tuple<double, double, double>(t, p, v);
                    // Sector 5, and any value not matched by the cases above, falls through to
                    // here.
                    default:
                        return new Tuple<double, double, double>(v, p, q);
                }
            }
        }

        /// <summary>
        /// Splits a packed 0xRRGGBB colour into its r, g and b channels, each 0..255.
        /// </summary>
        public static Tuple<double, double, double> toRGBF(int col)
        {
            double r = (col >> 16) & 0xFF;
            double g = (col >> 8) & 0xFF;
            double b = col & 0xFF;
            return new Tuple<double, double, double>(r, g, b);
        }

        /// <summary>
        /// The inverse of hsv2rgb: h in degrees (0 to below 360), s from 0 to 1, and v the largest
        /// channel, on the channels' own scale. A grey gives h=0 and s=0.
        /// </summary>
        public static Tuple<double, double, double> rgb2hsv(double r, double g, double b)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double d = max - min;
            if (d == 0)
            {
                return new Tuple<double, double, double>(0, 0, max);
            }
            double h;
            if (max == r)
            {
                h = 60 * ((g - b) / d);
                if (h < 0)
                {
                    h += 360;
                }
            }
            else if (max == g)
            {
                h = 60 * ((b - r) / d + 2);
            }
            else
            {
                h = 60 * ((r - g) / d + 4);
            }
            return new Tuple<double, double, double>(h, d / max, max);
        }

        /// <summary>
        /// Packs the r, g and b channels into 0xRRGGBB.
        /// </summary>
        public static int toValue(int r, int g, int b)
        {
            return (r << 16) | (g << 8) | b;
        }

    }
}
