/*
 * Makes an object orbit an ellipse around the local position it had when enabled, easing in from
 * that centre over the blend time.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    public class MentorHoverBehaviour : MonoBehaviour
    {
        [SerializeField] private float _blendDuration = 1f;
        [SerializeField] private float _speed = 1f;
        [SerializeField] private Vector2 _range = Vector3.one;

        private Vector3 _offset;
        private float _blendTime;

        private void OnDisable()
        {
            _blendTime = 0f;
            // Back to the hover centre, so the next OnEnable takes the same centre again.
            transform.localPosition = _offset;
        }

        private void OnEnable()
        {
            _offset = transform.localPosition;
        }

        private void LateUpdate()
        {
            // The orbit point comes from Time.time, so its phase follows the shared game clock.
            // With _speed 1, one loop takes 2π ≈ 6.28 s, and the radii come from _range.
            float x = Mathf.Cos(Time.time * _speed) * _range.x;
            float y = Mathf.Sin(Time.time * _speed) * _range.y;


            if (_blendTime >= _blendDuration)
            {
                transform.localPosition = _offset + new Vector3(x, y);
            }
            else
            {
                // During the blend, the object sits between the centre and the orbit point;
                // halfway through the blend, it is midway between them.
                _blendTime += Time.deltaTime;
                float progress = _blendTime / _blendDuration;
                if (progress > 1f)
                {
                    progress = 1f;
                }
                transform.localPosition = Vector3.Lerp(_offset, _offset + new Vector3(x, y), progress);
            }
        }
    }
}
