namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// A part of the puzzle whose state is saved for undo.
    /// </summary>
    public interface IEntityState
    {
        /// <summary>
        /// Saves into the given snapshot when it is of this part's kind, else into a new one
        /// handed back through the parameter.
        /// </summary>
        void CreateSnapshot(ref IEntityStateSnapshot snapshot);
    }
}
