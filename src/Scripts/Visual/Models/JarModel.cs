/*
 * Chooses one top color and bottom sprite pair per jar, once in Awake, from the jar's world
 * position.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;


    public class JarModel : MonoBehaviour
    {
        [SerializeField]
        public SpriteRenderer Top;

        [SerializeField]
        public SpriteRenderer Bottom;

        [SerializeField]
        private Variant[] _variants;

        private void Awake()
        {
            if ( _variants.Length == 0 || Top == null || Bottom == null )
            {
                return;
            }

            // Example: at (3, 2) the sum minus 1000 is -995, its absolute value 995, and with
            // three variants 995 % 3 = 2; moving the jar after Awake does not change the choice.
            int variantIdx = Mathf.RoundToInt( Mathf.Abs( transform.position.x + transform.position.y - 1000f ) ) % _variants.Length;

            Top.color =     _variants[variantIdx].TopColor;
            Bottom.sprite = _variants[variantIdx].BottomSprite;
        }


        [System.Serializable]
        private struct Variant
        {
            public Color  TopColor;
            public Sprite BottomSprite;
        }
    }
}
