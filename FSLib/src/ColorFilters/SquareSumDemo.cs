/*
 * Builds the list 1..10 and a "%A" format once, in a static constructor, then prints that list's
 * sum of squares to standard output through CompareCSFS, whose properties read these same fields
 * back.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSLib;

namespace ColorFilters
{
    internal static class SquareSumDemo
    {
        internal static readonly FSharpList<int> NumberList;
        internal static readonly PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit> SquareSumFormat;

        static SquareSumDemo()
        {
            NumberList = SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(1, 1, 10)));
            SquareSumFormat = new PrintfFormat<FSharpFunc<int, Unit>, TextWriter, Unit, Unit, int>("squareSum [1..10] = %A");
            // Must follow both assignments, since CompareCSFS.numbers and SquareSumPrinter return
            // these fields; it prints 385.
            PrintfModule.PrintFormatLineToTextWriter(Console.Out, CompareCSFS.SquareSumPrinter).Invoke(CompareCSFS.squareSum(CompareCSFS.numbers));
        }
    }
}
