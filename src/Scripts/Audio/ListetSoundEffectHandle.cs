namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// The sound effect listed under a name in the sound manager, looked up each time it plays.
    /// </summary>
    public readonly struct ListetSoundEffectHandle
    {
        private readonly string _name;

        public ListetSoundEffectHandle(string name)
        {
            _name = name;
        }

        public void Play()
        {
            SoundManager.Instance.PlayListedSoundEffect(_name);
        }
    }
}
