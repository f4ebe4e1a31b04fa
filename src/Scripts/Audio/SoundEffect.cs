using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A sound effect played through its own audio source, so effects can overlap.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundEffect : MonoBehaviour
    {
        public void Play()
        {
            GetComponent<AudioSource>().Play();
        }
    }
}
