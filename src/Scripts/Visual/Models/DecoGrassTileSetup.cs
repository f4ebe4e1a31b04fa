namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;


    /// <summary>
    /// Preset of the grass decoration on puzzle tiles; models sort by their cell only with one set.
    /// </summary>
    [CreateAssetMenu( fileName = "New Deco Grass Tile Setup", menuName = "Deco/Grass Tile Setup" )]
    public class DecoGrassTileSetup : ScriptableObject
    {
    }
}
