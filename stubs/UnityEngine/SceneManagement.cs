// Stand-in for the Unity engine's scene manager; not Unity's code. A scene's content is laid out
// by the host (EngineHost.AddScene); a load takes LoadFrames frames, an unload one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public int buildIndex;

        public bool isLoaded => SceneManager.Loaded.Contains(buildIndex);
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, Action> Layouts = new Dictionary<int, Action>();
        internal static readonly List<int> Loaded = new List<int>();
        private static readonly List<(AsyncOperation Operation, int BuildIndex, bool Load, LoadSceneMode Mode)> Operations = new List<(AsyncOperation, int, bool, LoadSceneMode)>();

        /// <summary>
        /// Frames an asynchronous load takes; progress rises to 0.9 meanwhile, as in the engine.
        /// </summary>
        public static int LoadFrames { get; set; } = 30;

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene { buildIndex = buildIndex };

        /// <summary>
        /// Lays the scene out at once, as the start scene.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Loaded.Add(sceneBuildIndex);
            EngineHost.Spawn(Layouts[sceneBuildIndex], sceneBuildIndex);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Operations.Add((operation, sceneBuildIndex, true, mode));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var operation = new AsyncOperation();
            Operations.Add((operation, sceneBuildIndex, false, LoadSceneMode.Additive));
            return operation;
        }

        internal static void Advance()
        {
            foreach (var (operation, buildIndex, load, mode) in Operations.ToArray())
            {
                if (load && operation.progress < 0.9f - 0.9f / LoadFrames / 2f)
                {
                    operation.progress += 0.9f / LoadFrames;
                    continue;
                }

                Operations.RemoveAll(o => o.Operation == operation);
                if (!load)
                {
                    Loaded.Remove(buildIndex);
                    EngineHost.DestroyScene(buildIndex);
                }
                else
                {
                    if (mode == LoadSceneMode.Single)
                    {
                        Loaded.ForEach(EngineHost.DestroyScene);
                        Loaded.Clear();
                    }

                    LoadScene(buildIndex);
                }

                operation.Complete();
            }
        }

        internal static void Reset()
        {
            Loaded.Clear();
            Operations.Clear();
        }
    }
}
