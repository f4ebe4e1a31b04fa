/*
 * Cycles a sprite's color between two colors each frame, mapping the sine of time from −1..1 onto
 * 0..1. With _speed π, a full round trip takes 2 s.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class PingPongColorOverTime : MonoBehaviour
    {
        [SerializeField] private Color _color0;
        [SerializeField] private Color _color1;
        [SerializeField] private float _speed;

        private SpriteRenderer _spriteRenderer;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void LateUpdate()
        {
            _spriteRenderer.color = Color.Lerp(_color0, _color1, (Mathf.Sin(Time.time * _speed) + 1) / 2);
        }
    }
}
