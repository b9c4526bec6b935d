/*
 * Four filters over matrices of packed 0xRRGGBB pixels. Each passes one per-pixel function from
 * ColorFilters to Array2D.map, which builds a new matrix of the same size and leaves the input as
 * it was. FilterSilver applies the weighted grey, and FilterStyleBlueSky applies the sky-hue
 * saturation boost.
 */
using System;
using Microsoft.FSharp.Collections;
using ColorFilters;

using FSLib;

namespace FSLib
{
    [Serializable()]
    public partial class FilterInvert : IFilter2D
    {
        int[,] IFilter2D.Compute(int[,] mat)
        {
            return  Microsoft.FSharp.Collections.Array2DModule.Map<int, int>(new InvertOps.InvertPixel(), mat);
        }
    }


    [Serializable()]
    public partial class FilterSilver : IFilter2D
    {
        int[,] IFilter2D.Compute(int[,] mat)
        {
            return Microsoft.FSharp.Collections.Array2DModule.Map<int, int>(new GrayscaleOps.GrayscalePixel(), mat);
        }
    }

    [Serializable()]
    public partial class FilterSilverAvg : IFilter2D
    {
        int[,] IFilter2D.Compute(int[,] mat)
        {
            return Microsoft.FSharp.Collections.Array2DModule.Map<int, int>(new SilverAvgOps.SilverAvgPixel(), mat);
        }
    }

    [Serializable()]
    public partial class FilterStyleBlueSky : IFilter2D
    {
        int[,] IFilter2D.Compute(int[,] colmat)
        {
            return Microsoft.FSharp.Collections.Array2DModule.Map<int, int>(new BlueSkyOps.BlueSkyPixel(), colmat);
        }
    }
}
