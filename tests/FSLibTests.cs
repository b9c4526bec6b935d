using System;
using FSLib;
using Xunit;

namespace Tests
{
    // FSLib: each filter and the analysis on pixels worked out by hand, and the colour helpers.
    public class FSLibTests
    {
        [Theory]
        [InlineData(typeof(FilterInvert), 0x123456, 0xEDCBA9)]
        [InlineData(typeof(FilterSilver), 0xFF0000, 0x4C4C4C)]       // 0.299 * 255 = 76.2
        [InlineData(typeof(FilterSilverAvg), 0xFF0001, 0x555555)]    // 256 / 3 = 85.3
        [InlineData(typeof(FilterStyleBlueSky), 0x6496C8, 0x6094C8)] // h 210, s 0.5 -> 0.52, v 200
        [InlineData(typeof(FilterStyleBlueSky), 0xFF2000, 0xFF2000)] // h 7.5: out of range, kept
        public void Filter2D(Type filter, int pixel, int expected)
        {
            int[,] result = ((IFilter2D)Activator.CreateInstance(filter)).Compute(new int[,] { { pixel } });
            Assert.Equal(expected, result[0, 0]);
        }

        [Theory]
        [InlineData(typeof(FilterFuga), 72, 70, 70, 0)]     // 212 / 3 = 70: not above 70
        [InlineData(typeof(FilterFuga), 71, 71, 71, 255)]
        [InlineData(typeof(FilterPiyo), 31, 20, 10, 20)]    // 61 / 3 = 20
        public void Filter3D(Type filter, byte b, byte g, byte r, byte expected)
        {
            byte[,,] mat = new byte[,,] { { { b, g, r } } };
            byte[,,] result = ((IFilter3D)Activator.CreateInstance(filter)).Compute(mat);
            Assert.Equal(new byte[] { expected, expected, expected }, new[] { result[0, 0, 0], result[0, 0, 1], result[0, 0, 2] });
        }

        [Fact]
        public void AnalysisHueCountsSaturatedReds()
        {
            // Counted: h 3.8, h 356.2 and h exactly 0 with s 1. Not: s 0.5, green.
            int[] pixels = { 0xFF1000, 0xFF0010, 0xFF0000, 0xFF8080, 0x00FF00 };
            Assert.Equal("Red count Len=3", ((IAnalysis)new AnalysisHue()).Compute(pixels));
        }

        // Each row is one hsv2rgb sector (0 to 5) or the grey branch, and one rgb2hsv branch.
        [Theory]
        [InlineData(200, 100, 0, 30, 1, 200)]
        [InlineData(100, 200, 0, 90, 1, 200)]
        [InlineData(0, 200, 100, 150, 1, 200)]
        [InlineData(100, 150, 200, 210, 0.5, 200)]
        [InlineData(100, 0, 200, 270, 1, 200)]
        [InlineData(200, 0, 100, 330, 1, 200)]
        [InlineData(128, 128, 128, 0, 0, 128)]
        public void Rgb2HsvAndBack(double r, double g, double b, double h, double s, double v)
        {
            Assert.Equal(Tuple.Create(h, s, v), CommonUtils.rgb2hsv(r, g, b));
            Assert.Equal(Tuple.Create(r, g, b), CommonUtils.hsv2rgb(h, s, v));
        }

        [Fact]
        public void SquareSumOfOneToTen()
        {
            Assert.Equal(385, CompareCSFS.squareSum(CompareCSFS.numbers));
        }
    }
}
