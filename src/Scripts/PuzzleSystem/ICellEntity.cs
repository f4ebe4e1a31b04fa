namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// A component standing on a cell, found by the models under it.
    /// </summary>
    public interface ICellEntity
    {
        Cell Cell { get; }
    }
}
