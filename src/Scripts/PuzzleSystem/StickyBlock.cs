using Assets.Game.Scripts.GameLogic;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// A block that holds its neighbours together: it is the origin of a supercluster.
    /// </summary>
    public sealed class StickyBlock : ClusterableBlock
    {
        /// <summary>
        /// Joins this block, as an origin, with each clusterable neighbour; a sticky neighbour is
        /// an origin as well.
        /// </summary>
        public void TryToBuild()
        {
            ClusterManager clusterManager = GameplayFrame.Instance.ClusterManager;
            Build(Cell.Up);
            Build(Cell.Down);
            Build(Cell.Left);
            Build(Cell.Right);

            void Build(Cell neighbor)
            {
                if (neighbor?.Occupant is IClusterable clusterable)
                {
                    clusterManager.Build(this, true, clusterable, clusterable is StickyBlock);
                }
            }
        }
    }
}
