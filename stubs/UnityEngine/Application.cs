// Stand-in for the Unity engine's Application, Time, Screen, Cursor, Debug and PlayerPrefs; not
// Unity's code. Nothing here is drawn or stored on disk.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        Unknown
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>
        /// The language of the process's UI culture.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                // This stub tells apart only Chinese and English and gives Unknown for every other
                // language, unlike Unity, which reports the system language among many
                // SystemLanguage values.
                if (culture.TwoLetterISOLanguageName != "zh")
                {
                    return culture.TwoLetterISOLanguageName == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
                }

                string name = culture.Name;
                if (name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO"))
                {
                    return SystemLanguage.ChineseTraditional;
                }

                return name.Contains("Hans") || name.EndsWith("CN") || name.EndsWith("SG") ? SystemLanguage.ChineseSimplified : SystemLanguage.Chinese;
            }
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void Reset() => quitting = null;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// The display: its size, full-screen flag and the resolutions it offers, which the host may
    /// set.
    /// </summary>
    public static class Screen
    {
        public static int width { get; private set; }

        public static int height { get; private set; }

        public static bool fullScreen { get; set; }

        public static Resolution[] resolutions { get; set; }

        /// <summary>
        /// This stub changes the size and full-screen flag at once, while Unity applies a
        /// resolution switch when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            // This stub offers a fixed list of three resolutions, not the display's modes as Unity
            // does.
            resolutions = new[]
            {
                new Resolution { width = 1280, height = 720 },
                new Resolution { width = 1920, height = 1080 },
                new Resolution { width = 2560, height = 1440 }
            };
            SetResolution(1920, 1080, true);
        }

        static Screen() => Reset();
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>
    /// Player preferences, kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void DeleteAll() => Values.Clear();
    }
}
