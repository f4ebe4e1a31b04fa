/*
 * Holds one group of grid entities that are treated as joined, in a list whose first element is
 * the seed the group was grown from. The Build overloads reset the group and call AddedToCluster
 * on each member, while Clear and the Remove paths call RemovedFromCluster, so members hear of
 * every join and leave. Regrowing a group from its seed is handed to the active puzzle's grid
 * accessor. The constructor wires that accessor up through puzzle load and unload events, together
 * with a flag that blocks regrowth when no puzzle is active. Helpers copy members out, test for
 * the seed, and find the edge cells of the group in a direction.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public sealed class Cluster : IClearableCollection<IClusterable>
    {
        /// <summary>
        /// Sizes the member list and the spare buffers. ClusterManager also uses it to size its
        /// scratch lists and its snapshot storage.
        /// </summary>
        public const int BufferCapacity = 64;

        private readonly List<IClusterable> _entities;
        private readonly List<IClusterable> _entitiesBuffer;
        private readonly IClusterable[] _buffer0;
        private readonly IClusterable[] _buffer1;

        /// <summary>
        /// Set on PuzzleLoaded and dropped on BeforeUnloadPuzzle. While it is null, UpdateCluster
        /// and SelectClusteredByType cannot consult the grid.
        /// </summary>
        private IGridAccessor _gridAccessor;
        /// <summary>
        /// Gates regrowth in UpdateCluster. It is true from BeforeLoadPuzzle until
        /// BeforeUnloadPuzzle, and it drops back to false on application quit.
        /// </summary>
        private bool _activePuzzleExist;
        
        public int EntitiesCount => _entities.Count;
        public IReadOnlyList<IClusterable> Entities => _entities;

        public Cluster()
        {
            _entities = new List<IClusterable>(BufferCapacity);
            _entitiesBuffer = new List<IClusterable>(BufferCapacity);
            _buffer0 = new IClusterable[BufferCapacity];
            _buffer1 = new IClusterable[BufferCapacity];
            
            // ensure execution way after awaking of GameplayFrame instance
            GameplayFrame.Instance.PuzzleManager.ExecuteIfAwaken(behaviour =>
            {
                // The callback receives a generic behaviour, so anything other than a
                // PuzzleManager leaves this cluster unwired.
                if (!(behaviour is PuzzleManager puzzleManager))
                {
                    return;
                }

                // Emptying at load start detaches members left over from the previous puzzle
                // before the new grid is in place.
                puzzleManager.BeforeLoadPuzzle += () =>
                {
                    Clear();
                    _activePuzzleExist = true;
                };
                puzzleManager.PuzzleLoaded += puzzle => _gridAccessor = puzzle;
                puzzleManager.BeforeUnloadPuzzle += puzzle =>
                {
                    _gridAccessor = null;
                    _activePuzzleExist = false;
                    Clear();
                };
                // Takes the flag's first value from the manager's current state, because the load
                // events may not fire again for a puzzle that is already Ready, or Loading with
                // entity state present.
                _activePuzzleExist = puzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Ready
                                     || (puzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Loading
                                         && puzzleManager.EntityState != null);

                Application.quitting += () => _activePuzzleExist = false;
            });
        }

        /// <summary>
        /// Pairs two entities into a fresh cluster. Any current members are detached first, so old
        /// and new members are never mixed.
        /// </summary>
        public void Build([NotNull] IClusterable a, [NotNull] IClusterable b)
        {
            if (_entities.Count > 0)
            {
                Clear();
            }
            
            _entities.Add(a);
            _entities.Add(b);
            a.AddedToCluster(this);
            b.AddedToCluster(this);
        }
        
        /// <summary>
        /// A list with fewer than two entities leaves the cluster untouched, old members included.
        /// Members are added in list order, so entities[0] becomes the seed.
        /// </summary>
        public void Build([NotNull] IReadOnlyList<IClusterable> entities)
        {
            if (entities.Count < 2)
            {
                return;
            }
            
            if (_entities.Count > 0)
            {
                Clear();
            }
            
            _entities.AddRange(entities);
            for (int i = 0; i < _entities.Count; i++)
            {
                _entities[i].AddedToCluster(this);
            }
        }
        
        /// <summary>
        /// Takes the half-open slice [from, to), as ClusterManager's snapshot restore does with
        /// cumulative range ends: from 3 and to 5 adds entities[3] and entities[4]. The size check
        /// applies to the whole list, not to the slice.
        /// </summary>
        public void Build([NotNull] IReadOnlyList<IClusterable> entities, int from, int to)
        {
            if (entities.Count < 2)
            {
                return;
            }
            
            if (_entities.Count > 0)
            {
                Clear();
            }

            for (int i = from; i < to; i++)
            {
                IClusterable entity = entities[i];
                _entities.Add(entity);
                entity.AddedToCluster(this);
            }
        }
        
        /// <summary>
        /// Seeds the cluster with one entity and lets the grid grow it. If the entity is already
        /// the seed, the group is regrown in place. An immovable entity is ignored and the current
        /// members stay.
        /// </summary>
        public void Build([NotNull] IClusterable entity)
        {
            if (_entities.Count > 0 && _entities[0] == entity)
            {
                UpdateCluster();
                return;
            }

            if (!entity.IsMovable)
            {
                return;
            }
            
            Clear();
            // The seed is added without AddedToCluster. UpdateCluster then detaches it, empties
            // the list and lets the grid refill the list from that seed.
            _entities.Add(entity);
            UpdateCluster();
        }

        /// <summary>
        /// Adds without duplicating the list entry, and notifies only when the entity's Cluster is
        /// not already this one. With removeFromExistingCluster set, the previous cluster's Remove
        /// runs first; that empties the whole previous cluster if the entity was its seed.
        /// </summary>
        public void Add([NotNull] IClusterable clusterable, bool removeFromExistingCluster = false)
        {
            if (!_entities.Contains(clusterable))
            {
                _entities.Add(clusterable);
            }
            
            if (clusterable.Cluster != this)
            {
                if (removeFromExistingCluster)
                {
                    clusterable.Cluster?.Remove(clusterable);
                }
                
                clusterable.AddedToCluster(this);
            }
        }

        /// <summary>
        /// Applies the same per-entity rules as Add to each element of the list.
        /// </summary>
        public void AddRange([NotNull] IReadOnlyList<IClusterable> entities, bool removeFromExistingCluster = false)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                IClusterable clusterable = entities[i];
                if (!_entities.Contains(clusterable))
                {
                    _entities.Add(clusterable);
                }

                if (clusterable.Cluster != this)
                {
                    if (removeFromExistingCluster)
                    {
                        clusterable.Cluster?.Remove(clusterable);
                    }

                    clusterable.AddedToCluster(this);
                }
            }
        }
        
        /// <summary>
        /// Removing the seed empties the whole cluster, since the group is defined by what was
        /// grown from it. Any other member is detached, and then UpdateCluster runs, which regrows
        /// only when one member is left. For example, [A, B] minus B leaves A, which is detached
        /// and used as the seed of a fresh grid query.
        /// </summary>
        public void Remove([NotNull] IClusterable entity)
        {
            if (_entities.Count == 0)
            {
                return;
            }
            
            if (_entities[0] == entity)
            {
                Clear();
                return;
            }

            if (_entities.Remove(entity))
            {
                entity.RemovedFromCluster(this);
                UpdateCluster();
            }
        }
        
        /// <summary>
        /// Every listed entity gets RemovedFromCluster even if it was not a member. Unlike the
        /// single-entity Remove, the seed gets no special handling here.
        /// </summary>
        public void Remove([NotNull] IReadOnlyList<IClusterable> entities, bool updateCluster = false)
        {
            if (_entities.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < entities.Count; i++)
            {
                IClusterable entity = entities[i];
                _entities.Remove(entity);
                entity.RemovedFromCluster(this);
            }

            if (updateCluster)
            {
                UpdateCluster();
            }
        }

        public bool Contains(IClusterable clusterable) => _entities.Contains(clusterable);

        /// <summary>
        /// Clears selection, then fills it with occupants of type T connected to clusterable; an
        /// empty cluster leaves it empty. With a single member, the clusterable's own occupant is
        /// added before the grid query runs.
        /// </summary>
        public void SelectClusteredByType<T>([NotNull] IClusterable clusterable, List<T> selection)
        {
            if (selection.Count > 0)
            {
                selection.Clear();
            }

            if (_entities.Count < 1)
            {
                return;
            }
            
            if (_entities.Count < 2)
            {
                if (clusterable.Cell.Occupant is T target)
                {
                    selection.Add(target);
                }
            }

            _gridAccessor?.SelectConnectedByType(clusterable, selection);
        }

        /// <summary>
        /// Tells whether selection includes the seed, the first member. An empty cluster gives
        /// false.
        /// </summary>
        public bool DoesContainInitialElement([NotNull] IClusterable[] selection)
        {
            if (_entities.Count == 0)
            {
                return false;
            }
            
            for (int i = 0; i < selection.Length; i++)
            {
                if (selection[i] == _entities[0])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Detaches the selected entities without regrowing and without checking for the seed, so
        /// the remaining members keep their current list.
        /// </summary>
        public void SplitOff([NotNull] IClusterable[] selection)
        {
            for (int i = 0; i < selection.Length; i++)
            {
                _entities.Remove(selection[i]);
                selection[i].RemovedFromCluster(this);
            }
        }

        /// <summary>
        /// Regrows a one-member cluster from that member through the grid. The member is detached,
        /// the list is emptied, and whatever CreateCluster leaves in the list is then attached.
        /// Without an active puzzle, an accessor, or a successful query, the cluster stays empty.
        /// </summary>
        public void UpdateCluster()
        {
            if (_entities.Count == 0)
            {
                return;
            }
            
            IClusterable first = _entities[0];
            if (_entities.Count == 1)
            {
                _entities[0].RemovedFromCluster(this);
                
                _entities.Clear();
                if (!_activePuzzleExist 
                    || _gridAccessor == null 
                    || !_gridAccessor.CreateCluster(first, _entities))
                {
                    return;
                }
                
                for (int i = 0; i < _entities.Count; i++)
                {
                    _entities[i].AddedToCluster(this);
                }
            }
            else
            {
                Debug.Log("CHECK!!!! cluster 218");
            }
        }

        /// <summary>
        /// Calls AddedToCluster again on every member. ClusterManager uses this to make this
        /// cluster the last one that attached its members.
        /// </summary>
        public void ReAddEntities()
        {
            if (_entities.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < _entities.Count; i++)
            {
                _entities[i].AddedToCluster(this);
            }
        }
        
        /// <summary>
        /// Detaches every member, then resets the spare list and both arrays, so a pooled cluster
        /// starts empty when it is reused.
        /// </summary>
        public void Clear()
        {
            // ReSharper disable once ForCanBeConvertedToForeach
            if (_entities.Count > 0)
            {
                for (int i = 0; i < _entities.Count; i++)
                {
                    _entities[i].RemovedFromCluster(this);
                }
                
                _entities.Clear();
            }
            
            _entitiesBuffer.Clear();
            Array.Clear(_buffer0, 0, _buffer0.Length);
            Array.Clear(_buffer1, 0, _buffer1.Length);
        }
        
        /// <summary>
        /// Appends members that are not already in list. The list is never cleared here, so several
        /// clusters can be gathered into one list.
        /// </summary>
        public void AddTo(List<ICellOccupant> list)
        {
            for (int i = 0; i < _entities.Count; i++)
            {
                if (!list.Contains(_entities[i]))
                {
                    list.Add(_entities[i]);
                }
            }
        }
        
        /// <summary>
        /// For each member, walks from its cell with nextCell while the cell holds a member of this
        /// cluster, and keeps the last such cell, which is the edge of the group in that direction.
        /// For example, with members in one column at rows 1 to 3 and an upward step, the walks
        /// from rows 1, 2 and 3 all end at row 3, which is stored once.
        /// </summary>
        public List<Cell> SelectNextCells(Func<Cell, Cell> nextCell)
        {
            List<Cell> cells = new List<Cell>(16);
            
            for (int i = 0; i < _entities.Count; i++)
            {
                Cell cell = _entities[i].Cell;
                Cell last = cell;
                
                // ReSharper disable once LoopVariableIsNeverChangedInsideLoop
                while (cell != null && cell.Occupant is IClusterable clusterable && clusterable.Cluster == this)
                {
                    last = cell;
                    cell = nextCell(cell);
                }

                // last is null only when a member has no cell.
                if (last != null && !cells.Contains(last))
                {
                    cells.Add(last);
                }
            }

            return cells;
        }
    }
}
