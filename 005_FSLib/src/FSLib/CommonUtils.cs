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

    }
}
