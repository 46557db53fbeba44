// Stand-in for the Unity engine (UnityEngine): objects, components and messages as the engine
// sends them (Awake when added, OnDestroy when destroyed, Update and LateUpdate once a frame), with
// plain translation-only geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine {
    public class Object {
        /// <summary>
        /// Removes the object at once, so it is gone before the next line runs. Unity destroys
        /// objects only after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object target) { target.Remove(); }
        internal virtual void Remove() { }
    }
    public sealed class GameObject : Object {
        readonly List<Component> components = new();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name, params Type[] types) {
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in types) if (type != typeof(RectTransform)) AddComponent(type);
        }
        public void SetActive(bool value) { activeSelf = value; }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        Component AddComponent(Type type) {
            // Awake is sent at once even when the object is inactive. Unity holds Awake back until
            // the object becomes active.
            var component = (Component)Activator.CreateInstance(type, true); component.gameObject = this; components.Add(component);
            if (component is MonoBehaviour behaviour) behaviour.Added();
            return component;
        }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        internal void Forget(Component component) { components.Remove(component); }
        internal override void Remove() { foreach (var child in transform.children.ToArray()) child.gameObject.Remove(); foreach (var component in components.ToArray()) component.Remove(); transform.SetParent(null, false); }
    }
    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        /// <summary>
        /// Inactive children are searched too. Unity's GetComponentInChildren with no arguments
        /// skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class { var found = GetComponent<T>(); foreach (var child in transform.children) found ??= child.GetComponentInChildren<T>(); return found; }
        internal override void Remove() { gameObject.Forget(this); }
    }
    public class Behaviour : Component { public bool enabled { get; set; } = true; }
    public class MonoBehaviour : Behaviour {
        static readonly List<MonoBehaviour> live = new();
        internal void Added() { live.Add(this); Send("Awake"); }
        internal override void Remove() { base.Remove(); if (live.Remove(this)) Send("OnDestroy"); }
        void Send(string message) { GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
        // The host runs each frame through here.
        public static void RunFrame() {
            Time.frameCount++;
            // Only Update and LateUpdate are sent each frame, and no Start or OnEnable ever
            // reaches a behaviour here. Unity sends Start before a behaviour's first Update.
            foreach (var message in new[] { "Update", "LateUpdate" }) foreach (var behaviour in live.ToArray()) if (live.Contains(behaviour) && behaviour.enabled && behaviour.gameObject.activeInHierarchy) behaviour.Send(message);
        }
    }
    public class Transform : Component {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        /// <summary>
        /// worldPositionStays is ignored, and the transform keeps its local values. Unity, given
        /// true, changes them so the world position stays the same.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays) { parent?.children.Remove(this); parent = value; value?.children.Add(this); }
        // Where this transform's origin stands in its parent's space; a plain transform sits on its parent's.
        internal virtual Vector2 localOrigin => Vector2.zero;
        Vector2 origin => parent == null ? localOrigin : parent.origin + localOrigin;
        public Vector3 TransformPoint(Vector3 point) { return point + origin; }
        public Vector3 InverseTransformPoint(Vector3 point) { return point - origin; }
    }
    public sealed class RectTransform : Transform {
        static readonly Vector2 Half = new(.5f, .5f);
        public Vector2 anchorMin = Half, anchorMax = Half, pivot = Half, sizeDelta, anchoredPosition;
        public Vector2 offsetMin { get => anchoredPosition - Scale(sizeDelta, pivot); set => Place(value, offsetMax); }
        public Vector2 offsetMax { get => anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); set => Place(offsetMin, value); }
        void Place(Vector2 min, Vector2 max) { sizeDelta = max - min; anchoredPosition = min + Scale(sizeDelta, pivot); }
        static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        Rect parentRect => parent is RectTransform owner ? owner.rect : default;
        // The rect around the pivot: the anchors' share of the parent's size, plus sizeDelta.
        public Rect rect { get { var size = Scale(parentRect.size, anchorMax - anchorMin) + sizeDelta; return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y); } }
        internal override Vector2 localOrigin { get { var area = parentRect; return area.min + Scale(area.size, anchorMin + Scale(anchorMax - anchorMin, pivot)) + anchoredPosition; } }
        public void GetWorldCorners(Vector3[] corners) {
            var area = rect;
            corners[0] = TransformPoint(new Vector2(area.xMin, area.yMin)); corners[1] = TransformPoint(new Vector2(area.xMin, area.yMax));
            corners[2] = TransformPoint(new Vector2(area.xMax, area.yMax)); corners[3] = TransformPoint(new Vector2(area.xMax, area.yMin));
        }
    }
    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static Vector2 one => new(1f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static implicit operator Vector3(Vector2 value) { return new Vector3(value.x, value.y, 0f); }
    }
    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }
    public struct Vector4 { public static Vector4 zero => default; }
    public struct Color { public Color(float r, float g, float b, float a = 1f) { } }
    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x; public float yMin => y; public float xMax => x + width; public float yMax => y + height;
        public Vector2 min => new(x, y); public Vector2 size => new(width, height); public Vector2 center => new(x + width / 2f, y + height / 2f);
    }
    public struct Bounds {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => new(center.x - size.x / 2f, center.y - size.y / 2f, center.z - size.z / 2f);
    }
    public static class Mathf {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
    }
    public static class Time { public static int frameCount { get; internal set; } }
    public class Sprite : Object { }
    public class Material : Object { }
}
namespace UnityEngine.Events {
    public class UnityEvent<T> {
        Action<T> listeners;
        public void AddListener(Action<T> call) { listeners += call; }
        public void Invoke(T value) { listeners?.Invoke(value); }
    }
}
// The plug-in names this namespace in a using directive only.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
