// Stand-in for Unity's rendering components and assets (UnityEngine): Renderer and its kinds
// (SpriteRenderer, MeshRenderer, LineRenderer, TrailRenderer), Sprite, Texture/Texture2D,
// Material, ParticleSystem, Camera (projection for the screen), Screen, Animator, Gizmos.
// Nothing is drawn: the components hold their state; the Camera converts between world,
// viewport and screen coordinates with a screen of Screen.width x Screen.height pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    /// <summary>A blank texture of a given size (no pixels are kept).</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>A blank placeholder sprite: a rectangle of a texture, with its pivot and pixels per unit.</summary>
    public sealed class Sprite : Object
    {
        private Texture2D textureValue;
        private Rect rectValue;
        private Vector2 pivotValue;
        private float pixelsPerUnitValue = 100f;

        private Sprite() { }

        public Texture2D texture { get { return textureValue; } }
        public Rect rect { get { return rectValue; } }
        /// <summary>In pixels, from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return pivotValue; } }
        public float pixelsPerUnit { get { return pixelsPerUnitValue; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        /// <summary>pivot is relative to the rect (0..1), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                name = texture == null ? "Sprite" : texture.name,
                textureValue = texture,
                rectValue = rect,
                pivotValue = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnitValue = pixelsPerUnit,
            };
        }
    }

    /// <summary>A material: a name and the named colours set on it.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        internal Material(string name) { this.name = name; }

        /// <summary>A copy of the source material (name and properties).</summary>
        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) throw new ArgumentNullException(nameof(source));
            name = source.name;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public Color GetColor(string propertyName)
        {
            Color c;
            return colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }
    }

    /// <summary>Base of the renderers. Unity's Renderer is a Component with its own enabled flag.</summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials;
        [SerializeField] private int m_SortingOrder;
        [NonSerialized] private Material[] instances;

        internal Renderer() { m_Materials = new[] { new Material(DefaultMaterialName) }; }

        internal virtual string DefaultMaterialName { get { return "Default-Material"; } }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); instances = null; }
        }

        /// <summary>The renderer's own copy of its first material (made on first use, as in Unity).</summary>
        public Material material
        {
            get { var m = materials; return m.Length == 0 ? null : m[0]; }
            set { sharedMaterial = value; instances = (Material[])m_Materials.Clone(); }
        }

        /// <summary>The renderer's own copies of its materials (made on first use, as in Unity).</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null)
                {
                    instances = new Material[m_Materials.Length];
                    for (var i = 0; i < m_Materials.Length; i++)
                        instances[i] = m_Materials[i] == null ? null : new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    m_Materials = (Material[])instances.Clone();
                }
                return (Material[])instances.Clone();
            }
            set { sharedMaterials = value; instances = (Material[])m_Materials.Clone(); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;

        internal override string DefaultMaterialName { get { return "Sprites-Default"; } }

        public Sprite sprite { get; set; }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        internal override string DefaultMaterialName { get { return "Default-Line"; } }

        /// <summary>Growing keeps the positions and adds zeros; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        /// <summary>Sets the first min(positionCount, positions.Length) positions.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    public class TrailRenderer : Renderer
    {
        internal override string DefaultMaterialName { get { return "Default-Line"; } }

        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;

        /// <summary>Removes the trail's points (none are kept: nothing to do).</summary>
        public void Clear() { }
    }

    /// <summary>A particle system: its play state and modules (no particles are simulated).
    /// A system plays on awake when main.playOnAwake; one that does not loop stops playing
    /// after main.duration plus main.startLifetimeMultiplier seconds.</summary>
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private bool m_ColorOverLifetimeEnabled;
        [SerializeField] private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);
        [NonSerialized] private bool playing;
        [NonSerialized] private float playStart;

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public bool loop { get { return system.m_Looping; } set { system.m_Looping = value; } }
            public float duration { get { return system.m_Duration; } set { system.m_Duration = value; } }
            public bool playOnAwake { get { return system.m_PlayOnAwake; } set { system.m_PlayOnAwake = value; } }
            public float startLifetimeMultiplier { get { return system.m_StartLifetime; } set { system.m_StartLifetime = value; } }
            public MinMaxGradient startColor { get { return system.m_StartColor; } set { system.m_StartColor = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.m_ColorOverLifetimeEnabled; } set { system.m_ColorOverLifetimeEnabled = value; } }
            public MinMaxGradient color { get { return system.m_ColorOverLifetime; } set { system.m_ColorOverLifetime = value; } }
        }

        public enum GradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private GradientMode m_Mode;
            [SerializeField] private Color m_ColorMin;
            [SerializeField] private Color m_ColorMax;
            [SerializeField] private Gradient m_GradientMin;
            [SerializeField] private Gradient m_GradientMax;

            public MinMaxGradient(Color color) : this() { m_Mode = GradientMode.Color; m_ColorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = GradientMode.Gradient; m_GradientMax = gradient; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = GradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { m_Mode = GradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; }

            public GradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
            public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public MainModule main { get { return new MainModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing && (m_Looping || Time.time - playStart < m_Duration + m_StartLifetime); } }
        public bool isStopped { get { return !isPlaying; } }

        private void Awake() { if (m_PlayOnAwake) Begin(); }

        private void Begin()
        {
            if (isPlaying) return;
            playing = true;
            playStart = Time.time;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var s in Systems(withChildren)) s.Begin(); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var s in Systems(withChildren)) s.playing = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    /// <summary>The screen: its size in pixels (default 1280 x 720; the host sets it with SetResolution).</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>A camera looking along its forward (+z) axis. The viewport is the whole screen
    /// (Screen.width x Screen.height pixels). Orthographic by default (the 2D project's camera):
    /// orthographicSize is half the view's height in world units.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_FieldOfView = 60f;

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.0196f);
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Host.Engine.Live())
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (var c in go.components)
                        if (c is Camera cam && cam.enabled && !cam.destroyed) return cam;
                }
                return null;
            }
        }

        private float HalfHeight(float z)
        {
            return m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5 * Math.PI / 180.0) * z;
        }

        /// <summary>x, y in 0..1 across the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfHeight(local.z);
            if (half == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * half * aspect), 0.5f + local.y / (2f * half), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half * aspect, (position.y - 0.5f) * 2f * half, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(pixelWidth == 0 ? 0f : position.x / pixelWidth, pixelHeight == 0 ? 0f : position.y / pixelHeight, position.z);
        }

        /// <summary>Pixels from the bottom-left corner; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        /// <summary>z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
    }

    /// <summary>An animator holding its parameters (no state machine is run).</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] private string state;

        public float speed { get; set; } = 1f;

        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get(name, false); }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return Get(name, 0); }

        /// <summary>Records the state played (see the host's CurrentState).</summary>
        public void Play(string stateName) { state = stateName; }
        public void Play(string stateName, int layer) { state = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }

        /// <summary>Host API (not Unity): the last state name given to Play.</summary>
        public string CurrentState { get { return state; } }

        private T Get<T>(string name, T fallback)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is T t ? t : fallback;
        }
    }

    /// <summary>Editor gizmos: drawing does nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
