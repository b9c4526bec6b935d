/*
 * Sums an int list's squares by mapping it through an F# square function and adding the results.
 * Also exposes the demo list and print format held in SquareSumDemo. The first read of either
 * property runs SquareSumDemo's static constructor, which prints the square sum once.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using ColorFilters;

namespace FSLib
{
    public static class CompareCSFS
    {
        public static FSharpList<int> numbers
        {
            get
            {
                return SquareSumDemo.NumberList;
            }
        }

        internal static PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit> SquareSumPrinter
        {
            get
            {
                return SquareSumDemo.SquareSumFormat;
            }
        }

        [Serializable()]
        internal class SquareFunction : FSharpFunc<int, int>
        {
            internal SquareFunction()
            {
            }

            public override int Invoke(int x)
            {
                return x * x;
            }
        }

        /// <summary>
        /// The sum of the squares of the list, each squared by SquareFunction.
        /// </summary>
        public static int squareSum(FSharpList<int> xs)
        {
            // An empty list gives 0, and [1..10] gives 385; large totals wrap in the default
            // unchecked int arithmetic.
            int sum = 0;
            foreach (int x in ListModule.Map<int, int>(new SquareFunction(), xs))
            {
                sum += x;
            }
            return sum;
        }
    }
}
