/*
 * Activates the object, then a coroutine scales it up each frame from zero to the end scale and
 * calls back once time runs out.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    /// <summary>
    /// Reveals the scene behind the loading screen through a circle that grows to its end scale.
    /// </summary>
    public class CircleBlend : MonoBehaviour
    {
        [SerializeField] private float _duration = 0.5f;
        [SerializeField] private float _endScale = 20f;

        public float Duration => _duration;

        public void ShowScene(Action onDone)
        {
            gameObject.SetActive(true);
            // Unity cannot start a coroutine on an inactive object, so activation must come first.
            StartCoroutine(Grow(onDone));
        }

        private IEnumerator Grow(Action onDone)
        {
            float time = 0f;
            while (time < _duration)
            {
                time += Time.deltaTime;
                // Lerp clamps, so the last frame's overshoot still ends at the end scale; e.g.
                // 0.25 of 0.5 seconds gives 10.
                float scale = Mathf.Lerp(0f, _endScale, time / _duration);
                transform.localScale = new Vector3(scale, scale, 1f);
                yield return null;
            }

            onDone();
        }
    }
}
