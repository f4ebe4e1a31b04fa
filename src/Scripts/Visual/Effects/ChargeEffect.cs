using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    /// <summary>
    /// A pulsing dot, a ring that scales up again and again, and sparkles that appear one after
    /// another. Each value drives its part while the effect is active.
    /// </summary>
    public class ChargeEffect : MonoBehaviour
    {
        [SerializeField] private Transform _dot;
        [SerializeField] private Transform _ring;
        [SerializeField] private GameObject[] _sparkles;

        private float _ringTime;
        private float _sparkleTime;
        private int _nextSparkle;

        public float DotPulseSpeed { get; set; } = 10f;
        public float DotScale { get; set; } = 1f;
        public float RingEndScale { get; set; } = 1f;
        public float RingScaleUpDuration { get; set; } = 1f;
        public float SparkleSpawnDelay { get; set; } = 1f;

        private void LateUpdate()
        {
            // The dot swings 10% around its scale.
            float dotScale = DotScale * (1f + 0.1f * Mathf.Sin(Time.time * DotPulseSpeed));
            _dot.localScale = new Vector3(dotScale, dotScale, 1f);

            _ringTime = (_ringTime + Time.deltaTime) % RingScaleUpDuration;
            float ringScale = Mathf.Lerp(0f, RingEndScale, _ringTime / RingScaleUpDuration);
            _ring.localScale = new Vector3(ringScale, ringScale, 1f);

            _sparkleTime += Time.deltaTime;
            if (_sparkleTime >= SparkleSpawnDelay && _sparkles.Length > 0)
            {
                _sparkleTime = 0f;
                // A sparkle is spawned by restarting it.
                GameObject sparkle = _sparkles[_nextSparkle];
                sparkle.SetActive(false);
                sparkle.SetActive(true);
                _nextSparkle = (_nextSparkle + 1) % _sparkles.Length;
            }
        }
    }
}
