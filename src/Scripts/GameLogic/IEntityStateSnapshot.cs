using System;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// A saved state of one part. Restoring gives the part its saved state back and reports the
    /// part through hasChanged when anything was restored.
    /// </summary>
    public interface IEntityStateSnapshot
    {
        void Restore(Action<IEntityState> hasChanged);

        void Clear();
    }
}
