using Assets.Game.Scripts.GameLogic;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// A block that can be grouped: touching blocks with the same non-zero ClusterId form a
    /// cluster. Cluster is the one it was last added to; being removed from another cluster leaves
    /// it as it is.
    /// </summary>
    public interface IClusterable : ICellOccupant
    {
        Cluster Cluster { get; }
        int ClusterId { get; }
        bool IsMovable { get; }

        void AddedToCluster(Cluster cluster);
        void RemovedFromCluster(Cluster cluster);
    }
}
