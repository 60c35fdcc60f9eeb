// Stand-in for the Unity engine (UnityEngine): plain objects, components, a transform tree with
// RectTransform layout (translation only) and one frame call. Not Unity; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, == is not overloaded, so a destroyed object still compares unequal to null;
    /// Destroy only drops it from Live.
    /// </summary>
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        public Object() { Live.Add(this); }

        public virtual string name { get; set; }

        public static void Destroy(Object obj)
        {
            // Destruction is immediate, and OnDestroy runs during this call, while Unity defers it
            // to the end of the frame. Destroying anything but a GameObject only removes it from
            // Live and leaves it attached.
            if (!Live.Remove(obj) || !(obj is GameObject go)) return;
            go.transform.SetParent(null);
            foreach (Transform child in go.transform) Destroy(child.gameObject);
            foreach (Component c in go.Components)
            {
                Live.Remove(c);
                if (c is MonoBehaviour) c.Call("OnDestroy");
            }
        }

        /// <summary>Copies the original's GameObject with its children and components; fields that
        /// pointed inside the original point at the matching copy.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            GameObject go = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Copy(go, copies);
            foreach (Object o in copies.Values)
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(o) is Object v && copies.TryGetValue(v, out Object c)) f.SetValue(o, c);
            // Copies are shallow clones whose Awake is never called, unlike Unity, which runs
            // Awake on the new active components.
            copy.transform.SetParent(parent, false);
            return (T)copies[original];
        }

        private static GameObject Copy(GameObject go, Dictionary<Object, Object> copies)
        {
            var copy = (GameObject)go.MemberwiseClone();
            copy.Components = new List<Component>();
            copies[go] = copy;
            Live.Add(copy);
            foreach (Component c in go.Components)
            {
                var cc = (Component)c.MemberwiseClone();
                if (cc is Transform t) t.Children = new List<Transform>();
                copies[c] = cc;
                copy.Components.Add(cc);
                Live.Add(cc);
            }
            foreach (Transform child in go.transform)
                ((Transform)copies[go.transform]).Children.Add(Copy(child.gameObject, copies).transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> Components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Add(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) Add(t);
        }

        public int layer { get; set; }
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity would also run OnEnable or OnDisable, and Awake on first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

        private Component Add(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            // Awake runs even when the GameObject is inactive, and OnEnable and Start are never
            // called, unlike Unity.
            if (c is MonoBehaviour) c.Call("Awake");
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            transform.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (!includeInactive && !gameObject.activeInHierarchy) return found.ToArray();
            found.AddRange(gameObject.Components.OfType<T>());
            foreach (Transform child in transform) found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T c) return c;
            return default;
        }

        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled triggers no OnEnable or OnDisable here.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored and the local layout is kept, whereas Unity, given true,
        /// adjusts it to hold the world position.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        /// <summary>
        /// Only direct children match, by exact name; Unity also accepts slash-separated paths.
        /// </summary>
        public Transform Find(string name) => Children.FirstOrDefault(c => c.name == name);

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        /// <summary>Where this transform's own origin lies on the screen.</summary>
        internal Vector2 WorldOrigin => (parent?.WorldOrigin ?? Vector2.zero) + LocalPosition;

        internal virtual Vector2 LocalPosition => Vector2.zero;

        internal virtual Rect LocalRect => new Rect(0f, 0f, 0f, 0f);

        /// <summary>
        /// Translation only; Unity also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position) => (Vector2)position - WorldOrigin;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set => SetEdges(value, offsetMax);
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set => SetEdges(offsetMin, value);
        }

        private void SetEdges(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
        }

        public Rect rect
        {
            get
            {
                Rect area = parent?.LocalRect ?? new Rect(0f, 0f, 0f, 0f);
                Vector2 size = Vector2.Scale(area.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override Rect LocalRect => rect;

        // the pivot's place in the parent: the anchors' point at the pivot's share, plus anchoredPosition
        internal override Vector2 LocalPosition
        {
            get
            {
                Rect area = parent?.LocalRect ?? new Rect(0f, 0f, 0f, 0f);
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(area.x, area.y) + Vector2.Scale(area.size, anchor) + anchoredPosition;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, on the screen.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector2 o = WorldOrigin;
            corners[0] = new Vector3(o.x + r.xMin, o.y + r.yMin, 0f);
            corners[1] = new Vector3(o.x + r.xMin, o.y + r.yMax, 0f);
            corners[2] = new Vector3(o.x + r.xMax, o.y + r.yMax, 0f);
            corners[3] = new Vector3(o.x + r.xMax, o.y + r.yMin, 0f);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Material : Object
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get => x; set { width += x - value; x = value; } }
        public float yMin { get => y; set { height += y - value; y = value; } }
        public float xMax { get => x + width; set => width = value - x; }
        public float yMax { get => y + height; set => height = value - y; }
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public Vector2 size => new Vector2(width, height);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public override string ToString() => FormattableString.Invariant($"({x}, {y})");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>The engine's frame: advances the clock and runs Update on every active behaviour.</summary>
        public static void Frame(float seconds)
        {
            unscaledDeltaTime = seconds;
            time += seconds;
            foreach (MonoBehaviour b in Object.Live.OfType<MonoBehaviour>().ToList())
                if (b.enabled && Object.Live.Contains(b) && b.gameObject.activeInHierarchy) b.Call("Update");
        }
    }
}
