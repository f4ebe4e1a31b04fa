/*
 * Holds the battle frame's four managers and a static Instance that is set in Awake, so the latest
 * frame to wake replaces the previous one. Each manager's GlobalBehaviour.Awake calls Join, which
 * files it under its type. Duplicates are turned away in GlobalBehaviour before Join is reached.
 */
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// The battle scene's root. Its managers join it when they wake (GlobalBehaviour).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GameplayFrame : MonoBehaviour
    {
        public static GameplayFrame Instance { get; private set; }

        public PuzzleManager PuzzleManager { get; private set; }
        public ClusterManager ClusterManager { get; private set; }
        public BeatBasedActionManager BeatBasedActionManager { get; private set; }
        public PlayerInput PlayerInput { get; private set; }

        internal void Join(GlobalBehaviour behaviour)
        {
            // Type patterns pick the slot to fill; a GlobalBehaviour of any other type is ignored.
            switch (behaviour)
            {
                case PuzzleManager puzzleManager:
                    PuzzleManager = puzzleManager;
                    break;
                case ClusterManager clusterManager:
                    ClusterManager = clusterManager;
                    break;
                case BeatBasedActionManager beatBasedActionManager:
                    BeatBasedActionManager = beatBasedActionManager;
                    break;
                case PlayerInput playerInput:
                    PlayerInput = playerInput;
                    break;
            }
        }

        private void Awake()
        {
            Instance = this;
        }
    }
}
