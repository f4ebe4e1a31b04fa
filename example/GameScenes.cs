/*
 * Builds every scene in code. Register ties a layout method to each scene's build index. Each
 * layout makes objects with Make and MakeSprite, then fills its components' serialized fields
 * through chains of Set calls, each naming a field by string. The loading screen gets its whole
 * object tree, the map gets only a camera, and the battle gets a gameplay frame and the mentor.
 * LayOutGameplayFrame, LayOutPuzzle and LayOutMentor are public so other layouts can reuse them.
 * Puzzle rows are written as text and become blocks whose cluster ids come from their letters.
 */
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The content of the build's scenes, laid out as the scene files would hold it, with blank
    /// placeholder art and placeholder clips.
    /// </summary>
    public static class GameScenes
    {
        /// <summary>
        /// Registers each layout under its Scenes build index, so loading index 2 runs
        /// LayOutBattle. Program calls this before it loads the first scene.
        /// </summary>
        public static void Register()
        {
            // A scene takes two seconds to load at 60 frames a second.
            SceneManager.LoadFrames = 120;
            EngineHost.AddScene((int)Scenes.LoadingScreen, LayOutLoadingScreen);
            EngineHost.AddScene((int)Scenes.MainMap, LayOutMainMap);
            EngineHost.AddScene((int)Scenes.Battle, LayOutBattle);
        }

        /// <summary>
        /// Passing false to SetParent keeps local values, so x and y are relative to the parent.
        /// With a null parent, parent?.transform passes null and the object stays at the root. An
        /// object made inactive here also hides its children.
        /// </summary>
        public static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f, bool active = true)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent?.transform, false);
            gameObject.transform.localPosition = new Vector3(x, y, 0f);
            gameObject.SetActive(active);
            return gameObject;
        }

        /// <summary>
        /// Each sprite gets its own blank texture. The renderer is returned, not the object, which
        /// is why call sites use .transform and .gameObject.
        /// </summary>
        public static SpriteRenderer MakeSprite(string name, GameObject parent, float x = 0f, float y = 0f, bool active = true)
        {
            var renderer = Make(name, parent, x, y, active).AddComponent<SpriteRenderer>();
            renderer.sprite = new Sprite { name = name, texture = new Texture() };
            return renderer;
        }

        /// <summary>
        /// With an event function, the clip calls that method by name when playback reaches time =
        /// length. For example, Clip("mentor_appear_tutorial", 1f, "AppearAnimationFinished") fires
        /// after one second. Without one, the clip has no events.
        /// </summary>
        public static AnimationClip Clip(string name, float length, string eventFunction = null)
        {
            var clip = new AnimationClip { name = name, length = length };
            if (eventFunction != null)
            {
                clip.AddEvent(new AnimationEvent { time = length, functionName = eventFunction });
            }

            return clip;
        }

        /// <summary>
        /// Every object that LoadingScreen drives is created here and handed over in the final Set
        /// chain. The strings there name LoadingScreen's serialized fields.
        /// </summary>
        private static void LayOutLoadingScreen()
        {
            GameObject cameraObject = Make("Loading Camera");
            cameraObject.AddComponent<Camera>();

            GameObject root = Make("Loading Screen");
            var setup = ScriptableObject.CreateInstance<BackgroundPatternSetup>()
                .Set("_sprite", new Sprite { name = "Pattern", texture = new Texture() });

            GameObject stars = Make("Stars", root);
            // The spread-out container starts inactive and gets the same eight star names, so star
            // i exists once in each container.
            GameObject spreadOut = Make("Stars Spread Out", root, active: false);
            for (int i = 0; i < 8; i++)
            {
                MakeSprite("Star " + i, stars);
                MakeSprite("Star " + i, spreadOut);
            }

            GameObject lightRoot = Make("Light", root);
            // Six rays are made under the light root and passed as one array, so this length fixes
            // their count.
            var rays = new Transform[6];
            for (int i = 0; i < rays.Length; i++)
            {
                rays[i] = MakeSprite("Ray " + i, lightRoot).transform;
            }

            // Starts inactive, with its dot, ring and two sparkles as children.
            GameObject charge = Make("Charge Effect", root, active: false);
            charge.AddComponent<ChargeEffect>()
                .Set("_dot", MakeSprite("Dot", charge).transform)
                .Set("_ring", MakeSprite("Ring", charge).transform)
                .Set("_sparkles", new[] { MakeSprite("Sparkle 0", charge).gameObject, MakeSprite("Sparkle 1", charge).gameObject });

            GameObject theme = Make("Theme", root);
            // The clip is set on this AudioSource before LoadingScreenTheme is added in the chain
            // below; that component requires an AudioSource and plays it looping when enabled.
            theme.AddComponent<AudioSource>().clip = new AudioClip { name = "Loading Theme" };

            root.AddComponent<LoadingScreen>()
                .Set("_camera", cameraObject.GetComponent<Camera>())
                .Set("_fitToCameraFrame", true)
                .Set("_background", MakeSprite("Background", root))
                .Set("_setup", setup)
                .Set("_starsContainer", stars.transform)
                .Set("_starsSpreadOutContainer", spreadOut.transform)
                .Set("_circleBlend", Make("Circle Blend", root, active: false).AddComponent<CircleBlend>())
                .Set("_lightRoot", lightRoot.transform)
                .Set("_lightSource", MakeSprite("Light Source", lightRoot))
                .Set("_lightRays", rays)
                .Set("_lightRing", MakeSprite("Light Ring", lightRoot, active: false))
                .Set("_glare", Make("Glare", root, active: false))
                .Set("_chargeEffect", charge.GetComponent<ChargeEffect>())
                .Set("_theme", theme.AddComponent<LoadingScreenTheme>())
                .Set("_blendToMapPreludeSoundEffect", SoundEffect("Blend To Map Prelude", root))
                .Set("_blendToMapConcludeSoundEffect", SoundEffect("Blend To Map Conclude", root))
                .Set("_firstLevelAppearSoundEffect", SoundEffect("First Level Appear", root))
                .Set("_firstLevelMusicTheme", ScriptableObject.CreateInstance<MusicTheme>().Set("_clip", new AudioClip { name = "First Level Music" }))
                .Set("_initFirstLevelLoadSoundEffect", new AudioClip { name = "Init First Level Load" })
                .Set("_firstLevelLoadSoundEffect", new AudioClip { name = "First Level Load" })
                .Set("_splashImage", Make("Splash", root, active: false).AddComponent<SplashImage>());
        }

        /// <summary>
        /// SoundEffect's RequireComponent adds an AudioSource along with it, which is why
        /// GetComponent finds one here. The clip takes the effect's name.
        /// </summary>
        private static SoundEffect SoundEffect(string name, GameObject parent)
        {
            var soundEffect = Make(name, parent).AddComponent<SoundEffect>();
            soundEffect.GetComponent<AudioSource>().clip = new AudioClip { name = name };
            return soundEffect;
        }

        private static void LayOutMainMap()
        {
            // The map camera sits at (4, 2) at the root, tagged MainCamera.
            GameObject cameraObject = Make("Map Camera", null, 4f, 2f);
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<CameraDirector>();
        }

        /// <summary>
        /// The first level: a sticky block (S) between the A and C blocks, a B pair and a free
        /// block (0).
        /// </summary>
        private static void LayOutBattle()
        {
            GameObject cameraObject = Make("Battle Camera");
            cameraObject.tag = "MainCamera";
            // An orthographic size of 3 shows six units vertically, enough for the puzzle rows at
            // y 0 to 2.
            cameraObject.AddComponent<Camera>().orthographicSize = 3f;

            // Three rows of four cells; LayOutPuzzle explains the symbols.
            LayOutGameplayFrame("AA.B", ".S.B", "CCC0");

            // 0.5 becomes the mentor's _isReadyDelay.
            LayOutMentor(0.5f);
        }

        /// <summary>
        /// The mentor: its animated body, eyes kept upright and a hovering halo.
        /// </summary>
        public static MentorModel LayOutMentor(float isReadyDelay)
        {
            // The mentor sits at (1, -1). The animator, eyes and halo live on the body child,
            // while MentorModel sits on the mentor object itself.
            GameObject mentor = Make("Mentor", null, 1f, -1f);
            GameObject body = Make("Mentor Body", mentor);
            // Animation events call the named method on the animator's own object, the body, which
            // is where MentorAnimationHandler is added below.
            body.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(
                Clip("mentor_hidden", 0f),
                Clip("mentor_appear_loading_screen", 1f, "AppearAnimationFinished"),
                Clip("mentor_appear_tutorial", 1f, "AppearAnimationFinished"),
                Clip("mentor_disappear_tutorial", 1f, "DisappearAnimationFinished"),
                Clip("mentor_move_to_tutorial_pos", 0.5f, "MoveToTutorialPositionFinished"));
            Make("Mentor Eyes", body).AddComponent<CompensateOrientationOverTime>();
            Make("Mentor Halo", body).AddComponent<MentorHoverBehaviour>();
            return mentor.AddComponent<MentorModel>()
                .Set("_isReadyDelay", isReadyDelay)
                .Set("_mentorAnimationHandler", body.AddComponent<MentorAnimationHandler>());
        }

        /// <summary>
        /// The battle's root with its managers and the puzzle that its PuzzleManager loads.
        /// </summary>
        public static GameplayFrame LayOutGameplayFrame(params string[] rows)
        {
            GameObject frame = Make("Gameplay Frame");
            // The puzzle's blocks are laid out before PuzzleManager is added, and its _puzzle
            // points at the Puzzle component on this child.
            GameObject puzzle = Make("Puzzle", frame);
            LayOutPuzzle(puzzle, rows);
            frame.AddComponent<PuzzleManager>().Set("_puzzle", puzzle.AddComponent<Puzzle>());
            frame.AddComponent<ClusterManager>();
            frame.AddComponent<BeatBasedActionManager>();
            frame.AddComponent<PlayerInput>();
            // The managers above are GlobalBehaviours, which look for this frame through
            // GetComponentInParent.
            return frame.AddComponent<GameplayFrame>();
        }

        /// <summary>
        /// Rows from the top down: a letter is a block of that cluster (A is 1), S a sticky
        /// block, 0 a free block, a dot an empty cell. Each block has a model sorted by its cell.
        /// </summary>
        public static void LayOutPuzzle(GameObject puzzle, params string[] rows)
        {
            // One grass setup is shared by every block's model.
            var grassSetup = ScriptableObject.CreateInstance<DecoGrassTileSetup>();
            for (int row = 0; row < rows.Length; row++)
            {
                // Rows run top down, so row 0 gets the highest y. With three rows, row 0 is y 2
                // and row 2 is y 0.
                int y = rows.Length - 1 - row;
                for (int x = 0; x < rows[row].Length; x++)
                {
                    char symbol = rows[row][x];
                    if (symbol == '.')
                    {
                        continue;
                    }

                    // Named by symbol and cell, for example "B (3, 1)"; these names show up in
                    // Program's cluster output.
                    GameObject block = Make(symbol + " (" + x + ", " + y + ")", puzzle, x, y);
                    // S becomes a StickyBlock, which is stored as a ClusterableBlock.
                    ClusterableBlock clusterable = symbol == 'S' ? block.AddComponent<StickyBlock>() : block.AddComponent<ClusterableBlock>();
                    // A gives 1, B gives 2 and C gives 3. S, 0 and any non-letter give 0. A
                    // lowercase letter gives 'a' - 'A' + 1 = 33. For "AA.B", ".S.B", "CCC0" this
                    // makes nine blocks: two in cluster 1, two in cluster 2, three in cluster 3
                    // and two with id 0.
                    clusterable.Set("_clusterId", char.IsLetter(symbol) && symbol != 'S' ? symbol - 'A' + 1 : 0);
                    MakeSprite("Model", block).gameObject.AddComponent<ModelLayerSorting>().Set("_setup", grassSetup);
                }
            }
        }
    }
}
