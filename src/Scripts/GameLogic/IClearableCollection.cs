using System.Collections.Generic;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// An item of a pool: it lists its entities and is cleared when taken or given back.
    /// </summary>
    public interface IClearableCollection<T>
    {
        IReadOnlyList<T> Entities { get; }

        void Clear();
    }
}
