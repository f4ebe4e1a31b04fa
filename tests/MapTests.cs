using System;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Pool;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MapTests : EngineTest
    {
        /// <summary>
        /// A map of areas, each locked by the given puzzle, with a padlock on its locked state at
        /// x = 10 times its index; and the shared padlock animation, whose clip ends on its event.
        /// </summary>
        private static PuzzleMapModel LayOutMap(params long[] lockedBy)
        {
            return Lay(() =>
            {
                GameObject animation = GameScenes.Make("Padlock Animation");
                GameObject clip = GameScenes.Make("Padlock Clip", animation, 0f, 0f, false);
                // The clip is 0.5 s long and ends on AnimationFinished, which signals the unlock
                // animation.
                clip.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(GameScenes.Clip("padlock_unlock", 0.5f, "AnimationFinished"));
                animation.AddComponent<PadlockUnlockAnimation>().Set("_animation", clip.AddComponent<PadlockUnlockAnimationEventHandler>());

                GameObject map = GameScenes.Make("Map");
                var areas = new object[lockedBy.Length];
                for (int i = 0; i < lockedBy.Length; i++)
                {
                    GameObject locked = GameScenes.Make("Locked " + i, map);
                    locked.AddComponent<AreaUnlockAnimation>();
                    // Padlock i sits at (10 * i, 1), where the clip is expected to jump to.
                    GameObject padlock = GameScenes.Make("Padlock " + i, locked, 10f * i, 1f);
                    padlock.AddComponent<PadlockUnlockAnimationHandler>()
                        .Set("_padlockShackle", GameScenes.MakeSprite("Shackle", padlock))
                        .Set("_padlockBody", GameScenes.MakeSprite("Body", padlock));
                    // Anonymous objects are turned into the serialized Area entries by field name.
                    areas[i] = new { LockedById = lockedBy[i], LockedState = locked, UnlockedState = GameScenes.Make("Unlocked " + i, map) };
                }

                return map.AddComponent<PuzzleMapModel>().Set("_areas", Serialized.ArrayOf(typeof(PuzzleMapModel), "Area", areas));
            });
        }

        private static bool Active(Component root, string name) => Child<Transform>(root, name).gameObject.activeSelf;

        [Fact]
        public void InitShowsEachAreaLockedOrUnlockedAndResetsTheUnlockAnimations()
        {
            PuzzleMapModel map = LayOutMap(1, 2);
            // Hidden first, so Init without the reset flag leaves it hidden and Init with the flag
            // shows it again.
            Child<SpriteRenderer>(map, "Body").gameObject.SetActive(false);

            // Puzzle 1 solved: area 0 shows unlocked, while area 1, locked by 2, stays locked.
            map.Init(new PuzzleMap(new[] { 1L }));
            Assert.Equal((false, true, true, false), (Active(map, "Locked 0"), Active(map, "Unlocked 0"), Active(map, "Locked 1"), Active(map, "Unlocked 1")));
            Assert.False(Active(map, "Body"));

            map.Init(new PuzzleMap(new long[0]), true);
            Assert.True(Active(map, "Body"));
        }

        [Fact]
        public void UnlockPlaysTheAreasOfThePuzzleOneAfterAnotherThenCallsBack()
        {
            PuzzleMapModel map = LayOutMap(7, 7, 8);
            map.Init(new PuzzleMap(new long[0]));
            bool? hasAreas = null;
            bool done = false;

            // Areas 0 and 1 are both locked by 7. Area 2, locked by 8, must stay locked.
            map.Unlock(7, has => hasAreas = has, () => done = true);
            Assert.True(hasAreas);
            // Just past the 0.5 s clip, the first padlock has played.
            EngineHost.RunSeconds(0.55f);
            Transform clip = Child<Transform>(PadlockUnlockAnimation.Instance, "Padlock Clip");
            Assert.True(clip.gameObject.activeSelf);
            Assert.Equal(new Vector3(0f, 1f, 0f), clip.position);
            Assert.False(Active(map, "Body"));

            // The unlocked state shows before the locked state hides.
            Until(() => Active(map, "Unlocked 0"));
            Assert.True(Active(map, "Locked 0"));
            Until(() => !Active(map, "Locked 0"));
            Until(() => clip.gameObject.activeSelf);
            Assert.Equal(new Vector3(10f, 1f, 0f), clip.position);
            Until(() => done);
            Assert.Equal((false, true, true), (Active(map, "Locked 1"), Active(map, "Unlocked 1"), Active(map, "Locked 2")));

            // A puzzle with no areas reports false, and the completion callback runs at once,
            // setting done back to false.
            map.Unlock(9, has => hasAreas = has, () => done = false);
            Assert.Equal((false, false), (hasAreas, done));
        }

        [Fact]
        public void TheTileDissolvePlaysItsPhasesSoundAndStarsThenGoesBackToItsPool()
        {
            ParticleSystem stars = Lay(() =>
            {
                GameObject sounds = GameScenes.Make("Sounds");
                var combined = GameScenes.Make("PuzzleTilesCombined", sounds).AddComponent<SoundEffect>();
                combined.GetComponent<AudioSource>().clip = new AudioClip();
                sounds.AddComponent<SoundManager>().Set("_listedSoundEffects", new[] { combined });
                GameObject effects = GameScenes.Make("Effects");
                return effects.AddComponent<EffectsCollection>().Set("_starParticleEffect", GameScenes.Make("Stars", effects).AddComponent<ParticleSystem>()).GetComponentsInChildren<ParticleSystem>()[0];
            });
            Func<PuzzleTileDissolveAnimation> layOutDissolve = () => Lay(() =>
            {
                GameObject root = GameScenes.Make("Dissolve", active: false);
                // Every piece shares one name, so Child finds the first of each.
                GameObject[] Pieces(string name, int count) => Array.ConvertAll(new int[count], _ => GameScenes.Make(name, root));
                return root.AddComponent<PuzzleTileDissolveAnimation>()
                    .Set("_colored", Pieces("Colored", 3)).Set("_white", Pieces("White", 2)).Set("_whiteCircle", GameScenes.Make("Circle", root))
                    .Set("_mainColor", new Color(1f, 0f, 0f)).Set("_scaleProgress", AnimationCurve.Linear(0f, 0f, 1f, 1f)).Set("_firstElementStopY", 1f)
                    .Set("_phaseOneDuration", 0.2f).Set("_phaseTwoDuration", 0.1f).Set("_phaseThreeDuration", 0.1f);
            });
            var pool = new ComponentPool<PuzzleTileDissolveAnimation>(storable =>
            {
                PuzzleTileDissolveAnimation created = layOutDissolve();
                created.gameObject.SetActive(true);
                // Init with the pool's storable is what lets the animation return to this pool
                // when done.
                created.Init(storable);
                return created;
            });
            PuzzleTileDissolveAnimation dissolve = pool.Take();
            bool done = false;

            // The stars end at (5, 6), one unit above the start, matching _firstElementStopY.
            dissolve.Play(new Vector3(5f, 5f, 0f), () => done = true);
            Until(() => Active(dissolve, "White"));
            Assert.False(Active(dissolve, "Colored"));
            Assert.Equal(new Vector3(0.5f, 1.5f, 1f), Child<Transform>(dissolve, "White").localScale);
            Until(() => Active(dissolve, "Circle"));
            // Index 0 is the manager's own source, index 1 the PuzzleTilesCombined effect.
            Assert.True(SoundManager.Instance.GetComponentsInChildren<AudioSource>()[1].isPlaying);
            Until(() => done);

            Assert.Equal((true, new Vector3(5f, 6f, 0f)), (stars.isPlaying, stars.transform.position));
            Near(new Color(1f, 0f, 0f), stars.main.startColor);
            Assert.False(dissolve.gameObject.activeSelf);
            // Taking again returns the same instance, so it went back to the pool.
            Assert.Same(dissolve, pool.Take());

            PuzzleTileDissolveAnimation unpooled = layOutDissolve();
            unpooled.gameObject.SetActive(true);
            // Without the pool it still switches itself off once its 0.4 s of phases have passed.
            EngineHost.RunSeconds(0.5f);
            Assert.False(unpooled.gameObject.activeSelf);
        }

        [Fact]
        public void JarsPickTheirVariantFromTheirPlaceAndIceBlocksWrapTheirColours()
        {
            // Only variant 1 is green, so the colour shows which variant the jar at (3, 4) picked.
            var variants = Serialized.ArrayOf(typeof(JarModel), "Variant", new { TopColor = new Color(0f, 0f, 0f) }, new { TopColor = new Color(0f, 1f, 0f) }, new { TopColor = new Color(0f, 0f, 0f) }, new { TopColor = new Color(0f, 0f, 0f) });
            JarModel jar = Lay(() =>
            {
                GameObject root = GameScenes.Make("Jar", null, 3f, 4f);
                return root.AddComponent<JarModel>().Set("Top", GameScenes.MakeSprite("Top", root)).Set("Bottom", GameScenes.MakeSprite("Bottom", root)).Set("_variants", variants);
            });
            Near(new Color(0f, 1f, 0f), jar.Top.color);

            var colors = new[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0f, 1f) };
            // Index 7 wraps over 3 colours: 7 mod 3 = 1.
            Near(colors[1], ScriptableObject.CreateInstance<IceBlockModelSetup>().Set("_colors", colors).GetColor(7));
            // With no colours set, magenta comes back.
            Near(new Color(1f, 0f, 1f), ScriptableObject.CreateInstance<IceBlockModelSetup>().GetColor(7));
        }
    }
}
