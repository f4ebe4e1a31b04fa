using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A piece of music that the sound manager loops.
    /// </summary>
    [CreateAssetMenu(fileName = "New Music Theme", menuName = "Audio/Music Theme")]
    public class MusicTheme : ScriptableObject
    {
        [SerializeField] private AudioClip _clip;

        public AudioClip Clip => _clip;
    }
}
