/*
 * Contract for named filters that map an int matrix to another.
 */
namespace FSLib
{
    public interface IFilter2D
    {
        string FilterName { get; }
        string Description { get; }
        int[,] Compute(int[,] mat);
    }
}
