using Microsoft.FSharp.Core;

namespace FSLib
{
    public static class MyArray3D
    {
        /// <summary>
        /// Sets channel index 0 of every cell to zero in place and returns the same array, not a
        /// copy. A third dimension of length zero throws on the first write.
        /// </summary>
        public static byte[,,] zeroSetB(byte[, ,] ad)
        {
            for (int i = 0; i <= ad.GetLength(0) - 1; i++)
            {
                for (int j = 0; j <= ad.GetLength(1) - 1; j++)
                {
                    ad[i, j, 0] = 0;
                }
            }
            return ad;
        }

        /// <summary>
        /// Same as zeroSetB, but clears channel index 1 in place.
        /// </summary>
        public static byte[,,] zeroSetG(byte[, ,] ad)
        {
            for (int i = 0; i <= ad.GetLength(0) - 1; i++)
            {
                for (int j = 0; j <= ad.GetLength(1) - 1; j++)
                {
                    ad[i, j, 1] = 0;
                }
            }
            return ad;
        }

        /// <summary>
        /// Same as zeroSetB, but clears channel index 2 in place.
        /// </summary>
        public static byte[,,] zeroSetR(byte[, ,] ad)
        {
            for (int i = 0; i <= ad.GetLength(0) - 1; i++)
            {
                for (int j = 0; j <= ad.GetLength(1) - 1; j++)
                {
                    ad[i, j, 2] = 0;
                }
            }
            return ad;
        }

        /// <summary>
        /// The three channels of cell (i, j) in index order: Item1 is channel 0 (b), Item2 is
        /// channel 1 (g) and Item3 is channel 2 (r).
        /// </summary>
        public static System.Tuple<T, T, T> getCell<T>(T[, ,] ad, int i, int j)
        {
            return new System.Tuple<T, T, T>(ad[i, j, 0], ad[i, j, 1], ad[i, j, 2]);
        }

        /// <summary>
        /// Writes the three channels of cell (i, j) in place, in the order getCell reads them.
        /// </summary>
        public static void setCell<T>(T[, ,] ad, int i, int j, T c0, T c1, T c2)
        {
            ad[i, j, 0] = c0;
            ad[i, j, 1] = c1;
            ad[i, j, 2] = c2;
        }
    }
}
