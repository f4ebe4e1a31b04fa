/*
 * Holds the scene's star particle system and replays it at a given place in a given colour.
 * Instance looks the collection up once and caches it.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    /// <summary>
    /// The scene's shared effects.
    /// </summary>
    [DisallowMultipleComponent]
    public class EffectsCollection : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _starParticleEffect;

        private static EffectsCollection _instance;

        /// <summary>
        /// A lookup that finds nothing is not cached, so the search runs again on the next call.
        /// </summary>
        public static EffectsCollection Instance => _instance != null ? _instance : _instance = FindObjectOfType<EffectsCollection>();

        public void PlayStarParticleEffect(Vector3 position, Color color)
        {
            _starParticleEffect.transform.position = position;
            ParticleSystem.MainModule main = _starParticleEffect.main;
            main.startColor = color;
            _starParticleEffect.Play();
        }
    }
}
