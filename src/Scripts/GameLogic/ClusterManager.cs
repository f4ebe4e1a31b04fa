/*
 * Maintains every cluster and supercluster of the loaded puzzle in two fixed pools of 16 and 8
 * slots, whose items are reused rather than allocated. Build joins two touching entities by
 * creating, extending or merging clusters. An entity flagged as an origin anchors a supercluster:
 * its main cluster holds the union of all members, and the clusters merged into it are kept as
 * subclusters. Remove reverses this by detaching the affected cluster, regrouping the survivors
 * through the grid accessor, and having each origin probe its four neighbours to reconnect. Puzzle
 * load seeds clusters from occupants and then asks active sticky blocks to build superclusters;
 * unload empties both pools. Snapshots flatten the pools into entity lists and pool indices, and
 * restore rebuilds them in the same slot order.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    [DisallowMultipleComponent]
    public sealed class ClusterManager : GlobalBehaviour, IEntityState
    {
        #region Structs & Classes
        /// <summary>
        /// Pool sizes for clusters and superclusters. ArrayCollection never grows, so these cap how
        /// many can be live at once.
        /// </summary>
        private const int ClustersCount = 16;
        private const int SuperClustersCount = 8;
        
        /// <summary>
        /// Fixed-size pool whose items are created once; live items always occupy slots 0 through
        /// _lastAdded. It is a struct held in fields, so its methods mutate it through those
        /// fields, and a copy passed as a parameter still shares the same item array.
        /// </summary>
        private struct ArrayCollection<TItem, TEntity> where TItem : IClearableCollection<TEntity>, new()
        {
            private TItem[] _items;
            private int _lastAdded;

            public ArrayCollection(int capacity)
            {
                _items = new TItem[capacity];
                for (int i = 0; i < capacity; i++)
                {
                    _items[i] = new TItem();
                }
                _lastAdded = -1;
            }

            public int Count => _lastAdded + 1;

            /// <summary>
            /// Takes the next free slot and clears it for reuse. There is no bounds check, so
            /// callers must keep the number of live items within the pool size.
            /// </summary>
            public TItem Add()
            {
                _lastAdded += 1;
                TItem result = _items[_lastAdded];
                result.Clear();
                return result;
            }

            /// <summary>
            /// Swap-removes to keep live items packed: the last live item moves into the freed
            /// slot, and the removed item goes to the old last slot, where it is cleared. For
            /// example, [A, B, C] minus A gives [C, B, A] with Count 2, so C's index changes from 2
            /// to 0. An item that is not found leaves the pool unchanged.
            /// </summary>
            public void Remove(TItem item)
            {
                for (int i = 0; i <= _lastAdded; i++)
                {
                    if (!Equals(_items[i], item))
                    {
                        // ReSharper disable once RedundantJumpStatement
                        continue;
                    }
                    
                    if (i < _lastAdded)
                    {
                        _items[i] = _items[_lastAdded];
                        _items[_lastAdded] = item;
                    }

                    _lastAdded--;
                    item.Clear();
                    break;
                }
            }

            /// <summary>
            /// Clears every slot, not only the live ones, so all pooled items are empty afterwards.
            /// </summary>
            public void Clear()
            {
                for (int i = 0; i < _items.Length; i++)
                {
                    _items[i].Clear();
                }

                _lastAdded = -1;
            }

            /// <summary>
            /// Flattens the live items in slot order: their entities go into one list, and Ranges
            /// records the cumulative end offset after each item. For example, clusters of 3 and 2
            /// entities give 5 entities and Ranges [3, 5].
            /// </summary>
            public void CreateSnapshot(ArrayCollectionSnapshot<TEntity> snapshot)
            {
                if (snapshot.Entities.Count > 0)
                {
                    snapshot.Entities.Clear();
                    snapshot.Ranges.Clear();
                }
                
                for (int i = 0; i <= _lastAdded; i++)
                {
                    snapshot.Entities.AddRange(_items[i].Entities);
                    snapshot.Ranges.Add(snapshot.Entities.Count);
                }
                
                snapshot.LastAdded = _lastAdded;
            }

            /// <summary>
            /// Rebuilds slot by slot from consecutive ranges, so slot i receives entities from the
            /// previous range end, or 0 for the first slot, up to Ranges[i]. Clear runs first so
            /// that Add starts again at slot 0.
            /// </summary>
            public void RestoreFromSnapshot(ArrayCollectionSnapshot<TEntity> snapshot, Action<TItem, List<TEntity>, int, int> build)
            {
                Clear();
                int from = 0;
                for (int i = 0; i < snapshot.Ranges.Count; i++)
                {
                    int to = snapshot.Ranges[i];
                    build(Add(), snapshot.Entities, from, to);
                    from = to;
                }

                _lastAdded = snapshot.LastAdded;
            }

            /// <summary>
            /// Out-of-range indices, including -1 from IndexOf, yield default, which is null for
            /// the class types pooled here.
            /// </summary>
            public TItem AtIndex(int idx)
            {
                if (idx < 0 || idx > _lastAdded)
                {
                    return default;
                }

                return _items[idx];
            }

            /// <summary>
            /// Returns the position among live items, or -1 when absent. Positions change whenever
            /// Remove swaps an item in from the end.
            /// </summary>
            public int IndexOf(TItem item)
            {
                for (int i = 0; i <= _lastAdded; i++)
                {
                    if (Equals(_items[i], item))
                    {
                        return i;
                    }
                }

                return -1;
            }

            /// <summary>
            /// Returns the first live item whose entities contain element, compared with Equals, or
            /// default when none does.
            /// </summary>
            public TItem Find(TEntity element)
            {
                for (int i = 0; i <= _lastAdded; i++)
                {
                    TItem item = _items[i];
                    IReadOnlyList<TEntity> entities = item.Entities;
                    for (int j = 0; j < entities.Count; j++)
                    {
                        if (Equals(entities[j], element))
                        {
                            return item;
                        }
                    }
                }

                return default;
            }
        }
        
        /// <summary>
        /// Flat form of a pool: all entities in slot order, with Ranges marking where each item's
        /// run ends.
        /// </summary>
        private class ArrayCollectionSnapshot<TEntity>
        {
            public List<TEntity> Entities;
            public List<int> Ranges;
            public int LastAdded;

            public ArrayCollectionSnapshot(int capacity)
            {
                Entities = new List<TEntity>(capacity);
                Ranges = new List<int>(capacity / 2);
                LastAdded = -1;
            }

            public void Clear()
            {
                if (Entities.Count > 0)
                {
                    Entities.Clear();
                }

                if (Ranges.Count > 0)
                {
                    Ranges.Clear();
                }

                LastAdded = -1;
            }
        }
        
        /// <summary>
        /// Records one supercluster by pool positions rather than by references. The positions stay
        /// valid across restore because ClusterManagerSnapshot rebuilds the cluster pool in the
        /// same slot order before it restores superclusters.
        /// </summary>
        private class SuperClusterState
        {
            private int _mainClusterIdx;
            private List<int> _subClusterIndices;
            private List<IClusterable> _origins;
            
            public SuperClusterState(int subClusterCapacity, int originsCapacity)
            {
                _mainClusterIdx = -1;
                _subClusterIndices = new List<int>(subClusterCapacity);
                _origins = new List<IClusterable>(originsCapacity);
            }

            /// <summary>
            /// A supercluster whose main cluster is empty is not recorded, so its index stays at
            /// -1.
            /// </summary>
            public void Create(SuperCluster superCluster, ClusterManager clusterManager)
            {
                if (superCluster.MainCluster.Entities.Count == 0)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                Clear();

                _mainClusterIdx = clusterManager._clusters.IndexOf(superCluster.MainCluster);
                superCluster.SubClustersToIndices(_subClusterIndices, clusterManager._clusters);
                _origins.AddRange(superCluster.Origins);
            }

            /// <summary>
            /// The cluster pool must already be rebuilt, since the stored indices are resolved
            /// through AtIndex.
            /// </summary>
            public void Restore(SuperCluster superCluster, ClusterManager clusterManager)
            {
                if (_mainClusterIdx == -1)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                superCluster.Clear();
                superCluster.MainCluster = clusterManager._clusters.AtIndex(_mainClusterIdx);
                for (int i = 0; i < _subClusterIndices.Count; i++)
                {
                    superCluster.AddSubCluster(clusterManager._clusters.AtIndex(_subClusterIndices[i]));
                }
                superCluster.Origins.AddRange(_origins);
                // Rebuilding attaches each entity from every cluster that contains it, in slot
                // order. Calling AddedToCluster again from the main cluster makes it the last one
                // to attach the members.
                superCluster.MainCluster.ReAddEntities();
                
                // Each state is used once: after clearing, a second Restore finds index -1 and
                // does nothing.
                Clear();
            }

            public void Clear()
            {
                _mainClusterIdx = -1;
                if (_subClusterIndices.Count > 0)
                {
                    _subClusterIndices.Clear();
                }
                
                if (_origins.Count > 0)
                {
                    _origins.Clear();
                }
            }
        }
        
        /// <summary>
        /// Groups clusters around one or more origins. MainCluster holds all member entities, and
        /// members point at it. _subClusters keeps the clusters merged in, so Remove can split one
        /// off again, and Origins are the anchoring entities that probe their neighbours when the
        /// group changes.
        /// </summary>
        private class SuperCluster : IClearableCollection<SuperClusterState>
        {
            public Cluster MainCluster;
            public List<IClusterable> Origins;
            private List<Cluster> _subClusters;

            public SuperCluster()
            {
                MainCluster = null;
                _subClusters = new List<Cluster>(ClustersCount);
                Origins = new List<IClusterable>(8);
            }
            
            /// <summary>
            /// Always null; the snapshot path stores superclusters through SuperClusterState
            /// instead of through their entities.
            /// </summary>
            public IReadOnlyList<SuperClusterState> Entities => null;

            public void AddSubCluster(Cluster cluster)
            {
                if (_subClusters.Contains(cluster))
                {
                    return;
                }

                _subClusters.Add(cluster);
            }

            /// <summary>
            /// Merges another supercluster's subclusters into this one, skipping any it already
            /// holds.
            /// </summary>
            public void AddSubClusters(SuperCluster other)
            {
                if (other._subClusters.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < other._subClusters.Count; i++)
                {
                    Cluster cluster = other._subClusters[i];
                    if (_subClusters.Contains(cluster))
                    {
                        // ReSharper disable once RedundantJumpStatement
                        continue;
                    }
                    
                    _subClusters.Add(cluster);
                }
            }

            /// <summary>
            /// Points members back at their subclusters before DissolveSuperCluster releases the
            /// main cluster.
            /// </summary>
            public void ReAddSubClusterEntities()
            {
                if (_subClusters.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < _subClusters.Count; i++)
                {
                    _subClusters[i].ReAddEntities();
                }
            }
            
            public void RemoveSubCluster(Cluster cluster) => _subClusters.Remove(cluster);

            public Cluster FindSubCluster(IClusterable clusterable)
            {
                if (_subClusters.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < _subClusters.Count; i++)
                {
                    Cluster cluster = _subClusters[i];
                    if (cluster.Contains(clusterable))
                    {
                        return cluster;
                    }
                }

                return null;
            }

            /// <summary>
            /// Appends the pool index of each subcluster, in subcluster order. The pool is passed
            /// by value but only read.
            /// </summary>
            public void SubClustersToIndices(List<int> subClusterIndices, ArrayCollection<Cluster, IClusterable> clusters)
            {
                if (_subClusters.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < _subClusters.Count; i++)
                {
                    subClusterIndices.Add(clusters.IndexOf(_subClusters[i]));
                }
            }

            public void Clear()
            {
                MainCluster = null;
                if (_subClusters.Count > 0)
                {
                    _subClusters.Clear();
                }
                
                if (Origins.Count > 0)
                {
                    Origins.Clear();
                }
            }
        }
        
        /// <summary>
        /// Saved ClusterManager state: the flattened cluster pool plus one SuperClusterState per
        /// live supercluster, up to eight. It remembers the manager it was taken from and restores
        /// only into that manager.
        /// </summary>
        private class ClusterManagerSnapshot : IEntityStateSnapshot
        {
            private ArrayCollectionSnapshot<IClusterable> _clustersSnapshot;
            private SuperClusterState[] _superClustersStates;
            private int _lastSuperClustersState;
            private ClusterManager _clusterManager;

            public ClusterManagerSnapshot()
            {
                _clustersSnapshot = new ArrayCollectionSnapshot<IClusterable>(Cluster.BufferCapacity);
                _superClustersStates = new SuperClusterState[SuperClustersCount];
                for (int i = 0; i < _superClustersStates.Length; i++)
                {
                    _superClustersStates[i] = new SuperClusterState(SuperClustersCount, SuperClustersCount);
                }
                _lastSuperClustersState = -1;
            }

            public void Create(ClusterManager clusterManager)
            {
                Clear();
                
                clusterManager._clusters.CreateSnapshot(_clustersSnapshot);
                // This is the slot of the last live supercluster, or -1 when there are none.
                _lastSuperClustersState = clusterManager._superClusters.Count - 1;
                for (int i = 0; i <= _lastSuperClustersState; i++)
                {
                    _superClustersStates[i].Create(clusterManager._superClusters.AtIndex(i), clusterManager);
                }

                _clusterManager = clusterManager;
            }

            public void Clear()
            {
                _clustersSnapshot.Clear();
                for (int i = 0; i < _superClustersStates.Length; i++)
                {
                    _superClustersStates[i].Clear();
                }
                _lastSuperClustersState = -1;
                _clusterManager = null;
            }
            
            /// <summary>
            /// Restores into the manager the snapshot was taken from, then clears the snapshot, so
            /// each snapshot restores only once. hasChanged is called only when live clusters were
            /// dropped or something was rebuilt.
            /// </summary>
            public void Restore(Action<IEntityState> hasChanged)
            {
                if (_clusterManager == null)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                // Clearing the pools first detaches every entity, so the rebuild starts from a
                // clean state. Clearing live clusters is a change even when nothing is rebuilt.
                bool wasChanged = _clusterManager._clusters.Count > 0;
                _clusterManager.Clear();

                if (_clustersSnapshot.Entities.Count > 0)
                {
                    _clusterManager._clusters.RestoreFromSnapshot(_clustersSnapshot, (cluster, entities, from, to) =>
                    {
                        cluster.Build(entities, from, to);
                    });
                    wasChanged = true;
                }

                // Superclusters are restored after clusters because their states resolve cluster
                // pool indices; each one takes the next supercluster slot in order.
                if (_lastSuperClustersState > -1)
                {
                    for (int i = 0; i <= _lastSuperClustersState; i++)
                    {
                        _superClustersStates[i].Restore(_clusterManager._superClusters.Add(), _clusterManager);
                    }
                    wasChanged = true;
                }
                
                // Kept in a local because Clear below nulls the field before hasChanged needs it.
                ClusterManager clusterManager = _clusterManager;
                Clear();

                if (wasChanged)
                {
                    hasChanged(clusterManager);
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Grid of the loaded puzzle. It is null between unload and load, which makes
        /// BuildSubClusters do nothing.
        /// </summary>
        private IGridAccessor _gridAccessor;
        private ArrayCollection<Cluster, IClusterable> _clusters;
        private ArrayCollection<SuperCluster, SuperClusterState> _superClusters;
        /// <summary>
        /// Scratch list holding the survivors of a removal, consumed by BuildSubClusters.
        /// </summary>
        private List<IClusterable> _buffer0;
        /// <summary>
        /// Scratch list used by BuildSubClusters to receive each grid group and by
        /// DissolveSuperCluster to gather the remaining origins.
        /// </summary>
        private List<IClusterable> _buffer1;
        /// <summary>
        /// Set on application quit. It turns Remove into a no-op, so teardown does not regroup
        /// clusters.
        /// </summary>
        private bool _quitting;
        #endregion

        #region Events
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action AllSuperClustersUpdated = () => {};
        #endregion

        #region Methods
        /// <summary>
        /// Joins a0 and a1, which are taken to touch; the flags mark origins, which anchor
        /// superclusters. The cases run from both entities being unclustered, through one being
        /// unclustered, to merging clusters and superclusters.
        /// </summary>
        public void Build(IClusterable a0, bool a0IsOrigin, IClusterable a1, bool a1IsOrigin)
        {
            if (a0 == null || a1 == null)
            {
                // ReSharper disable once RedundantJumpStatement
                return;
            }
            
            Cluster cluster0 = a0.Cluster;
            Cluster cluster1 = a1.Cluster;
            // ReSharper disable once RedundantAssignment
            SuperCluster superCluster0, superCluster1;
            
            // Same cluster: two unclustered entities become a new pair cluster, with a
            // supercluster if either is an origin. If they are already together, nothing changes.
            if (cluster0 == cluster1)
            {
                if (cluster0 == null)
                {
                    Cluster newCluster = _clusters.Add();
                    newCluster.Build(a0, a1);

                    if (a0IsOrigin || a1IsOrigin)
                    {
                        SuperCluster newSuperCluster = _superClusters.Add();
                        newSuperCluster.MainCluster = newCluster;
                        
                        if (a0IsOrigin)
                        {
                            newSuperCluster.Origins.Add(a0);
                        }

                        if (a1IsOrigin)
                        {
                            newSuperCluster.Origins.Add(a1);
                        }
                    }
                }

                return;
            }

            // A lone non-origin joins the other entity's cluster. A lone origin gets its own
            // singleton cluster and supercluster, then falls through to the merge below. cluster1
            // is non-null here, since equal clusters were handled above.
            if (cluster0 == null)
            {
                if (a0IsOrigin)
                {
                    cluster0 = _clusters.Add();
                    cluster0.Add(a0);
                    SuperCluster newSuperCluster = _superClusters.Add();
                    newSuperCluster.MainCluster = cluster0;
                    newSuperCluster.Origins.Add(a0);
                }
                else
                {
                    cluster1.Add(a0);
                    return;
                }
            }

            // Mirrors the a0 case for a1.
            if (cluster1 == null)
            {
                if (a1IsOrigin)
                {
                    cluster1 = _clusters.Add();
                    cluster1.Add(a1);
                    SuperCluster newSuperCluster = _superClusters.Add();
                    newSuperCluster.MainCluster = cluster1;
                    newSuperCluster.Origins.Add(a1);
                }
                else
                {
                    cluster0.Add(a1);
                    return;
                }
            }

            // Only a cluster that is some supercluster's MainCluster is found here, so subclusters
            // count as free.
            superCluster0 = FindSuperCluster(cluster0);
            superCluster1 = FindSuperCluster(cluster1);

            // Two plain clusters: a new main cluster takes both sets of entities and keeps the
            // originals as subclusters, so a later Remove can split them apart. Both originals
            // stay in the pool.
            if (superCluster0 == superCluster1)
            {
                if (superCluster0 != null)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                Cluster newCluster = _clusters.Add();
                newCluster.Build(cluster0.Entities);
                newCluster.AddRange(cluster1.Entities);

                SuperCluster newSuperCluster = _superClusters.Add();
                newSuperCluster.MainCluster = newCluster;
                if (a0IsOrigin)
                {
                    newSuperCluster.Origins.Add(a0);
                }
                if (a1IsOrigin)
                {
                    newSuperCluster.Origins.Add(a1);
                }

                newSuperCluster.AddSubCluster(cluster0);
                newSuperCluster.AddSubCluster(cluster1);
                
                return;
            }

            // One side is plain: its entities join the other side's main cluster, which is what
            // cluster1 is here, and it becomes a subcluster.
            if (superCluster0 == null)
            {
                cluster1.AddRange(cluster0.Entities);
                superCluster1.AddSubCluster(cluster0);
                return;
            }

            if (superCluster1 == null)
            {
                cluster0.AddRange(cluster1.Entities);
                superCluster0.AddSubCluster(cluster1);
                return;
            }
            
            // Two superclusters: the second is folded into the first. Entities are copied before
            // the second main cluster is released, because releasing clears its list and detaches
            // its members.
            superCluster0.MainCluster.AddRange(superCluster1.MainCluster.Entities);
            superCluster0.Origins.AddRange(superCluster1.Origins);
            superCluster0.AddSubClusters(superCluster1);
            _clusters.Remove(superCluster1.MainCluster);
            _superClusters.Remove(superCluster1);
        }
        
        /// <summary>
        /// Detaches clusterable and regroups whatever was joined with it. Returns false when
        /// nothing was clustered, the app is quitting, or a supercluster was dissolved, and true
        /// otherwise.
        /// </summary>
        public bool Remove(IClusterable clusterable)
        {
            Cluster cluster = clusterable.Cluster;
            if (cluster == null || _quitting)
            {
                return false;
            }
            
            SuperCluster superCluster = FindSuperCluster(cluster);
            if (superCluster != null)
            {
                // Losing a sticky origin breaks up the whole supercluster.
                if (clusterable is StickyBlock && superCluster.Origins.Contains(clusterable))
                {
                    DissolveSuperCluster(superCluster, clusterable);
                    return false;
                }
                
                // An entity in no subcluster sits directly in the main cluster, for example an
                // origin that started as a singleton; it is dropped and the supercluster is
                // dissolved. Otherwise only its subcluster is split off and stripped from the main
                // cluster, and the rest of the method works on that subcluster.
                Cluster subCluster = superCluster.FindSubCluster(clusterable);
                if (subCluster == null)
                {
                    cluster.Remove(clusterable);
                    DissolveSuperCluster(superCluster, clusterable);
                    return false;
                }

                superCluster.RemoveSubCluster(subCluster);
                superCluster.MainCluster.Remove(subCluster.Entities);
                cluster = subCluster;
            }

            if (_buffer0.Count > 0)
            {
                _buffer0.Clear();
            }
            
            // Survivors are every member except clusterable; for example, removing B from [A, B,
            // C] leaves [A, C].
            IReadOnlyList<IClusterable> entities = cluster.Entities;
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] != clusterable)
                {
                    _buffer0.Add(entities[i]);
                }
            }
            
            // Releasing the cluster detaches all its members before they are regrouped.
            _clusters.Remove(cluster);
            
            // Fewer than two survivors cannot form a cluster, so a single survivor is left
            // unclustered.
            if (_buffer0.Count < 2)
            {
                if (_buffer0.Count > 0)
                {
                    _buffer0.Clear();
                }
                
                return true;
            }
            
            BuildSubClusters();

            // Each origin then probes its neighbours, so regrouped clusters that touch it rejoin
            // the supercluster.
            if (superCluster != null)
            {
                for (int i = 0; i < superCluster.Origins.Count; i++)
                {
                    IClusterable origin = superCluster.Origins[i];
                    UpdateSuperCluster(origin, origin.Cell.Up);
                    UpdateSuperCluster(origin, origin.Cell.Down);
                    UpdateSuperCluster(origin, origin.Cell.Right);
                    UpdateSuperCluster(origin, origin.Cell.Left);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Re-probes the neighbours of every origin in every supercluster, then raises
        /// AllSuperClustersUpdated.
        /// </summary>
        public void UpdateAllSuperCluster()
        {
            if (_superClusters.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < _superClusters.Count; i++)
            {
                int count = _superClusters.Count;
                SuperCluster superCluster = _superClusters.AtIndex(i);
                for (int j = 0; j < superCluster.Origins.Count; j++)
                {
                    IClusterable origin = superCluster.Origins[j];
                    UpdateSuperCluster(origin, origin.Cell.Up);
                    UpdateSuperCluster(origin, origin.Cell.Down);
                    UpdateSuperCluster(origin, origin.Cell.Right);
                    UpdateSuperCluster(origin, origin.Cell.Left);
                }

                // A merge moves the last supercluster into the freed slot, which may be one already
                // visited, so the check starts over.
                if (_superClusters.Count < count)
                {
                    i = -1;
                }
            }

            AllSuperClustersUpdated();
        }
        
        /// <summary>
        /// Clearing both pools detaches the members of every pooled cluster.
        /// </summary>
        public void Clear()
        {
            _clusters.Clear();
            _superClusters.Clear();
        }

        /// <summary>
        /// Reuses the caller's snapshot when it is a ClusterManagerSnapshot; otherwise a new one is
        /// made and handed back through the ref parameter.
        /// </summary>
        public void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            if (!(snapshot is ClusterManagerSnapshot value))
            {
                snapshot = value = new ClusterManagerSnapshot();
            }
            
            value.Create(this);
        }
        #endregion

        #region Unity Event Functions
        /// <summary>
        /// True when the frame already holds a different ClusterManager.
        /// </summary>
        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.ClusterManager != null 
                   && frame.ClusterManager != this;
        }
        
        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        /// <summary>
        /// Pools and buffers are allocated here, so the other methods depend on Start having run.
        /// </summary>
        private void Start()
        {
            _clusters = new ArrayCollection<Cluster, IClusterable>(ClustersCount);
            _superClusters = new ArrayCollection<SuperCluster, SuperClusterState>(SuperClustersCount);
            _buffer0 = new List<IClusterable>(Cluster.BufferCapacity);
            _buffer1 = new List<IClusterable>(Cluster.BufferCapacity);
            
            PuzzleManager puzzleManager = GameplayFrame.PuzzleManager;
            puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            puzzleManager.PuzzleUnloaded += PuzzleManagerOnPuzzleUnloaded;
        }

        #endregion

        #region Service Methods
        private void PuzzleManagerOnPuzzleUnloaded()
        {
            _clusters.Clear();
            _superClusters.Clear();
            _gridAccessor = null;
        }

        /// <summary>
        /// Seeds one cluster for each clusterable occupant that has a nonzero ClusterId and is not
        /// yet in a cluster. Cluster.Build grows each seed through the grid, so occupants already
        /// pulled into an earlier cluster fail the Cluster check and are skipped. Superclusters are
        /// built afterwards, once the plain clusters exist.
        /// </summary>
        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            _gridAccessor = puzzle;

            IReadOnlyList<ICellOccupant> occupants = puzzle.CellOccupants;
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < occupants.Count; i++)
            {
                if (!(occupants[i] is IClusterable clusterable) 
                    || clusterable.ClusterId == 0 
                    || clusterable.Cluster != null)
                {
                    continue;
                }
                
                _clusters.Add().Build(clusterable);
            }
            
            TryToBuildSuperClusters(occupants);
        }

        /// <summary>
        /// Only sticky blocks whose GameObject is active in the hierarchy are asked to build.
        /// </summary>
        private void TryToBuildSuperClusters(IReadOnlyList<ICellOccupant> occupants)
        {
            for (int i = 0; i < occupants.Count; i++)
            {
                if (occupants[i] is StickyBlock stickyBlock && stickyBlock.gameObject.activeInHierarchy)
                {
                    stickyBlock.TryToBuild();
                }
            }
        }
        
        /// <summary>
        /// Splits the survivors in _buffer0 into connected groups through the grid. Each pass
        /// starts from the first survivor; groups of two or more become new clusters, and single
        /// entities stay unclustered.
        /// </summary>
        private void BuildSubClusters()
        {
            if (_gridAccessor == null)
            {
                return;
            }

            // retry caps the number of passes at the starting survivor count, so the loop ends
            // even when _buffer0 does not shrink.
            int retry = _buffer0.Count;
            while (_buffer0.Count > 0 && retry > 0)
            {
                IClusterable entity = _buffer0[0];
                // When this fails, the survivor is left on its own and its pass is used up, so the
                // loop moves on to the next one.
                if (!_gridAccessor.CreateCluster(entity, _buffer0, _buffer1) || _buffer1.Count == 0)
                {
                    _buffer0.Remove(entity);
                    retry--;
                    continue;
                }

                if (_buffer1.Count > 1)
                {
                    _clusters.Add().Build(_buffer1);
                }

                _buffer1.Clear();
                retry--;
            }
        }

        /// <summary>
        /// Joins a neighbouring clusterable to the origin's group unless the cell is empty or
        /// already in the same cluster. The neighbour counts as an origin only if it is a sticky
        /// block.
        /// </summary>
        private void UpdateSuperCluster(IClusterable origin, Cell neighbor)
        {
            if (!(neighbor?.Occupant is IClusterable clusterable) || origin.Cluster == clusterable.Cluster)
            {
                return;
            }

            Build(origin, true, clusterable, clusterable is StickyBlock);
        }

        /// <summary>
        /// Breaks a supercluster apart: subclusters get their members back, the main cluster and
        /// the supercluster return to their pools, and the other origins try to rebuild.
        /// </summary>
        private void DissolveSuperCluster(SuperCluster superCluster, IClusterable clusterBreakingOrigin)
        {
            if (_buffer1.Count > 0)
            {
                _buffer1.Clear();
            }

            // The breaking origin is left out so that it does not rebuild.
            for (int i = 0; i < superCluster.Origins.Count; i++)
            {
                if (superCluster.Origins[i] != clusterBreakingOrigin)
                {
                    _buffer1.Add(superCluster.Origins[i]);
                }
            }
            
            // Members are pointed back at their subclusters before the main cluster's release
            // detaches them from it.
            superCluster.ReAddSubClusterEntities();
            _clusters.Remove(superCluster.MainCluster);
            _superClusters.Remove(superCluster);

            if (_buffer1.Count == 0)
            {
                // ReSharper disable once RedundantJumpStatement
                return;
            }

            TryToBuildSuperClusters(_buffer1);
            _buffer1.Clear();
        }

        /// <summary>
        /// Matches only MainCluster, so passing a subcluster returns null.
        /// </summary>
        private SuperCluster FindSuperCluster(Cluster cluster)
        {
            if (cluster == null)
            {
                return null;
            }

            for (int i = 0; i < _superClusters.Count; i++)
            {
                SuperCluster superCluster = _superClusters.AtIndex(i);
                if (superCluster.MainCluster == cluster)
                {
                    return superCluster;
                }
            }

            return null;
        }
        #endregion
    }
}
