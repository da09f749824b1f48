// Stand-in for Unity's rendering components and assets (UnityEngine): Renderer and its kinds
// (SpriteRenderer, MeshRenderer, LineRenderer, TrailRenderer), Sprite, Texture/Texture2D,
// Material, ParticleSystem, Camera (projection for the screen), Screen, Gizmos.
// Nothing is drawn: the components hold their state; the Camera converts between world,
// viewport and screen coordinates with a screen of Screen.width x Screen.height pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object
{
    public int height { get; set; }
}

// A blank texture of a given size (no pixels are kept).
public class Texture2D : Texture
{
    public Texture2D(int width, int height) => this.height = height;
}

// A blank placeholder sprite of a texture, with its pixels per unit.
public sealed class Sprite : Object
{
    private Sprite() { }

    public Texture2D texture { get; private set; }
    public float pixelsPerUnit { get; private set; } = 100f;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
        new Sprite { name = texture == null ? "Sprite" : texture.name, texture = texture, pixelsPerUnit = pixelsPerUnit };
}

// A material: a name and the named colours set on it.
public class Material : Object
{
    private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
    internal Material(string name) => this.name = name;

    // A copy of the source material (name and properties).
    public Material(Material source)
    {
        if (ReferenceEquals(source, null)) throw new ArgumentNullException(nameof(source));
        name = source.name;
        foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
    }

    public void SetColor(string propertyName, Color value) => colors[propertyName] = value;
}

// Base of the renderers. Unity's Renderer is a Component with its own enabled flag.
public class Renderer : Component
{
    [SerializeField] private bool m_Enabled = true;
    [SerializeField] private Material[] m_Materials;

    internal Renderer() => m_Materials = new[] { new Material(DefaultMaterialName) };
    internal virtual string DefaultMaterialName => "Default-Material";

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public Material[] sharedMaterials => (Material[])m_Materials.Clone();
    public Material material { set => m_Materials = new[] { value }; }
}

public class SpriteRenderer : Renderer
{
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private Sprite m_Sprite;
    internal override string DefaultMaterialName => "Sprites-Default";
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public Color color { get => m_Color; set => m_Color = value; }
}

public class MeshRenderer : Renderer { }

public class LineRenderer : Renderer
{
    [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
    internal override string DefaultMaterialName => "Default-Line";
    // Sets the first min(positionCount, positions.Length) positions.
    public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
}

public class TrailRenderer : Renderer
{
    internal override string DefaultMaterialName => "Default-Line";
    // Removes the trail's points (none are kept: nothing to do).
    public void Clear() { }
}

// A particle system: its play state (no particles are simulated). It plays on awake when
// m_PlayOnAwake; one that does not loop stops playing after m_Duration + m_StartLifetime seconds.
public sealed class ParticleSystem : Component
{
    [SerializeField] private bool m_Looping = true;
    [SerializeField] private float m_Duration = 5f;
    [SerializeField] private bool m_PlayOnAwake = true;
    [SerializeField] private float m_StartLifetime = 5f;
    [SerializeField] private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);
    [NonSerialized] private bool playing;
    [NonSerialized] private float playStart;

    public struct ColorOverLifetimeModule
    {
        private readonly ParticleSystem system;
        internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;
        public MinMaxGradient color { set => system.m_ColorOverLifetime = value; }
    }

    [Serializable]
    public struct MinMaxGradient
    {
        [SerializeField] private Color m_ColorMax;
        [SerializeField] private Gradient m_GradientMax;

        public MinMaxGradient(Color color) : this() => m_ColorMax = color;
        public MinMaxGradient(Gradient gradient) : this() => m_GradientMax = gradient;
    }

    public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

    public bool isPlaying => playing && (m_Looping || Time.time - playStart < m_Duration + m_StartLifetime);
    private void Awake() { if (m_PlayOnAwake) Begin(); }

    private void Begin()
    {
        if (isPlaying) return;
        playing = true;
        playStart = Time.time;
    }

    public void Play() => Play(true);
    public void Play(bool withChildren) { foreach (var s in Systems(withChildren)) s.Begin(); }
    public void Stop() => Stop(true);
    public void Stop(bool withChildren) { foreach (var s in Systems(withChildren)) s.playing = false; }
    private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
}

// The screen: its size in pixels.
public static class Screen
{
    public static int width { get; } = 1280;
    public static int height { get; } = 720;
}

// A camera looking along its forward (+z) axis. The viewport is the whole screen. Orthographic
// by default (the 2D project's camera): orthographicSize is half the view's height in world units.
public sealed class Camera : Behaviour
{
    [SerializeField] private bool m_Orthographic = true;
    [SerializeField] private float m_OrthographicSize = 5f;
    [SerializeField] private float m_FieldOfView = 60f;
    public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;
    public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

    // The first enabled camera, on an active object, tagged "MainCamera".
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

    private float HalfHeight(float z) => m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5 * Math.PI / 180.0) * z;

    // x, y in 0..1 across the view; z is the distance in front of the camera.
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

    public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

    public Vector3 ScreenToViewportPoint(Vector3 position) =>
        new Vector3(pixelWidth == 0 ? 0f : position.x / pixelWidth, pixelHeight == 0 ? 0f : position.y / pixelHeight, position.z);

    // Pixels from the bottom-left corner; z is the distance in front of the camera.
    public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

    // z is the distance in front of the camera.
    public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
}

// Editor gizmos: drawing does nothing.
public static class Gizmos
{
    public static Color color { get; set; } = Color.white;
    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawWireSphere(Vector3 center, float radius) { }
}
