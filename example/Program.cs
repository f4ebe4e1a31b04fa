/*
 * Runs the game without a display. It registers the scene layouts, optionally stores saved
 * progress, loads the loading screen and steps frames through EngineHost.RunUntil. The run stops
 * when that scene is no longer loaded or after 3600 frames. Each frame it evaluates a list of
 * labelled probes and prints a line only when a probe's text differs from what it last printed, so
 * the output is a timeline of changes. The exit code is 0 when the loading scene unloaded and 1
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Starts the game on its loading screen, as a first-time player or, with --returning, as a
    /// player with saved progress, and runs frames until the loading scene has unloaded itself,
    /// printing what happens along the way.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameScenes.Register();
            // Any value under this key makes HasProgressData true, because it only checks that the
            // key exists.
            if (args.Contains("--returning"))
            {
                // What the game's save leaves in the player prefs.
                PlayerPrefs.SetString(UserData.ProgressDataKey, "{}");
            }

            // Read before the loading screen loads, so it shows the state the game starts in.
            Console.WriteLine(UserData.HasProgressData ? "Returning player" : "First run");
            SceneManager.LoadScene((int)Scenes.LoadingScreen);

            // A probe returns null while its object is absent, and null prints as "-". When the
            // object appears, the probe's value prints then.
            var watches = new List<(string Label, Func<object> Value)>
            {
                ("Steam init", () => SteamHandler.Instance?.InitProgressState),
                ("splash shown", () => Find<SplashImage>() != null),
                ("battle scene loaded", () => SceneManager.GetSceneByBuildIndex((int)Scenes.Battle).isLoaded),
                ("map scene loaded", () => SceneManager.GetSceneByBuildIndex((int)Scenes.MainMap).isLoaded),
                ("mentor ready", () => MentorModel.ActiveMentorModel != null),
                ("mentor appeared", () => MentorModel.ActiveMentorModel?.AppearAnimationFinished),
                ("mentor at the tutorial position", () => MentorModel.ActiveMentorModel?.AtTheTutorialPosition),
                ("puzzle", () => GameplayFrame.Instance == null ? null : GameplayFrame.Instance.PuzzleManager.PlayableState + Clusters()),
                ("charge effect ring end scale", () => Find<ChargeEffect>()?.RingEndScale.ToString("F1")),
                ("stars shown", () => Child(Find<LoadingScreen>(), "Stars")?.GetComponentsInChildren<SpriteRenderer>().Count(s => s.transform.localScale.x > 0f)),
                ("stars spread out", () => Child(Find<LoadingScreen>(), "Stars Spread Out")?.gameObject.activeSelf),
                ("light burst glare", () => Child(Find<LoadingScreen>(), "Glare")?.gameObject.activeSelf),
                ("circle blend", () => Find<CircleBlend>() != null ? "revealing" : null),
                ("loading screen position", () => Find<LoadingScreen>()?.transform.position),
                ("loading scene loaded", () => SceneManager.GetSceneByBuildIndex((int)Scenes.LoadingScreen).isLoaded)
            };

            // The last text printed per label; a label not yet in it always prints on its first
            // check.
            var shown = new Dictionary<string, string>();
            bool unloaded = EngineHost.RunUntil(() =>
            {
                foreach ((string label, Func<object> value) in watches)
                {
                    string text = value()?.ToString() ?? "-";
                    if (!shown.TryGetValue(label, out string before) || before != text)
                    {
                        shown[label] = text;
                        // Time.time is right-aligned in six characters with two decimals, for
                        // example "  2.00s  mentor ready: True".
                        Console.WriteLine($"{Time.time,6:F2}s  {label}: {text}");
                    }
                }

                return !SceneManager.GetSceneByBuildIndex((int)Scenes.LoadingScreen).isLoaded;
            }, 60 * 60);

            EngineHost.Quit();
            Console.WriteLine(unloaded ? "The loading screen has unloaded itself." : "The loading screen did not finish.");
            return unloaded ? 0 : 1;
        }

        private static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>
        /// The blocks grouped by the cluster each is in.
        /// </summary>
        private static string Clusters()
        {
            IEnumerable<ClusterableBlock> blocks = GameplayFrame.Instance.GetComponentsInChildren<ClusterableBlock>();
            // Blocks without a cluster are left out. GroupBy keeps the order in which clusters
            // first appear among the blocks.
            return ", clusters " + string.Join(" ", blocks.Where(b => b.Cluster != null).GroupBy(b => b.Cluster)
                .Select(g => "{" + string.Join(" ", g.Select(b => b.name)) + "}"));
        }

        /// <summary>
        /// Passing true includes inactive children, so an inactive object such as Glare is found
        /// and its activeSelf prints False rather than "-".
        /// </summary>
        private static Transform Child(Component parent, string name) => parent?.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
    }
}
