/*
 * Builds a rectangular grid of linked cells from the occupants under the puzzle, and answers
 * flood-fill queries over it. Awake rounds each occupant's offset to a whole cell, widens the
 * bounds, creates and links the cells, and gives each occupant its cell. All three queries run the
 * same breadth-first Group with a different membership test and copy its result out of one shared
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem
{
    /// <summary>
    /// The grid of a puzzle and what occupies it. Each occupant laid out under it takes the cell at
    /// its position relative to the puzzle, rounded to whole units; the grid spans the puzzle's origin
    /// and its occupants.
    /// </summary>
    public sealed class Puzzle : MonoBehaviour, IGridAccessor
    {
        private ICellOccupant[] _cellOccupants;
        /// <summary>
        /// Shared buffer that Group fills and returns; each query copies its members out before the
        /// next query clears it.
        /// </summary>
        private readonly List<IClusterable> _group = new List<IClusterable>();

        public IReadOnlyList<ICellOccupant> CellOccupants => _cellOccupants;

        public bool CreateCluster(IClusterable first, List<IClusterable> list)
        {
            if (first.Cell == null)
            {
                return false;
            }

            // The test compares against the seed's id, so the seed is always added. With ids 3 on
            // the seed, 3 and 4 on its neighbours, only the 3 joins. A zero id fails the test for
            // every neighbour, so the list gets the seed alone.
            list.AddRange(Group(first, clusterable => first.ClusterId != 0 && clusterable.ClusterId == first.ClusterId));
            return true;
        }

        public bool CreateCluster(IClusterable entity, List<IClusterable> from, List<IClusterable> to)
        {
            if (!from.Contains(entity))
            {
                return false;
            }

            // The test is membership in from, so the fill never leaves that list; the group
            // includes entity itself.
            List<IClusterable> group = Group(entity, from.Contains);
            for (int i = 0; i < group.Count; i++)
            {
                from.Remove(group[i]);
                to.Add(group[i]);
            }

            return true;
        }

        public void SelectConnectedByType<T>(IClusterable clusterable, List<T> selection)
        {
            // Membership is compared on Cluster, so with a null seed cluster every touching block
            // without a cluster also joins. The T filter runs after the fill, so a non-T member
            // still carries the fill on to T members beyond it.
            List<IClusterable> group = Group(clusterable, member => member.Cluster == clusterable.Cluster);
            for (int i = 0; i < group.Count; i++)
            {
                if (group[i] is T target)
                {
                    selection.Add(target);
                }
            }
        }

        /// <summary>
        /// Breadth-first from the seed over the four neighbours of each cell, taking the
        /// clusterables that belong.
        /// </summary>
        private List<IClusterable> Group(IClusterable seed, Func<IClusterable, bool> belongs)
        {
            _group.Clear();
            _group.Add(seed);
            // The list is also the queue: i walks it while Take appends, so the loop ends once a
            // pass finds nothing new.
            for (int i = 0; i < _group.Count; i++)
            {
                Cell cell = _group[i].Cell;
                // A member without a cell, possibly the seed, reaches no neighbours.
                if (cell == null)
                {
                    continue;
                }

                Take(cell.Up);
                Take(cell.Down);
                Take(cell.Left);
                Take(cell.Right);
            }

            return _group;

            void Take(Cell neighbor)
            {
                if (neighbor?.Occupant is IClusterable clusterable && !_group.Contains(clusterable) && belongs(clusterable))
                {
                    _group.Add(clusterable);
                }
            }
        }

        private void Awake()
        {
            // Passing true also collects occupants on inactive children.
            _cellOccupants = GetComponentsInChildren<ICellOccupant>(true);

            var places = new (int X, int Y)[_cellOccupants.Length];
            // Bounds start at zero so the puzzle's own position is always in the grid; with no
            // occupants the grid is 1 by 1.
            int minX = 0, minY = 0, maxX = 0, maxY = 0;
            for (int i = 0; i < _cellOccupants.Length; i++)
            {
                // Each occupant must be a Component for this cast to succeed.
                Vector3 offset = ((Component)_cellOccupants[i]).transform.position - transform.position;
                // An offset of (1.4, -0.6) becomes (1, -1).
                places[i] = (Mathf.RoundToInt(offset.x), Mathf.RoundToInt(offset.y));
                minX = Math.Min(minX, places[i].X);
                minY = Math.Min(minY, places[i].Y);
                maxX = Math.Max(maxX, places[i].X);
                maxY = Math.Max(maxY, places[i].Y);
            }

            // For places (-2, 0) and (1, 3) the bounds are x -2..1 and y 0..3, giving a 4 by 4
            // grid.
            var cells = new Cell[maxX - minX + 1, maxY - minY + 1];
            for (int x = 0; x < cells.GetLength(0); x++)
            {
                for (int y = 0; y < cells.GetLength(1); y++)
                {
                    // The row given is minY + y, the row relative to the puzzle, so a row's depth
                    // does not depend on the grid's bounds.
                    cells[x, y] = new Cell(minY + y);
                    if (x > 0)
                    {
                        cells[x, y].Left = cells[x - 1, y];
                        cells[x - 1, y].Right = cells[x, y];
                    }

                    if (y > 0)
                    {
                        cells[x, y].Down = cells[x, y - 1];
                        cells[x, y - 1].Up = cells[x, y];
                    }
                }
            }

            for (int i = 0; i < _cellOccupants.Length; i++)
            {
                // Subtracting the minimums turns relative places into array indices. With two
                // occupants on one cell, the later one becomes the cell's Occupant, but both keep
                // the cell.
                Cell cell = cells[places[i].X - minX, places[i].Y - minY];
                cell.Occupant = _cellOccupants[i];
                _cellOccupants[i].Cell = cell;
            }
        }
    }
}
