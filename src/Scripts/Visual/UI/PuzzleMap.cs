namespace Assets.Game.Scripts.Visual.UI
{
    using System.Collections.Generic;


    /// <summary>
    /// Which map areas are still locked: an area locked by a puzzle opens once that puzzle is
    /// solved.
    /// </summary>
    public class PuzzleMap
    {
        public PuzzleMap( IEnumerable<long> solvedPuzzleIds )
        {
            _solvedPuzzleIds = new HashSet<long>( solvedPuzzleIds );
        }


        public bool IsLocked( long puzzleId )
        {
            return !_solvedPuzzleIds.Contains( puzzleId );
        }


        private readonly HashSet<long> _solvedPuzzleIds;
    }
}
