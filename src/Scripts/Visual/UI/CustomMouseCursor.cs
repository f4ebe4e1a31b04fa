namespace Assets.Game.Scripts.Visual.UI
{
    using UnityEngine;


    /// <summary>
    /// The game's own cursor object, shown in place of the system cursor.
    /// </summary>
    public class CustomMouseCursor : MonoBehaviour
    {
    }
}
