/*
 * A grid block that reports which cluster holds it and, once disabled, gives up its cell and asks
 * the cluster manager to drop it.
 */
using Assets.Game.Scripts.GameLogic;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// A block placed in a puzzle. When it leaves play it frees its cell and is taken out of its
    /// cluster.
    /// </summary>
    public class ClusterableBlock : MonoBehaviour, IClusterable, ICellEntity
    {
        [SerializeField] private int _clusterId;
        [SerializeField] private bool _isMovable = true;

        public Cluster Cluster { get; private set; }
        public int ClusterId => _clusterId;
        public bool IsMovable => _isMovable;
        public Cell Cell { get; set; }

        public void AddedToCluster(Cluster cluster)
        {
            Cluster = cluster;
        }

        public void RemovedFromCluster(Cluster cluster)
        {
            if (Cluster == cluster)
            {
                Cluster = null;
            }
        }

        private void OnDisable()
        {
            // The occupant is compared by reference through the interface, so a cell that another
            // occupant has since taken keeps that occupant.
            if (Cell != null && Cell.Occupant == (ICellOccupant)this)
            {
                Cell.Occupant = null;
            }

            // OnDisable can run when there is no gameplay frame or no cluster manager, so the
            // removal is skipped in either case.
            GameplayFrame gameplayFrame = GameplayFrame.Instance;
            if (gameplayFrame != null && gameplayFrame.ClusterManager != null)
            {
                gameplayFrame.ClusterManager.Remove(this);
            }
        }
    }
}
