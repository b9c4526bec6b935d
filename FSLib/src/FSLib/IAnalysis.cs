/*
 * Contract for named analyses that summarise a flat int array as text.
 */
using Microsoft.FSharp.Core;

namespace FSLib
{
    public interface IAnalysis
    {
        string FilterName { get; }
        string Description { get; }
        string Compute(int[] arr);
    }
}
