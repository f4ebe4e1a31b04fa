using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// Plays the music themes and the sound effects listed by name. Found or made on first use.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AudioSource))]
    public class SoundManager : MonoBehaviour
    {
        [SerializeField] private SoundEffect[] _listedSoundEffects;

        private static SoundManager _instance;

        public static SoundManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SoundManager>() ?? new GameObject(nameof(SoundManager)).AddComponent<SoundManager>();
                }

                return _instance;
            }
        }

        public void PlayMusicTheme(MusicTheme theme)
        {
            AudioSource music = GetComponent<AudioSource>();
            music.clip = theme.Clip;
            music.loop = true;
            music.Play();
        }

        /// <summary>
        /// Plays the listed sound effect of that name; nothing when none is listed.
        /// </summary>
        public void PlayListedSoundEffect(string soundEffectName)
        {
            for (int i = 0; i < _listedSoundEffects.Length; i++)
            {
                if (_listedSoundEffects[i].name == soundEffectName)
                {
                    _listedSoundEffects[i].Play();
                    return;
                }
            }
        }
    }
}
