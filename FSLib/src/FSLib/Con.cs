/*
 * Calls curried f on every (i, j) with 0≤i≤x and 0≤j≤y, i outer; x=y=1 makes four calls.
 */
using Microsoft.FSharp.Core;

namespace FSLib
{
    public static class Con
    {
        public static void for2(int x, int y, FSharpFunc<int, FSharpFunc<int, Unit>> f)
        {
            for (int i = 0; i <= x; i++)
            {
                for (int j = 0; j <= y; j++)
                {
                    f.Invoke(i).Invoke(j);
                }
            }
        }
    }
}
