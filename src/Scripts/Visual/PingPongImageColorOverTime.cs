/*
 * Cycles a UI Image's color between two colors. The blend factor (sin(time × _speed) + 1) / 2
 * starts at 0.5 at time zero and swings between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Image))]
    public class PingPongImageColorOverTime : MonoBehaviour
    {
        [SerializeField] private Color _color0;
        [SerializeField] private Color _color1;
        [SerializeField] private float _speed;

        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        private void LateUpdate()
        {
            _image.color = Color.Lerp(_color0, _color1, (Mathf.Sin(Time.time * _speed) + 1) / 2);
        }
    }
}
