using System;
using System.Linq;
using FSLib;

// The FSLib example: runs every filter and the analysis on a small picture made here and prints
// the results as 0xRRGGBB.
class Program
{
    static void Main()
    {
        // 2 x 3 pixels: red, scarlet, sky blue / grey, white, dark blue-grey.
        int[,] picture = { { 0xFF0000, 0xFF2000, 0x6496C8 }, { 0x808080, 0xFFFFFF, 0x464648 } };
        Print("picture", picture);

        foreach (IFilter2D f in new IFilter2D[] { new FilterInvert(), new FilterSilver(), new FilterSilverAvg(), new FilterStyleBlueSky() })
        {
            Print("2D " + f.FilterName + " (" + f.Description + ")", f.Compute(picture));
        }

        foreach (IFilter3D f in new IFilter3D[] { new FilterFuga(), new FilterPiyo() })
        {
            // Channel 0 is b, 1 is g, 2 is r.
            byte[,,] mat = new byte[picture.GetLength(0), picture.GetLength(1), 3];
            for (int i = 0; i < picture.GetLength(0); i++)
                for (int j = 0; j < picture.GetLength(1); j++)
                {
                    Tuple<double, double, double> rgb = CommonUtils.toRGBF(picture[i, j]);
                    MyArray3D.setCell<byte>(mat, i, j, (byte)rgb.Item3, (byte)rgb.Item2, (byte)rgb.Item1);
                }
            mat = f.Compute(mat);
            int[,] result = new int[picture.GetLength(0), picture.GetLength(1)];
            for (int i = 0; i < picture.GetLength(0); i++)
                for (int j = 0; j < picture.GetLength(1); j++)
                {
                    Tuple<byte, byte, byte> c = MyArray3D.getCell(mat, i, j);
                    result[i, j] = CommonUtils.toValue(c.Item3, c.Item2, c.Item1);
                }
            Print("3D " + f.FilterName + " (" + f.Description + ")", result);
        }

        IAnalysis a = new AnalysisHue();
        Console.WriteLine("Analysis " + a.FilterName + " (" + a.Description + "): " + a.Compute(picture.Cast<int>().ToArray()));

        // Reading the list first starts SquareSumDemo, which prints squareSum [1..10] itself.
        Console.WriteLine("squareSum again: " + CompareCSFS.squareSum(CompareCSFS.numbers));
    }

    static void Print(string title, int[,] m)
    {
        Console.WriteLine(title + ":");
        for (int i = 0; i < m.GetLength(0); i++)
            Console.WriteLine("  " + string.Join(" ", Enumerable.Range(0, m.GetLength(1)).Select(j => m[i, j].ToString("X6"))));
    }
}
