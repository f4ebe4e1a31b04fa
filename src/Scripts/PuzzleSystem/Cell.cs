namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// One square of the puzzle grid. Neighbours are null at the edge of the grid.
    /// </summary>
    public sealed class Cell
    {
        private readonly int _row;

        public Cell(int row)
        {
            _row = row;
        }

        public ICellOccupant Occupant { get; set; }

        public Cell Up { get; internal set; }
        public Cell Down { get; internal set; }
        public Cell Left { get; internal set; }
        public Cell Right { get; internal set; }

        /// <summary>
        /// Depth for sorting: one unit a row, so a row further up lies further back and lower
        /// cells draw in front.
        /// </summary>
        public float ToZOffset() => _row;
    }
}
