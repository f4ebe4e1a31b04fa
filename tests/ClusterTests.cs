using System.Collections.Generic;
using System.Linq;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Models;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ClusterTests : EngineTest
    {
        private GameplayFrame _frame;

        /// <summary>
        /// Lays out a battle (rows as in GameScenes.LayOutPuzzle) and runs until its puzzle is
        /// Ready.
        /// </summary>
        private void Battle(params string[] rows)
        {
            _frame = Lay(() => GameScenes.LayOutGameplayFrame(rows));
            Until(() => _frame.PuzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Ready);
        }

        /// <summary>
        /// Includes inactive blocks, so a block switched off can still be found. Single throws if
        /// the "(x, y)" suffix matches no block or several.
        /// </summary>
        private ClusterableBlock Block(int x, int y) => _frame.GetComponentsInChildren<ClusterableBlock>(true).Single(b => b.name.EndsWith($"({x}, {y})"));

        private void AssertGroups(params string[] groups)
        {
            // Every member of a cluster yields the same sorted string, so Distinct below leaves
            // one entry per cluster. An unclustered block stands alone under its own name.
            string Group(ClusterableBlock block) => block.Cluster == null ? block.name : string.Join(" ", block.Cluster.Entities.Select(e => ((Component)e).name).OrderBy(n => n));
            // Inactive blocks are left out, so a block that has left play appears in no group.
            var actual = _frame.GetComponentsInChildren<ClusterableBlock>().Select(Group).Distinct().OrderBy(g => g);
            // Both sides are sorted, so the groups may be listed in any order.
            Assert.Equal(groups.OrderBy(g => g), actual);
        }

        [Fact]
        public void LoadingGroupsTouchingBlocksOfTheSameClusterId()
        {
            // Rows run top first: "AAB" is y = 1 and "A0B" is y = 0. The lone 0 block forms no
            // cluster.
            Battle("AAB", "A0B");

            AssertGroups("A (0, 0) A (0, 1) A (1, 1)", "B (2, 0) B (2, 1)", "0 (1, 0)");
        }

        [Fact]
        public void StickyBlocksJoinTheirNeighboursOnLoadAndAfterMoves()
        {
            // S glues A and B into one supercluster. C touches only B, not S, so it stays out.
            Battle("ASB", "..C");
            AssertGroups("A (0, 1) B (2, 1) S (1, 1)", "C (2, 0)");

            // The block moves one cell left, under the sticky block.
            ClusterableBlock c = Block(2, 0);
            // The source cell, the target cell and the block's own Cell must all change for the
            // grid and the block to agree.
            Cell to = c.Cell.Left;
            c.Cell.Occupant = null;
            to.Occupant = c;
            c.Cell = to;
            int updates = 0;
            _frame.ClusterManager.AllSuperClustersUpdated += () => updates++;
            _frame.ClusterManager.UpdateAllSuperCluster();

            // One update call raises the event exactly once.
            Assert.Equal(1, updates);
            AssertGroups("A (0, 1) B (2, 1) C (2, 0) S (1, 1)");
        }

        [Fact]
        public void ABlockLeavingPlaySplitsWhatIsLeftIntoTheGroupsThatStillTouch()
        {
            Battle("AAAA");

            Block(1, 0).gameObject.SetActive(false);

            Assert.Null(Block(1, 0).Cell.Occupant);
            // A block left alone holds no cluster at all.
            Assert.Null(Block(0, 0).Cluster);
            AssertGroups("A (0, 0)", "A (2, 0) A (3, 0)");
        }

        [Fact]
        public void TwoSuperclustersMergeAndRemovingAnOriginLetsTheOtherOriginsRebuild()
        {
            Battle("ASBSC");
            AssertGroups("A (0, 0) B (2, 0) C (4, 0) S (1, 0) S (3, 0)");

            // Removing the S between A and B leaves A alone. The other sticky block rebuilds B, S
            // and C.
            Block(1, 0).gameObject.SetActive(false);

            AssertGroups("A (0, 0)", "B (2, 0) C (4, 0) S (3, 0)");
        }

        [Fact]
        public void UndoRestoresTheClustersAndSuperclustersAsSaved()
        {
            Battle("AASB", "A...");
            PuzzleManager puzzleManager = _frame.PuzzleManager;
            // Saved before the removal, so restoring has something to undo.
            IReadOnlyList<IEntityStateSnapshot> saved = puzzleManager.SaveEntityState();

            // Removing the sticky block leaves it as a group of its own, while still in play.
            _frame.ClusterManager.Remove(Block(2, 1));
            AssertGroups("A (0, 0) A (0, 1) A (1, 1)", "B (3, 1)", "S (2, 1)");
            puzzleManager.RestoreEntityState(saved);

            AssertGroups("A (0, 0) A (0, 1) A (1, 1) B (3, 1) S (2, 1)");
            // The supercluster is back: its origin leaving breaks it up again.
            Block(2, 1).gameObject.SetActive(false);
            AssertGroups("A (0, 0) A (0, 1) A (1, 1)", "B (3, 1)");
        }

        [Fact]
        public void APuzzleLoadedWithASavedStateRestoresItWhileLoading()
        {
            Battle("AAA");
            PuzzleManager puzzleManager = _frame.PuzzleManager;
            // Removed before saving, so the restored grouping differs from what a fresh load of
            // "AAA" gives.
            _frame.ClusterManager.Remove(Block(0, 0));
            IReadOnlyList<IEntityStateSnapshot> saved = puzzleManager.SaveEntityState();
            var restoredWhile = new List<PuzzleManager.PuzzlePlayableState>();
            puzzleManager.EntityStateRestored += _ => restoredWhile.Add(puzzleManager.PlayableState);

            puzzleManager.Load(_frame.GetComponentsInChildren<Puzzle>().Single(), saved);

            // The restore happens once, while still Loading. The held state is then cleared.
            Assert.Equal(new[] { PuzzleManager.PuzzlePlayableState.Loading }, restoredWhile);
            Assert.Null(puzzleManager.EntityState);
            AssertGroups("A (0, 0)", "A (1, 0) A (2, 0)");
        }

        [Fact]
        public void AClusterSelectsItsEdgeAndItsMembersAndSplitsThemOff()
        {
            Battle("AA", "AA");
            Cluster cluster = Block(0, 0).Cluster;

            // In a 2x2 cluster, stepping right yields the right-hand column: (1, 0) and (1, 1).
            List<Cell> edge = cluster.SelectNextCells(cell => cell.Right);
            var selection = new List<ClusterableBlock>();
            cluster.SelectClusteredByType(Block(0, 0), selection);

            Assert.Equal(new[] { "A (1, 0)", "A (1, 1)" }, edge.Select(cell => ((Component)cell.Occupant).name).OrderBy(n => n));
            Assert.Equal(4, selection.Count);
            // True as long as Entities[0] is in the list. Entities[1] alone is not enough.
            Assert.True(cluster.DoesContainInitialElement(new IClusterable[] { Block(1, 1), cluster.Entities[0] }));
            Assert.False(cluster.DoesContainInitialElement(new IClusterable[] { cluster.Entities[1] }));

            cluster.SplitOff(new IClusterable[] { Block(1, 1) });

            Assert.Null(Block(1, 1).Cluster);
            Assert.Equal(3, cluster.EntitiesCount);
        }

        [Fact]
        public void AddingListsABlockOnceAndRemovingTheFirstBlockDissolvesTheCluster()
        {
            Battle("AAB", "..B");
            Cluster a = Block(0, 1).Cluster;

            a.Add(Block(2, 0));
            // A second Add of the same block changes nothing: the count is 2 As plus B (2, 0), so
            // 3.
            a.Add(Block(2, 0));
            var occupants = new List<ICellOccupant> { Block(2, 0) };
            a.AddTo(occupants);

            Assert.Same(a, Block(2, 0).Cluster);
            Assert.Equal(3, a.EntitiesCount);
            Assert.Equal(2, Block(2, 1).Cluster.EntitiesCount);
            // AddTo does not list (2, 0) twice.
            Assert.Equal(3, occupants.Count);

            a.Remove(a.Entities[1]);
            Assert.Equal(2, a.EntitiesCount);
            // Removing the first entity dissolves the whole cluster, detaching every member.
            a.Remove(a.Entities[0]);
            Assert.Equal(0, a.EntitiesCount);
            Assert.Null(Block(0, 1).Cluster);
            Assert.Null(Block(2, 0).Cluster);
        }

        [Fact]
        public void TheClusterPoolReusesAFreedClusterWithoutTouchingTheLiveOnes()
        {
            Battle("0000000000");
            ClusterManager clusterManager = _frame.ClusterManager;
            for (int x = 0; x < 8; x += 2)
            {
                clusterManager.Build(Block(x, 0), false, Block(x + 1, 0), false);
            }

            // Frees the first pair's cluster, leaving (1, 0) alone. The next Build must reuse the
            // freed cluster without disturbing the three live pairs.
            clusterManager.Remove(Block(0, 0));
            clusterManager.Build(Block(8, 0), false, Block(9, 0), false);

            AssertGroups("0 (0, 0)", "0 (1, 0)", "0 (2, 0) 0 (3, 0)", "0 (4, 0) 0 (5, 0)", "0 (6, 0) 0 (7, 0)", "0 (8, 0) 0 (9, 0)");
        }

        [Fact]
        public void ClustersLetGoOfTheirBlocksOnUnloadAndStopRegrowingOnQuit()
        {
            Battle("AA", "BB");
            _frame.PuzzleManager.Unload();
            Assert.Null(Block(0, 1).Cluster);

            _frame.PuzzleManager.Load(_frame.GetComponentsInChildren<Puzzle>().Single());
            Cluster cluster = Block(0, 0).Cluster;
            // Blocks go out of play on Quit, yet the cluster still lists both.
            EngineHost.Quit();

            // Blocks left play while quitting, yet no removal regrouped anything.
            Assert.Equal(2, cluster.EntitiesCount);
            cluster.Remove(cluster.Entities[1]);
            Assert.Equal(0, cluster.EntitiesCount);
        }

        [Fact]
        public void ModelsSortByTheirCellWhileStillAndMoving()
        {
            Battle("A", "A");
            var model = Block(0, 1).GetComponentsInChildren<ModelLayerSorting>().Single().GetComponent<SpriteRenderer>();
            Frames(2);
            // At rest in its cell, the upper block sorts at -20.
            Assert.Equal(-20, model.sortingOrder);

            Block(0, 1).transform.position = new Vector3(0f, 0.5f, 0f);
            Frames(1);
            // For the one frame it is moved to y = 0.5, the order reads 80. On the next frame it
            // is back to -20.
            Assert.Equal(80, model.sortingOrder);
            Frames(1);
            Assert.Equal(-20, model.sortingOrder);

            var reference = Block(0, 0).GetComponentsInChildren<SpriteRenderer>().Single();
            // Given a reference renderer, the order follows it plus the offset, ignoring the cell.
            model.GetComponent<ModelLayerSorting>().Set("_sortingOrderRef", reference).Set("_sortingOrderOffset", 3);
            Frames(1);
            Assert.Equal(reference.sortingOrder + 3, model.sortingOrder);
        }

        [Fact]
        public void ModelsWithSeveralRenderersSortEachByItsOwnAuthoredOrder()
        {
            Battle("A");
            GameObject model = Lay(() =>
            {
                GameObject root = GameScenes.Make("Model", Block(0, 0).gameObject);
                GameScenes.MakeSprite("Back", root);
                GameScenes.MakeSprite("Front", root).sortingOrder = 5;
                root.AddComponent<MultipleModelLayerSorting>().Set("_setup", ScriptableObject.CreateInstance<DecoGrassTileSetup>());
                return root;
            });

            // Each renderer keeps its authored order on top of the same base: 0 gives 80 and 5
            // gives 85.
            Assert.Equal(new[] { 80, 85 }, model.GetComponentsInChildren<SpriteRenderer>().Select(r => r.sortingOrder));
        }
    }
}
