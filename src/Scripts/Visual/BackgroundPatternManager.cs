/*
 * Singleton component that shows one tiled background sprite sized to _width by _height and styled
 * by a BackgroundPatternSetup asset. Apply copies a setup's colours, texture and gradient settings
 * onto the sprite renderer and the shared shadow material. LateUpdate then animates the background
 * and pattern colours over time. Init caches the shader property ids and creates the property
 * block that LateUpdate writes into, so it must run before the first frame. It runs from Awake or
 * from the Instance getter. Awake destroys duplicates, and the quit flag stops Instance from
 * building a new object during shutdown.
 */
using Assets.Utilities.Attributes;
using Assets.Utilities.Types.Extensions;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Game.Scripts.Visual {
    [DisallowMultipleComponent]
    public class BackgroundPatternManager : MonoBehaviour {
        private const string BackgroundColorName = "_BackgroundColor";
        private const string PatternColorName = "_PatternColor";

        [SerializeField]
        [Min (0.5f)]
        private float _width = 20f;
        [SerializeField]
        [Min (0.5f)]
        private float _height = 8f;
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private Material _backgroundWithShadow;

        [SerializeField] private BackgroundPatternSetup _default;
        [SerializeField] private BackgroundPatternSetup _map;

        /// <summary>
        /// Static shader ids start at -1 and are filled by Init; they are separate from the ids
        /// that BackgroundPatternSetup caches.
        /// </summary>
        private static int _backgroundColorId = -1;
        private static int _patternColorId = -1;

        private MaterialPropertyBlock _propertyBlock;

        private static BackgroundPatternManager _instance;
        /// <summary>
        /// Set once the application starts quitting and never cleared, so Instance returns null
        /// from then on.
        /// </summary>
        private static bool _quitting;

        private bool _initialized;

        /// <summary>
        /// Gradient state copied from the last applied setup. The gradient and speed fields are
        /// overwritten only when their flag is true, so a disabled flag leaves stale values that go
        /// unused.
        /// </summary>
        private bool _useAndShiftBackgroundGradientOverTime;
        private Gradient _backgroundGradient;
        private float _backgroundGradientShiftSpeed;
        private bool _useAndShiftPatternGradientOverTime;
        private Gradient _patternGradient;
        private float _patternGradientShiftSpeed;

        private Material _puzzleShadowMaterial;

        public static BackgroundPatternManager Instance {
            get {
                if (_quitting) {
                    return null;
                }
                // If no instance exists one is created on a new empty GameObject; its serialized
                // references are then unset, so Init gives it a sprite renderer of its own.
                return _instance != null ?
                    _instance :
                    (_instance = new GameObject (nameof (BackgroundPatternManager))
                        .AddComponent<BackgroundPatternManager> ()).Init ();
            }
        }

        public Material PuzzleShadowMaterial {
            get { return _puzzleShadowMaterial; }
            set { _puzzleShadowMaterial = value; }
        }

        /// <summary>
        /// The draw mode and size are set on every call, even when nothing else is applied. A null
        /// setup falls back to _default. If _default is also null, colours, sprite and gradient
        /// flags keep their previous values. The Material overload of ApplyWithShadow is used for
        /// _backgroundWithShadow, so the colours land on the shared material rather than a
        /// per-renderer block.
        /// </summary>
        public void Apply (BackgroundPatternSetup setup) {
            _spriteRenderer.drawMode = SpriteDrawMode.Tiled;
            _spriteRenderer.size = new Vector2 (_width, _height);
            if (setup != null) {
                setup.Apply (_spriteRenderer);
                setup.ApplyWithShadow (_backgroundWithShadow);

                _useAndShiftBackgroundGradientOverTime = setup.UseAndShiftBackgroundGradientOverTime;
                if (_useAndShiftBackgroundGradientOverTime) {
                    _backgroundGradient = setup.BackgroundGradient;
                    _backgroundGradientShiftSpeed = setup.BackgroundGradientShiftSpeed;
                }

                _useAndShiftPatternGradientOverTime = setup.UseAndShiftPatternGradientOverTime;
                if (_useAndShiftPatternGradientOverTime) {
                    _patternGradient = setup.PatternGradient;
                    _patternGradientShiftSpeed = setup.PatternGradientShiftSpeed;
                }

                // Reads back the block that setup.Apply just wrote, so later SetColor calls in
                // LateUpdate keep the sprite texture and visibility instead of wiping them.
                _spriteRenderer.GetPropertyBlock (_propertyBlock);
            } else if (_default != null) {
                _default.Apply (_spriteRenderer);
                _default.ApplyWithShadow (_backgroundWithShadow);

                _useAndShiftBackgroundGradientOverTime = _default.UseAndShiftBackgroundGradientOverTime;
                if (_useAndShiftBackgroundGradientOverTime) {
                    _backgroundGradient = _default.BackgroundGradient;
                    _backgroundGradientShiftSpeed = _default.BackgroundGradientShiftSpeed;
                }

                _useAndShiftPatternGradientOverTime = _default.UseAndShiftPatternGradientOverTime;
                if (_useAndShiftPatternGradientOverTime) {
                    _patternGradient = _default.PatternGradient;
                    _patternGradientShiftSpeed = _default.PatternGradientShiftSpeed;
                }

                _spriteRenderer.GetPropertyBlock (_propertyBlock);
            }
        }

        /// <summary>
        /// Uses the map setup if one is assigned and switches off both gradient animations, so
        /// LateUpdate stops overwriting the map's fixed colours. The tiled size is reapplied after
        /// the setup is applied.
        /// </summary>
        public void ApplyMapBackgroundPattern () {
            _map?.Apply (_spriteRenderer);
            _map?.ApplyWithShadow (_backgroundWithShadow);

            _spriteRenderer.drawMode = SpriteDrawMode.Tiled;
            _spriteRenderer.size = new Vector2 (_width, _height);

            _useAndShiftBackgroundGradientOverTime = false;
            _useAndShiftPatternGradientOverTime = false;
        }

        /// <summary>
        /// The _initialized guard makes a second call a no-op, for example when both Awake and the
        /// Instance getter reach it. The ids and the property block must exist before Apply and
        /// LateUpdate use them.
        /// </summary>
        private BackgroundPatternManager Init () {
            if (_initialized) {
                return this;
            }

            _backgroundColorId = Shader.PropertyToID (BackgroundColorName);
            _patternColorId = Shader.PropertyToID (PatternColorName);

            _propertyBlock = new MaterialPropertyBlock ();

            // An object created by the Instance getter has no serialized renderer, so it gets one
            // of its own here.
            if (_spriteRenderer == null) {
                _spriteRenderer = gameObject.AddComponent<SpriteRenderer> ();
            }

            // Applies _default, so a fresh instance starts with the default look and its gradient
            // flags.
            Apply (_default);

            _spriteRenderer.gameObject.SetActiveSafe (true);

            _initialized = true;
            return this;
        }

        private void Awake () {
            // A second manager destroys its own GameObject, keeping the first instance as the only
            // one.
            if (_instance != null && _instance != this) {
                Destroy (gameObject);
                return;
            }
            _instance = this;
            Init ();
        }

        private void OnApplicationQuit () {
            _quitting = true;
        }

        /// <summary>
        /// During shutdown _instance is left set; the quitting flag already makes Instance return
        /// null.
        /// </summary>
        private void OnDestroy () {
            if (_quitting) {
                return;
            }

            if (_instance == this) {
                _instance = null;
            }
        }

        /// <summary>
        /// Each enabled channel samples its gradient at a phase that wraps in [0,1). For example,
        /// speed 0.25 at Time.time 10 gives 2.5 % 1 = 0.5, which is the middle of the gradient. A
        /// speed of 0 holds the first key colour. Both channels write into the same _propertyBlock,
        /// so the colours set for one channel stay in the block when the other is updated.
        /// </summary>
        private void LateUpdate () {
            if (_useAndShiftBackgroundGradientOverTime) {
                Color color = _backgroundGradient.Evaluate (_backgroundGradientShiftSpeed * Time.time % 1);

                _propertyBlock.SetColor (_backgroundColorId, color);
                _spriteRenderer.SetPropertyBlock (_propertyBlock);

                // The shared shadow material, when set, and the optional puzzle shadow material
                // receive the same colour so all layers stay in sync.
                if (_backgroundWithShadow != null) {
                    _backgroundWithShadow.SetColor (_backgroundColorId, color);
                }

                if (_puzzleShadowMaterial != null) {
                    _puzzleShadowMaterial.SetColor (_backgroundColorId, color);
                }
            }
            if (_useAndShiftPatternGradientOverTime) {
                Color color = _patternGradient.Evaluate (_patternGradientShiftSpeed * Time.time % 1);

                _propertyBlock.SetColor (_patternColorId, color);
                _spriteRenderer.SetPropertyBlock (_propertyBlock);

                if (_backgroundWithShadow != null) {
                    _backgroundWithShadow.SetColor (_patternColorId, color);
                }

                if (_puzzleShadowMaterial != null) {
                    _puzzleShadowMaterial.SetColor (_patternColorId, color);
                }
            }
        }
    }
}
