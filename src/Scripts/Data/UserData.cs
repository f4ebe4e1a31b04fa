using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    /// <summary>
    /// The player's saved progress, as kept in the player prefs.
    /// </summary>
    public static class UserData
    {
        public const string ProgressDataKey = "ProgressData";
        private const string TutorialsCompletedKey = "TutorialsCompleted";

        public static bool HasProgressData => PlayerPrefs.HasKey(ProgressDataKey);

        public static bool TutorialsCompleted => PlayerPrefs.GetInt(TutorialsCompletedKey) != 0;
    }
}
