using System;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// The splash shown before loading starts.
    /// </summary>
    public class SplashImage : MonoBehaviour
    {
        [SerializeField] private float _duration = 2f;

        /// <summary>
        /// Shows the splash for its duration, hides it, then calls back.
        /// </summary>
        public void Play(Action onDone)
        {
            gameObject.SetActive(true);
            StartCoroutine(Show(onDone));
        }

        private IEnumerator Show(Action onDone)
        {
            yield return new WaitForSeconds(_duration);

            gameObject.SetActive(false);
            onDone();
        }
    }
}
