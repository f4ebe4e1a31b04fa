/*
 * Keeps a label at the bottom-left of the main camera's view and scales it with the camera's
 * orthographic size. It updates once in Awake and again on every OrthographicSizeChanged event
 * from the camera's CameraDirector.
 */
using Assets.Game.Scripts.Visual;
using UnityEngine;

namespace Assets.Game._DemoRelated.Scripts {
    public class DemoLabel : MonoBehaviour {
        [SerializeField] private bool _useReferenceOrthographicSize = true;
        [SerializeField] private int _referenceOrthographicSize = 4;

        private Camera _mainCamera;

        private void Awake () {
            _mainCamera = Camera.main;
            // Without a CameraDirector the label is never positioned or scaled and never
            // subscribes to changes.
            CameraDirector cameraDirector = _mainCamera.GetComponent<CameraDirector> ();
            if (cameraDirector == null) {
                return;
            }

            UpdateOffset (cameraDirector.DefaultOrthographicSize, cameraDirector.DefaultOrthographicSize);

            cameraDirector.OrthographicSizeChanged += UpdateOffset;

        }

        /// <summary>
        /// Orthographic size is half the view height, so (-xOffset, -yOffset) is the bottom-left
        /// corner. For example, active size 8 with reference 4 on a 1920×1080 screen gives scale 2,
        /// yOffset 8 and xOffset 8/1080×1920 ≈ 14.2. When the reference is not used, the director's
        /// default size is the divisor instead.
        /// </summary>
        private void UpdateOffset (float activeOrthographicSize, float defaultOrthographicSize) {
            if (_useReferenceOrthographicSize) {
                defaultOrthographicSize = _referenceOrthographicSize;
            }
            float scale = activeOrthographicSize / defaultOrthographicSize;
            var yOffset = activeOrthographicSize;
            var xOffset = (activeOrthographicSize / Screen.height) * Screen.width;
            transform.localPosition = new Vector3 (-xOffset, -yOffset, transform.localPosition.z);

            transform.localScale = new Vector3 (scale, scale, 1);
        }
    }
}
