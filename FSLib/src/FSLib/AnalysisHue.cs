/*
 * Counts the packed colours that RedPixelPredicate accepts and reports them as "Red count Len=N",
 * with invariant-culture digits.
 */
using System;
using System.Globalization;
using Microsoft.FSharp.Collections;
using ColorFilters;


namespace FSLib
{
    [Serializable()]
    public partial class AnalysisHue : IAnalysis
    {
        string IAnalysis.Compute(int[] arr)
        {
            return "Red count Len=" + ArrayModule.Filter(new RedDetection.RedPixelPredicate(), arr).Length.ToString(CultureInfo.InvariantCulture);
        }
    }
}
