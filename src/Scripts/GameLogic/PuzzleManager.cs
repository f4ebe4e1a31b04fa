using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Loads and unloads the frame's puzzle, raising the events in their order, and saves and
    /// restores the puzzle's entity state (the IEntityState parts of the frame) for undo.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PuzzleManager : GlobalBehaviour
    {
        public enum PuzzlePlayableState
        {
            Unloaded,
            Loading,
            Ready
        }

        /// <summary>
        /// The puzzle laid out in the scene, loaded once the frame has started.
        /// </summary>
        [SerializeField] private Puzzle _puzzle;

        private Puzzle _loadedPuzzle;

        public event Action BeforeLoadPuzzle = () => {};
        public event Action<Puzzle> PuzzleLoaded = _ => {};
        public event Action<Puzzle> BeforeUnloadPuzzle = _ => {};
        public event Action PuzzleUnloaded = () => {};
        public event Action<IEntityState> EntityStateRestored = _ => {};

        public PuzzlePlayableState PlayableState { get; private set; }

        /// <summary>
        /// The saved state the puzzle is loading with; null when none.
        /// </summary>
        public IReadOnlyList<IEntityStateSnapshot> EntityState { get; private set; }

        /// <summary>
        /// A saved entity state is restored while Loading, after PuzzleLoaded.
        /// </summary>
        public void Load(Puzzle puzzle, IReadOnlyList<IEntityStateSnapshot> entityState = null)
        {
            Unload();
            EntityState = entityState;
            PlayableState = PuzzlePlayableState.Loading;
            BeforeLoadPuzzle();

            _loadedPuzzle = puzzle;
            PuzzleLoaded(puzzle);
            if (EntityState != null)
            {
                RestoreEntityState(EntityState);
                EntityState = null;
            }

            PlayableState = PuzzlePlayableState.Ready;
        }

        public void Unload()
        {
            if (_loadedPuzzle == null)
            {
                return;
            }

            BeforeUnloadPuzzle(_loadedPuzzle);
            _loadedPuzzle = null;
            PlayableState = PuzzlePlayableState.Unloaded;
            PuzzleUnloaded();
        }

        public IReadOnlyList<IEntityStateSnapshot> SaveEntityState()
        {
            IEntityState[] parts = GameplayFrame.GetComponentsInChildren<IEntityState>();
            var snapshots = new IEntityStateSnapshot[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].CreateSnapshot(ref snapshots[i]);
            }

            return snapshots;
        }

        /// <summary>
        /// Each snapshot is used up by its restore.
        /// </summary>
        public void RestoreEntityState(IReadOnlyList<IEntityStateSnapshot> entityState)
        {
            for (int i = 0; i < entityState.Count; i++)
            {
                entityState[i].Restore(part => EntityStateRestored(part));
            }
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.PuzzleManager != null
                   && frame.PuzzleManager != this;
        }

        private void Start()
        {
            if (_puzzle != null)
            {
                StartCoroutine(LoadScenePuzzle());
            }
        }

        /// <summary>
        /// Waits a frame, so that every part of the frame has started and takes part in the load.
        /// </summary>
        private IEnumerator LoadScenePuzzle()
        {
            yield return null;

            Load(_puzzle);
        }
    }
}
