namespace Assets.Game.Scripts.Data
{
    /// <summary>
    /// The build's scenes by build index; the loading screen is the one the game starts on.
    /// </summary>
    public enum Scenes
    {
        LoadingScreen = 0,
        MainMap = 1,
        Battle = 2
    }
}
