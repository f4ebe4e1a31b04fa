using System.Collections.Generic;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// Flood fills over the neighbour cells of the grid.
    /// </summary>
    public interface IGridAccessor
    {
        /// <summary>
        /// Adds first, then every clusterable touching the group with its non-zero ClusterId.
        /// False when first stands on no cell.
        /// </summary>
        bool CreateCluster(IClusterable first, List<IClusterable> list);

        /// <summary>
        /// Moves the group of touching entities of from that holds entity out of from and into
        /// to. False only when entity is not in from.
        /// </summary>
        bool CreateCluster(IClusterable entity, List<IClusterable> from, List<IClusterable> to);

        /// <summary>
        /// Adds the members of the seed's cluster that touch it, through each other, and are T.
        /// </summary>
        void SelectConnectedByType<T>(IClusterable clusterable, List<T> selection);
    }
}
