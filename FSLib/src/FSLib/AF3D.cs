/*
 * Two filters rewrite a height × width × 3 byte array in place and return that same array, reading
 * the channels as b, g, r in MyArray3D.getCell order. FilterFuga turns each pixel pure white or
 * black by its channel average; FilterPiyo sets each pixel to that average as grey.
 */
using System;

namespace FSLib
{
    [Serializable()]
    public partial class FilterFuga : IFilter3D
    {
        byte[, ,] IFilter3D.Compute(byte[, ,] mat)
        {
            for (int i = 0; i <= mat.GetLength(0) - 1; i++)
            {
                for (int j = 0; j <= mat.GetLength(1) - 1; j++)
                {
                    var tp = MyArray3D.getCell(mat, i, j);

                    var r = tp.Item3;
                    var g = tp.Item2;
                    var b = tp.Item1;

                    // Byte sums promote to int, so a total of up to 765 cannot overflow, and the
                    // division truncates: (100, 50, 70) averages 73 and turns white, while (70,
                    // 70, 71) averages 70 and turns black.
                    if (((r + g + b) / 3) > 70)
                    {
                        MyArray3D.setCell<byte>(mat, i, j, 255, 255, 255);
                    }
                    else
                    {
                        MyArray3D.setCell<byte>(mat, i, j, 0, 0, 0);
                    }
                }
            }

            return mat;
        }
    }

    [Serializable()]
    public partial class FilterPiyo : IFilter3D
    {
        byte[, ,] IFilter3D.Compute(byte[, ,] mat)
        {
            for (int i = 0; i <= mat.GetLength(0) - 1; i++)
            {
                for (int j = 0; j <= mat.GetLength(1) - 1; j++)
                {
                    var tp = MyArray3D.getCell(mat, i, j);

                    byte r = tp.Item3;
                    byte g = tp.Item2;
                    byte b = tp.Item1;

                    // The average is at most 255, so the byte casts keep it exactly; (10, 20, 31)
                    // gives 20.
                    var avg = ((r + g + b) / 3);
                    MyArray3D.setCell<byte>(mat, i, j, (byte)avg, (byte)avg, (byte)avg);
                }
            }

            return mat;
        }
    }
}
