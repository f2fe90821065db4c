using System.Collections.Generic;

namespace Common
{
    // Most points first.
    public sealed class PlayerPointsComparer : IComparer<IPlayer>
    {
        public int Compare(IPlayer x, IPlayer y)
        {
            // Operands swapped for descending order; equal points give 0.
            return y.points.CompareTo(x.points);
        }
    }
}
