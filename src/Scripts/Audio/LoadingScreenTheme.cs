/*
 * Plays the loading screen's music through its required AudioSource. Awake caches the source,
 * OnEnable starts it looping, PlayOnce layers clips over it, and FadeOut lowers the volume to zero
 * and then stops it.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// The loading screen's music: it loops while enabled, plays clips over itself and fades out
    /// when loading is over.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class LoadingScreenTheme : MonoBehaviour
    {
        [SerializeField] private float _fadeOutDuration = 1f;

        private AudioSource _audioSource;

        public void PlayOnce(AudioClip clip)
        {
            _audioSource.PlayOneShot(clip);
        }

        public void FadeOut()
        {
            StartCoroutine(FadeOutOverTime());
        }

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            _audioSource.loop = true;
            _audioSource.Play();
        }

        /// <summary>
        /// The volume falls linearly from its level at the time of the call. With volume 1 and the
        /// default duration of 1, it is 0.5 after half a second. A zero duration skips the loop and
        /// stops at once.
        /// </summary>
        private IEnumerator FadeOutOverTime()
        {
            float volume = _audioSource.volume;
            float time = 0f;
            while (time < _fadeOutDuration)
            {
                time += Time.deltaTime;
                _audioSource.volume = Mathf.Lerp(volume, 0f, time / _fadeOutDuration);
                yield return null;
            }

            _audioSource.Stop();
        }
    }
}
