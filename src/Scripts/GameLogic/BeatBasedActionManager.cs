using System;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Times the puzzle's tile movements. PuzzleTilesUpdateProgress reports how far the tiles of a
    /// move have come, from 0 to 1.
    /// </summary>
    public sealed class BeatBasedActionManager : GlobalBehaviour
    {
        public event Action<float> PuzzleTilesUpdateProgress;

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.BeatBasedActionManager != null
                   && frame.BeatBasedActionManager != this;
        }
    }
}
