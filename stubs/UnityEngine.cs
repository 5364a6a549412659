// Stand-in for UnityEngine, which can't be had here: a plain scene, box raycasts, kept GUI labels.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object
{
    private static int _nextId;
    private readonly int _id = ++_nextId;
    public virtual string name { get; set; }
    public int GetInstanceID() => _id;

    /// <summary>
    /// Removal happens at once here, while Unity destroys objects at the end of the frame.
    /// </summary>
    public static void Destroy(Object o)
    {
        if (o is Component c) { c.gameObject.Components.Remove(c); }
        else if (o is GameObject g) { GameObject.Scene.RemoveAll(x => x.transform.IsChildOf(g.transform)); }
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    public static readonly List<GameObject> Scene = new List<GameObject>();
    internal readonly List<Component> Components = new List<Component>();
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Transform transform { get; }
    public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); Scene.Add(this); }
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var g = new GameObject(type.ToString());
        g.AddComponent<MeshRenderer>();
        // A cylinder gets a box collider two units tall here; Unity gives it a capsule collider.
        g.AddComponent<BoxCollider>().size = new Vector3(1, type == PrimitiveType.Cylinder ? 2 : 1, 1);
        return g;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        Components.Add(new T { gameObject = this });
        return (T)Components[^1];
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
}

public class MonoBehaviour : Component { }

// Children follow their parents' positions and scales, not turns. Only roots are moved.
public class Transform : Component
{
    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    public Vector3 localEulerAngles { get; set; }
    /// <summary>
    /// worldPositionStays is ignored and only the parent changes; Unity keeps the world position
    /// when it is true.
    /// </summary>
    public void SetParent(Transform p, bool worldPositionStays) => parent = p;
    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
    public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : value - parent.position;
    }

    /// <summary>
    /// Stored on its own and not tied to localEulerAngles, unlike Unity, where forward follows the
    /// rotation.
    /// </summary>
    public Vector3 forward { get; set; } = new Vector3(0, 0, 1);

    public bool IsChildOf(Transform other) => this == other || (parent != null && parent.IsChildOf(other));
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public float sqrMagnitude => x * x + y * y + z * z;
    public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
}

public struct Vector2 { public Vector2(float x, float y) { } }
public struct Rect { public Rect(float x, float y, float width, float height) { } }

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf { public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max); }
/// <summary>
/// Settable here so the host can advance it; in Unity it is read-only.
/// </summary>
public static class Time { public static float unscaledTime { get; set; } }

public static class Input
{
    // The keys pressed this frame; Mouse0 is the left button.
    public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static bool GetMouseButtonDown(int button) => Down.Contains(KeyCode.Mouse0 + button);
}

public enum KeyCode { None, B, E, F, Q, R, Mouse0 }
public enum PrimitiveType { Cylinder, Cube }
public enum TextureFormat { RGBA32, RGBAFloat }
public enum TextAnchor { MiddleCenter }

public class Texture2D : Object
{
    private byte[] _data;
    private Color[] _pixels;
    public TextureFormat format { get; }
    public bool isReadable { get; private set; } = true;

    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) =>
        (this.format, _data) = (format, new byte[width * height * (format == TextureFormat.RGBAFloat ? 16 : 4)]);

    public Il2CppStructArray<byte> GetRawTextureData() => new Il2CppStructArray<byte>((byte[])_data.Clone());
    public void LoadRawTextureData(Il2CppStructArray<byte> data) => _data = (byte[])data.Array.Clone();
    public void SetPixels(Color[] colors) => _pixels = colors;
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) => isReadable &= !makeNoLongerReadable;
}

public class Sprite : Object { public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(); }
/// <summary>
/// Always returns a new shader; Unity returns null for a name it doesn't know.
/// </summary>
public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

public class Material : Object
{
    private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
    public Shader shader { get; }
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source) { shader = source.shader; _properties = new Dictionary<string, object>(source._properties); }
    public Color color { get => _properties.TryGetValue("_Color", out var c) ? (Color)c : default; set => _properties["_Color"] = value; }
    // Only the render pipeline's shaders have _BaseColor.
    public bool HasProperty(string property) => property != "_BaseColor" || shader.name.StartsWith("Universal Render Pipeline/");
    public void SetColor(string property, Color value) => _properties[property] = value;
    public void SetFloat(string property, float value) => _properties[property] = value;
    public void EnableKeyword(string keyword) => _properties[keyword] = true;
}

public class MeshRenderer : Component { public Material sharedMaterial { get; set; } }
public class Light : Component { public float range, intensity; public Color color; }
/// <summary>
/// Set by hand here; in Unity it is read-only and found by the MainCamera tag.
/// </summary>
public class Camera : Component { public static Camera main { get; set; } }
public class Collider : Component { }
public class BoxCollider : Collider { public Vector3 center, size; }

public struct RaycastHit
{
    public Vector3 point;
    public Collider collider;
    public Transform transform => collider.transform;
}

public static class Physics
{
    // The nearest active box collider that the ray enters within maxDistance.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
    {
        hit = default;
        foreach (var box in Object.FindObjectsOfType<BoxCollider>())
        {
            Vector3 o = origin - box.transform.TransformPoint(box.center), half = Vector3.Scale(box.transform.lossyScale, box.size) * 0.5f;
            float near = 0f, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float h = Math.Abs(Axis(half, i)), a = (-h - Axis(o, i)) / Axis(direction, i), b = (h - Axis(o, i)) / Axis(direction, i);
                (near, far) = (Math.Max(near, Math.Min(a, b)), Math.Min(far, Math.Max(a, b)));
            }
            // A ray that starts inside a box doesn't hit it.
            if (near > far || near <= 0f) { continue; }
            maxDistance = near;
            hit = new RaycastHit { point = origin + direction * near, collider = box };
        }
        return hit.collider != null;
    }

    private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
}

public class GUIStyle
{
    public TextAnchor alignment;
    public GUIStyle(GUIStyle other = null) { alignment = other?.alignment ?? default; }
}

public class GUISkin { public GUIStyle label = new GUIStyle(); }

public static class GUI
{
    public static readonly List<string> Drawn = new List<string>();
    public static GUISkin skin { get; } = new GUISkin();
    /// <summary>
    /// Only records the text in Drawn; nothing is drawn.
    /// </summary>
    public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(text);
}

/// <summary>
/// Fixed sizes here; Unity reports the actual window size.
/// </summary>
public static class Screen { public static int width => 1920; public static int height => 1080; }
