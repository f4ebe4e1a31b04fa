namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// A thing standing in a cell of the puzzle grid; the puzzle gives it its cell.
    /// </summary>
    public interface ICellOccupant
    {
        Cell Cell { get; set; }
    }
}
