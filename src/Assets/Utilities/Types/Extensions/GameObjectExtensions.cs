using UnityEngine;

namespace Assets.Utilities.Types.Extensions {
    public static class GameObjectExtensions {
        /// <summary>
        /// Does nothing for a missing object or one already in that state.
        /// </summary>
        public static void SetActiveSafe (this GameObject gameObject, bool value) {
            if (gameObject != null && gameObject.activeSelf != value) {
                gameObject.SetActive (value);
            }
        }
    }
}
