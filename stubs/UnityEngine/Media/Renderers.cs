// Stand-in for the Unity engine: renderers, materials, shaders, textures and gradients (state holders, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Renderer : Component {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private Material instance;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set => m_Material = value; }

        /// <summary>The first read makes a copy of the shared material for this renderer only and puts it in place;
        /// later reads give the same copy while it stays assigned.</summary>
        public Material material {
            get {
                if (m_Material == null) return null;
                if (!ReferenceEquals(m_Material, instance)) {
                    instance = new Material(m_Material);
                    instance.name = m_Material.name + " (Instance)";
                    m_Material = instance;
                }
                return instance;
            }
            set => m_Material = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        [SerializeField] private Color m_Color = Color.white;
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class LineRenderer : Renderer {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];

        public int positionCount {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }

    public class TrailRenderer : Renderer {
        [SerializeField] private Gradient m_ColorGradient = new Gradient();
        public Gradient colorGradient { get => m_ColorGradient; set => m_ColorGradient = value; }
        /// <summary>The stand-in keeps no trail points, so there is nothing to remove.</summary>
        public void Clear() { }
    }

    public class SkinnedMeshRenderer : Renderer {
        [SerializeField] private List<float> m_BlendShapeWeights = new List<float>();

        /// <summary>
        /// Any non-negative index is accepted, and the list grows with zero weights up to that
        /// index, because no mesh here sets how many blend shapes exist. In Unity the blend shape
        /// count comes from the renderer's shared mesh.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value) {
            while (m_BlendShapeWeights.Count <= index) m_BlendShapeWeights.Add(0f);
            m_BlendShapeWeights[index] = value;
        }
        public float GetBlendShapeWeight(int index) { return index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f; }
    }

    public class Shader : Object {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name) {
            lock (ids) {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Any name gives a new Shader here, even a name that matches no shader, and two calls with
        /// the same name give two different objects. Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>Keeps the properties set on it; "_Color" (white) and "_MainTex" always exist.</summary>
    public class Material : Object {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            colors[ColorId] = Color.white;
        }

        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
        }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int id) {
            return id == ColorId || id == MainTexId || colors.ContainsKey(id) || floats.ContainsKey(id)
                || textures.ContainsKey(id) || offsets.ContainsKey(id);
        }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) { return colors.TryGetValue(id, out var c) ? c : new Color(0, 0, 0, 0); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int id, Color value) { colors[id] = value; }

        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out var f) ? f : 0f; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int id, float value) { floats[id] = value; }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int id) { return textures.TryGetValue(id, out var t) ? t : null; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int id, Texture value) { textures[id] = value; }

        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int id) { return offsets.TryGetValue(id, out var v) ? v : Vector2.zero; }
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int id, Vector2 value) { offsets[id] = value; }
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture {
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }
        /// <summary>Nothing is drawn, so there is no restore to expect.</summary>
        public void MarkRestoreExpected() { }
    }

    [Serializable]
    public struct GradientColorKey {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys blended linearly; by default white and opaque all along.</summary>
    [Serializable]
    public class Gradient {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = Sorted(value, k => k.time); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = Sorted(value, k => k.time); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time) {
            Color c = Blend(m_ColorKeys, time, k => k.time, k => k.color, Color.Lerp, Color.white);
            c.a = Blend(m_AlphaKeys, time, k => k.time, k => k.alpha, Mathf.Lerp, 1f);
            return c;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time) {
            var copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        private static V Blend<K, V>(K[] keys, float t, Func<K, float> time, Func<K, V> value, Func<V, V, float, V> lerp, V none) {
            if (keys == null || keys.Length == 0) return none;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++) {
                if (t <= time(keys[i])) {
                    float span = time(keys[i]) - time(keys[i - 1]);
                    return lerp(value(keys[i - 1]), value(keys[i]), span > 0 ? (t - time(keys[i - 1])) / span : 1f);
                }
            }
            return value(keys[keys.Length - 1]);
        }
    }
}
