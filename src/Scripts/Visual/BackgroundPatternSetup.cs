/*
 * ScriptableObject asset that holds one background look: a sprite, background, pattern and shadow
 * colours, pattern visibility, optional colour gradients and a snapshots background sprite. Four
 * methods push these values to a target, as a SpriteRenderer or a Material, with or without
 * shadow. The shadow variants bind the sprite texture to _PatternTex instead of _MainTex and add
 * the shadow colour. Shader ids and a single property block are static, shared by every asset, and
 * created lazily by Init on first use.
 */
using Assets.Utilities.Attributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Game.Scripts.Visual {
    [CreateAssetMenu (fileName = nameof (BackgroundPatternSetup), menuName = "Deco/Background Pattern Setup")]
    public class BackgroundPatternSetup : ScriptableObject {
        private const string BackgroundColorName = "_BackgroundColor";
        private const string MainTexName = "_MainTex";
        private const string PatternColorName = "_PatternColor";
        private const string PatternVisibilityName = "_PatternVisibility";
        private const string PatternTexName = "_PatternTex";
        private const string ShadowColorName = "_ShadowColor";

        [SerializeField] private Sprite _sprite;

        [SerializeField] private Color _backgroundColor = Color.white;

        [SerializeField] private Color _patternColor = Color.white;

        /// <summary>
        /// Clamped to 0..1 before it reaches a shader, but ApplyWithShadow(SpriteRenderer) copies
        /// the raw value into the renderer's alpha.
        /// </summary>
        [SerializeField] private float _patternVisibility = 1;

        [SerializeField] private Color _shadowColor = Color.white;

        /// <summary>
        /// These gradient settings are only read back through properties; animating them is left to
        /// the caller, such as BackgroundPatternManager.LateUpdate.
        /// </summary>
        [SerializeField] private bool _useAndShiftBackgroundGradientOverTime;
        [SerializeField] private Gradient _backgroundGradient;
        [SerializeField] private float _backgroundGradientShiftSpeed;
        [SerializeField] private bool _useAndShiftPatternGradientOverTime;
        [SerializeField] private Gradient _patternGradient;
        [SerializeField] private float _patternGradientShiftSpeed;

        [Space]
        [SerializeField] private Sprite _snapshotsBackground;

        /// <summary>
        /// Static, so one Init call serves every setup asset; the -1 value marks an id that has not
        /// been looked up yet.
        /// </summary>
        private static bool _initialized;
        private static int _backgroundColorId = -1;
        private static int _mainTexId = -1;
        private static int _patternColorId = -1;
        private static int _patternVisibilityId = -1;
        private static int _patternTexId = -1;
        private static int _shadowColorId = -1;

        /// <summary>
        /// One block reused by every asset and call. Each use first reloads it from the target
        /// renderer, so no state carries over between renderers.
        /// </summary>
        private static MaterialPropertyBlock _propertyBlock;

        public Sprite Sprite => _sprite;
        public Color PatternColor => _patternColor;
        public float PatternVisibility => _patternVisibility;
        public Color BackgroundColor => _backgroundColor;
        public Color ShadowColor => _shadowColor;

        public bool UseAndShiftBackgroundGradientOverTime => _useAndShiftBackgroundGradientOverTime;
        public Gradient BackgroundGradient => _backgroundGradient;
        public float BackgroundGradientShiftSpeed => _backgroundGradientShiftSpeed;
        public bool UseAndShiftPatternGradientOverTime => _useAndShiftPatternGradientOverTime;
        public Gradient PatternGradient => _patternGradient;
        public float PatternGradientShiftSpeed => _patternGradientShiftSpeed;

        public Sprite SnapshotsBackground => _snapshotsBackground;

        /// <summary>
        /// A null renderer is ignored. The renderer's existing block is read first so that
        /// properties this method does not touch survive.
        /// </summary>
        public void Apply (SpriteRenderer renderer) {
            if (renderer == null) {
                return;
            }

            if (!_initialized) {
                Init ();
            }

            renderer.GetPropertyBlock (_propertyBlock);

            // Without a sprite texture, _MainTex is not written and keeps whatever the renderer's
            // block already held.
            if (_sprite != null && _sprite.texture != null) {
                _propertyBlock.SetTexture (_mainTexId, _sprite.texture);
            }

            _propertyBlock.SetColor (_patternColorId, _patternColor);
            _propertyBlock.SetFloat (_patternVisibilityId, Mathf.Clamp01 (_patternVisibility));

            _propertyBlock.SetColor (_backgroundColorId, _backgroundColor);

            renderer.SetPropertyBlock (_propertyBlock);
            renderer.sprite = _sprite; // Trimming is disabled but SpriteRenderer is required, tiling is working with it too
        }

        /// <summary>
        /// Unlike Apply, this binds the texture to _PatternTex, also sets the shadow colour, and
        /// puts _patternVisibility into the renderer colour's alpha. For example, a visibility of
        /// 1.5 sends 1 to the shader but 1.5 to color.a. The colour's RGB is kept.
        /// </summary>
        public void ApplyWithShadow (SpriteRenderer renderer) {
            if (renderer == null) {
                return;
            }

            if (!_initialized) {
                Init ();
            }

            renderer.GetPropertyBlock (_propertyBlock);

            _propertyBlock.SetColor (_patternColorId, _patternColor);
            _propertyBlock.SetFloat (_patternVisibilityId, Mathf.Clamp01 (_patternVisibility));

            if (_sprite != null && _sprite.texture != null) {
                _propertyBlock.SetTexture (_patternTexId, _sprite.texture);
            }

            _propertyBlock.SetColor (_backgroundColorId, _backgroundColor);
            _propertyBlock.SetColor (_shadowColorId, _shadowColor);

            renderer.SetPropertyBlock (_propertyBlock);

            var color = renderer.color;
            color.a = _patternVisibility;
            renderer.color = color;

            renderer.sprite = _sprite; // Trimming is disabled but SpriteRenderer is required, tiling is working with it too
        }

        /// <summary>
        /// Writes straight to the material, so every renderer that shares it sees the change. A
        /// missing sprite texture leaves the material's _MainTex unchanged.
        /// </summary>
        public void Apply (Material material) {
            if (material == null) {
                return;
            }

            if (!_initialized) {
                Init ();
            }

            if (_sprite != null && _sprite.texture != null) {
                material.SetTexture (_mainTexId, _sprite.texture);
            }

            material.SetColor (_patternColorId, _patternColor);
            material.SetFloat (_patternVisibilityId, Mathf.Clamp01 (_patternVisibility));

            material.SetColor (_backgroundColorId, _backgroundColor);
        }

        /// <summary>
        /// Material version of the shadow setup; it differs from ApplyWithShadow(SpriteRenderer) in
        /// that it does not touch any renderer alpha or sprite.
        /// </summary>
        public void ApplyWithShadow (Material material) {
            if (material == null) {
                return;
            }

            if (!_initialized) {
                Init ();
            }

            material.SetColor (_patternColorId, _patternColor);
            material.SetFloat (_patternVisibilityId, Mathf.Clamp01 (_patternVisibility));

            if (_sprite != null && _sprite.texture != null) {
                material.SetTexture (_patternTexId, _sprite.texture);
            }

            material.SetColor (_backgroundColorId, _backgroundColor);
            material.SetColor (_shadowColorId, _shadowColor);
        }

        /// <summary>
        /// Each id is looked up only while it is still -1. The shared block is created here, and
        /// _initialized stops later calls from reaching this method.
        /// </summary>
        private static void Init () {
            if (_mainTexId == -1) {
                _mainTexId = Shader.PropertyToID (MainTexName);
            }
            if (_patternColorId == -1) {
                _patternColorId = Shader.PropertyToID (PatternColorName);
            }
            if (_patternVisibilityId == -1) {
                _patternVisibilityId = Shader.PropertyToID (PatternVisibilityName);
            }
            if (_patternTexId == -1) {
                _patternTexId = Shader.PropertyToID (PatternTexName);
            }
            if (_backgroundColorId == -1) {
                _backgroundColorId = Shader.PropertyToID (BackgroundColorName);
            }
            if (_shadowColorId == -1) {
                _shadowColorId = Shader.PropertyToID (ShadowColorName);
            }
            _propertyBlock = new MaterialPropertyBlock ();

            _initialized = true;
        }
    }
}
