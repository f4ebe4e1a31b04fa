/*
 * Holds, as an editor-created asset, outline and corner sprites behind read-only properties, plus
 * a color palette that GetColor indexes cyclically.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;


    [CreateAssetMenu( fileName = "New Ice Block Model Setup", menuName = "Deco/Ice Block Model Setup" )]
    public class IceBlockModelSetup : ScriptableObject
    {
        public Sprite Short => _short;


        public Sprite Long => _long;


        public Sprite Straight => _straight;


        public Sprite Inner => _inner;


        public Sprite Outer => _outer;


        [SerializeField]
        private Color[] _colors;

        [Header( "Outline" )]
        [SerializeField]
        private Sprite _short;

        [SerializeField]
        private Sprite _long;


        [Header( "Corner" ), SerializeField]
        private Sprite _straight;

        [SerializeField]
        private Sprite _inner;

        [SerializeField]
        private Sprite _outer;


        public Color GetColor( int idx )
        {
            // An empty palette yields magenta instead of an index error.
            if ( _colors.Length == 0 )
            {
                return Color.magenta;
            }

            // The index wraps around the palette, e.g. idx 7 with three colors gives 7 % 3 = 1.
            return _colors[idx % _colors.Length];
        }
    }
}
