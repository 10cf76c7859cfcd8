// Stand-in for the Unity engine (UnityEngine.dll): only the types and members that the plug-in and its host call.
// Nothing is rendered. Values the real engine sets itself (time, screen size, batch mode, the current GUI event, a
// RectTransform's size and position) are set here by the host, and GUI keeps the labels of the last repaint.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// The engine destroys at the end of the frame; here a game object leaves its parent and stops at once.
        /// </summary>
        public static void Destroy(Object target)
        {
            var gameObject = target as GameObject;
            if (gameObject != null) { gameObject.transform.SetParent(null, false); gameObject.SetActive(false); }
        }
    }

    /// <summary>
    /// AddComponent calls the component's Awake, and SendMessage calls a method on every component, public or
    /// not, as the engine does.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            foreach (var type in components) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value) { _active = value; }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this; _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() { return (T)(object)_components.Find(delegate(Component component) { return component is T; }); }
        public void SendMessage(string methodName) { foreach (var component in _components.ToArray()) Call(component, methodName); }

        private static void Call(Component component, string name)
        {
            var method = component.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public Vector3 TransformPoint(Vector3 point) { return new Vector3(position.x + point.x, position.y + point.y, position.z + point.z); }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            if (parent != null) parent._children.Remove(this);
            parent = value;
            if (value != null) value._children.Add(this);
        }
    }

    /// <summary>
    /// rect is relative to the pivot, which sits at position; on a screen-space overlay canvas both are in screen
    /// pixels, so a rect of (-50, -50, 100, 100) at (200, 300) covers screen x 150..250 and y 250..350.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Rect rect { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }

        public void GetWorldCorners(Vector3[] corners)
        {
            var at = position;
            corners[0] = new Vector3(at.x + rect.xMin, at.y + rect.yMin, at.z);
            corners[1] = new Vector3(at.x + rect.xMin, at.y + rect.yMax, at.z);
            corners[2] = new Vector3(at.x + rect.xMax, at.y + rect.yMax, at.z);
            corners[3] = new Vector3(at.x + rect.xMax, at.y + rect.yMin, at.z);
        }
    }

    public sealed class Texture2D : Object
    {
        private Color32[] _pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; _pixels = new Color32[width * height]; }
        public int width { get; private set; }
        public int height { get; private set; }
        public void SetPixels32(Color32[] colors) { _pixels = (Color32[])colors.Clone(); }
        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        /// <summary>
        /// Each channel is clamped to 0..1 and rounded half to even, so 0.5 * 255 = 127.5 gives 128.
        /// </summary>
        public static implicit operator Color32(Color c) { return new Color32(Channel(c.r), Channel(c.g), Channel(c.b), Channel(c.a)); }
        private static byte Channel(float value) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
        public bool Overlaps(Rect other) { return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax; }
        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object other) { return other is Rect && this == (Rect)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ width.GetHashCode() << 4 ^ height.GetHashCode() << 6; }
        public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    }

    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Application
    {
        public static bool isBatchMode { get; set; }
    }

    public enum EventType
    {
        Repaint = 7
    }

    public sealed class Event
    {
        private static Event _current;
        public EventType type { get; set; }

        /// <summary>
        /// A new repaint starts an empty screen, so GUI.drawn holds what the last repaint drew.
        /// </summary>
        public static Event current
        {
            get { return _current; }
            set { _current = value; if (value.type == EventType.Repaint) GUI.drawn.Clear(); }
        }
    }

    public static class GUI
    {
        /// <summary>
        /// The stand-in renderer: each label of this repaint with its screen rectangle, for the host to read.
        /// </summary>
        public static readonly List<KeyValuePair<Rect, string>> drawn = new List<KeyValuePair<Rect, string>>();
        public static Color color { get; set; }
        public static int depth { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Label(Rect position, string text, GUIStyle style) { drawn.Add(new KeyValuePair<Rect, string>(position, text)); }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; }
        public TextAnchor alignment { get; set; }

        /// <summary>
        /// The stand-in's font: 7 pixels a character, 8 of padding and a 20 pixel line, so "Sumpf" is 43 by 20.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) { return new Vector2(content.text.Length * 7f + 8f, 20f); }
    }

    public sealed class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public enum TextAnchor
    {
        MiddleCenter = 4
    }
}
