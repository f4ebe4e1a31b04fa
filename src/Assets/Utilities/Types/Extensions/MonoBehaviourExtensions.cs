using System;
using System.Collections;
using UnityEngine;

namespace Assets.Utilities.Types.Extensions {
    /// <summary>
    /// Both run as coroutines of the behaviour, so they stop with it.
    /// </summary>
    public static class MonoBehaviourExtensions {
        /// <summary>
        /// Runs the action once the condition holds, checked each frame; at once when it already
        /// does.
        /// </summary>
        public static void ExecuteIfTrue (this MonoBehaviour behaviour, Action action, Func<bool> condition) {
            behaviour.StartCoroutine (ExecuteIfTrue (action, condition));
        }

        public static void ExecuteWithDelay (this MonoBehaviour behaviour, Action action, float delay) {
            behaviour.StartCoroutine (ExecuteWithDelay (action, delay));
        }

        private static IEnumerator ExecuteIfTrue (Action action, Func<bool> condition) {
            yield return new WaitUntil (condition);
            action ();
        }

        private static IEnumerator ExecuteWithDelay (Action action, float delay) {
            yield return new WaitForSeconds (delay);
            action ();
        }
    }
}
