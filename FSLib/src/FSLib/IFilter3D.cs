/*
 * Contract for named filters that transform a three-dimensional byte array.
 */
using Microsoft.FSharp.Core;

namespace FSLib
{
    public interface IFilter3D
    {
        string FilterName { get; }
        string Description { get; }
        byte[,,] Compute(byte[,,] mat);
    }
}
