using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Sits on the main camera and reports when the camera moves or zooms.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraDirector : MonoBehaviour
    {
        private Camera _camera;
        private Vector3 _position;
        private float _orthographicSize;

        public static event Action<Vector3> PositionUpdated;

        /// <summary>
        /// Active size, then default size.
        /// </summary>
        public event Action<float, float> OrthographicSizeChanged;

        /// <summary>
        /// The camera's size when the director woke.
        /// </summary>
        public float DefaultOrthographicSize { get; private set; }

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            _position = transform.position;
            _orthographicSize = DefaultOrthographicSize = _camera.orthographicSize;
        }

        private void LateUpdate()
        {
            if (transform.position != _position)
            {
                _position = transform.position;
                PositionUpdated?.Invoke(_position);
            }

            if (_camera.orthographicSize != _orthographicSize)
            {
                _orthographicSize = _camera.orthographicSize;
                OrthographicSizeChanged?.Invoke(_orthographicSize, DefaultOrthographicSize);
            }
        }
    }
}
