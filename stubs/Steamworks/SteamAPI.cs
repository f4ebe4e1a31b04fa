// Stand-in for the Steam client API (Steamworks); not its code. No Steam client runs here, so
// Init fails unless a test's own call says a client is there.
using System;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// The game language of the client that a test says is running; null when none runs.
        /// </summary>
        public static string RunningClientLanguage;

        internal static bool Initialized;

        public static bool Init() => Initialized = RunningClientLanguage != null;
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            if (!SteamAPI.Initialized)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }

            return SteamAPI.RunningClientLanguage;
        }
    }
}
