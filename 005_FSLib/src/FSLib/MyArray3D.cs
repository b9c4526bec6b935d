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
            int num = 0;
            for (int a = ad.GetLength(0) - 1; num <= a; num++)
            {
                int num2 = 0;
                for (int b = ad.GetLength(1) - 1; num2 <= b; num2++)
                {
                    ad[num, num2, 0] = 0;
                }
            }
            return ad;
        }

        /// <summary>
        /// Same as zeroSetB, but clears channel index 1 in place.
        /// </summary>
        public static byte[,,] zeroSetG(byte[, ,] ad)
        {
            int num = 0;
            for (int a = ad.GetLength(0) - 1; num <= a; num++)
            {
                int num2 = 0;
                for (int b = ad.GetLength(1) - 1; num2 <= b; num2++)
                {
                    ad[num, num2, 1] = 0;
                }
            }
            return ad;
        }

        /// <summary>
        /// Same as zeroSetB, but clears channel index 2 in place.
        /// </summary>
        public static byte[,,] zeroSetR(byte[, ,] ad)
        {
            int num = 0;
            for (int a = ad.GetLength(0) - 1; num <= a; num++)
            {
                int num2 = 0;
                for (int b = ad.GetLength(1) - 1; num2 <= b; num2++)
                {
                    ad[num, num2, 2] = 0;
                }
            }
            return ad;
        }
    }
}
