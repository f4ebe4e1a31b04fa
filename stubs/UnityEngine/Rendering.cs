// Stand-in for the Unity engine's rendering types (Camera, SpriteRenderer, Sprite, Texture,
// Material, MaterialPropertyBlock, Shader, Gradient, AnimationCurve, ParticleSystem); not Unity's
// code. Nothing is drawn: renderers and materials keep the values written to them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => EngineHost.MainCamera();
    }

    public enum SpriteDrawMode
    {
        Simple,
        Sliced,
        Tiled
    }

    /// <summary>
    /// Placeholder art: a texture and nothing drawn.
    /// </summary>
    public class Texture : Object
    {
    }

    public sealed class Sprite : Object
    {
        public Texture texture { get; set; }
    }

    /// <summary>
    /// Shader property values by property id, as materials and property blocks keep them.
    /// </summary>
    public class ShaderProperties : Object
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => Values[nameID] = value;

        public void SetFloat(int nameID, float value) => Values[nameID] = value;

        public void SetTexture(int nameID, Texture value) => Values[nameID] = value;

        public Color GetColor(int nameID) => Values.TryGetValue(nameID, out object value) ? (Color)value : default;

        public float GetFloat(int nameID) => Values.TryGetValue(nameID, out object value) ? (float)value : 0f;

        public Texture GetTexture(int nameID) => Values.TryGetValue(nameID, out object value) ? (Texture)value : null;
    }

    public sealed class MaterialPropertyBlock : ShaderProperties
    {
    }

    public sealed class Material : ShaderProperties
    {
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                Ids[name] = id = Ids.Count;
            }

            return id;
        }
    }

    public sealed class SpriteRenderer : Component
    {
        private readonly ShaderProperties _properties = new ShaderProperties();

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public SpriteDrawMode drawMode { get; set; }

        public Vector2 size { get; set; }

        public int sortingOrder { get; set; }

        /// <summary>
        /// Fills the block with this renderer's values, replacing what it held.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Values.Clear();
            foreach (KeyValuePair<int, object> value in _properties.Values)
            {
                properties.Values[value.Key] = value.Value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _properties.Values.Clear();
            foreach (KeyValuePair<int, object> value in properties.Values)
            {
                _properties.Values[value.Key] = value.Value;
            }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>
    /// Colour and alpha keys blended linearly; before the first key and after the last the end
    /// keys hold.
    /// </summary>
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Any number of keys is kept in this stub, unlike Unity, which allows at most eight colour
        /// and eight alpha keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color color = Blend(colorKeys, k => k.time, k => k.color, time, Color.Lerp);
            color.a = Blend(alphaKeys, k => k.time, k => k.alpha, time, Mathf.Lerp);
            return color;
        }

        private static TValue Blend<TKey, TValue>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, TValue> valueOf, float time, Func<TValue, TValue, float, TValue> lerp)
        {
            TKey[] sorted = (TKey[])keys.Clone();
            Array.Sort(sorted, (a, b) => timeOf(a).CompareTo(timeOf(b)));
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= timeOf(sorted[i]))
                {
                    float span = timeOf(sorted[i]) - timeOf(sorted[i - 1]);
                    float t = span > 0f ? (time - timeOf(sorted[i - 1])) / span : 1f;
                    return lerp(valueOf(sorted[i - 1]), valueOf(sorted[i]), t);
                }
            }

            return valueOf(sorted[sorted.Length - 1]);
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Cubic Hermite segments between keys, with each key's tangents; the end keys hold outside.
    /// An empty curve evaluates to 0.
    /// </summary>
    public sealed class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys { get; set; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // Equal start and end times give an infinite or NaN slope here, unlike Unity, which
            // returns a one-key curve holding the start value.
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }

            if (time <= keys[0].time)
            {
                return keys[0].value;
            }

            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k0 = keys[i - 1];
                Keyframe k1 = keys[i];
                if (time <= k1.time)
                {
                    float span = k1.time - k0.time;
                    float t = (time - k0.time) / span;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * span * k0.outTangent
                           + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * span * k1.inTangent;
                }
            }

            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>
    /// Keeps its start colour and whether it was played; no particles are simulated.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private Color _startColor = Color.white;

        public MainModule main => new MainModule(this);

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public Color startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
