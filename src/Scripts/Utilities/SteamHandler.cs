using Steamworks;

namespace Assets.Game.Scripts.Utilities
{
    /// <summary>
    /// Starts the Steam client API and reports how that went. A failed init is a finished one
    /// too, so the game starts without Steam.
    /// </summary>
    public sealed class SteamHandler
    {
        public enum InitProgress
        {
            NotStarted,
            InProgress,
            Failed,
            Succeeded
        }

        public static SteamHandler Instance { get; private set; }

        public static bool Running => Instance != null && Instance.InitProgressState == InitProgress.Succeeded;

        public InitProgress InitProgressState { get; private set; }

        public string GameLanguage => SteamApps.GetCurrentGameLanguage();

        /// <summary>
        /// Each call tries again, so a client started after a failed try is found.
        /// </summary>
        public static void Initialize()
        {
            Instance ??= new SteamHandler();
            Instance.InitProgressState = InitProgress.InProgress;
            Instance.InitProgressState = SteamAPI.Init() ? InitProgress.Succeeded : InitProgress.Failed;
        }
    }
}
