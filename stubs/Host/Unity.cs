// Plain stand-in for the Unity engine (UnityEngine): just the members that the mod and the
// stand-in host call. Objects live in memory; nothing is drawn, no physics or frame loop runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> s_live = new();
        private bool _destroyed;

        public virtual string name { get; set; } = "";

        public Object() => s_live.Add(this);

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static Object Alive(Object o) => o is null || o._destroyed ? null : o;

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only GameObjects can be cloned here. Any other Object, such as a Component or
            // ScriptableObject, fails this cast with InvalidCastException, while Unity's
            // Instantiate copies those too (a Component by cloning its whole GameObject).
            GameObject clone = Clone((GameObject)(Object)original, null);
            clone.name = original.name + "(Clone)";
            clone.Wake();
            return (T)(Object)clone;
        }

        private static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject clone = new(original.name);
            clone.SetActive(original.activeSelf);
            clone.transform.position = original.transform.position;
            clone.transform.SetParent(parent);
            foreach (Component component in original.components)
            {
                // The copy is shallow: reference fields are shared with the original, and
                // references to objects inside the cloned hierarchy still point at the original's
                // objects. Unity remaps such references to the matching clones.
                Component copy = (Component)component.MemberwiseClone();
                copy.awoken = false;
                s_live.Add(copy);
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            foreach (Transform child in original.transform.children.ToList())
            {
                Clone(child.gameObject, clone.transform);
            }
            return clone;
        }

        /// <summary>
        /// Destruction happens at once, including OnDestroy and removal from the parent. Unity's
        /// Destroy defers it until after the current frame's update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToList()) Destroy(child.gameObject);
                foreach (Component component in gameObject.components.ToList()) Destroy(component);
                gameObject.transform.SetParent(null);
            }
            else if (obj is Component component)
            {
                component.Send("OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj._destroyed = true;
            s_live.Remove(obj);
        }

        internal static IEnumerable<T> Live<T>() => s_live.OfType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal readonly bool isPrefab;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool isPrefab)
        {
            this.name = name;
            this.isPrefab = isPrefab;
            // This Transform is kept outside components, so GetComponent<Transform>() and
            // GetComponents<Component>() don't return it, unlike Unity, where every GameObject's
            // Transform is one of its components.
            transform = new Transform { gameObject = this };
        }

        // As in Unity, a scene object's components wake when it first becomes active.
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) Wake();
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        internal void Wake()
        {
            if (isPrefab) return;
            foreach (Component component in GetComponentsInChildren<Component>(false).Where(c => !c.awoken))
            {
                component.awoken = true;
                component.Send("Awake");
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        // Calls a message method (Awake, OnDestroy, OnCollisionEnter, ...) on each component that has it.
        public void SendMessage(string methodName, object value)
        {
            // A message that no component implements is silently dropped here. Unity's
            // SendMessage, with its default options, logs an error when there is no receiver.
            foreach (Component component in components.ToList()) component.Send(methodName, value);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Send(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null);
            method?.Invoke(this, args);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(instance, null);
            return instance;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        /// <summary>
        /// This is a plain stored vector: setting a parent doesn't make it relative, and moving a
        /// parent leaves its children's positions unchanged, unlike Unity's world-space position.
        /// </summary>
        public Vector3 position;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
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

        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            if (distance <= maxDistanceDelta || distance == 0f) return target;
            float t = maxDistanceDelta / distance;
            return new Vector3(current.x + (target.x - current.x) * t, current.y + (target.y - current.y) * t, current.z + (target.z - current.z) * t);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Time
    {
        // Set by the host before each frame.
        public static float deltaTime;
    }

    public static class Random
    {
        private static readonly System.Random s_random = new();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned, although Unity's
        /// float Range can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        // t is kept between 0 and 1.
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Resources
    {
        // Every live object, prefabs included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>().ToArray();
    }

    public class Sprite : Object { }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) => this.shader = shader;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public class Rigidbody : Component
    {
        public RigidbodyInterpolation interpolation;
    }

    public enum RigidbodyInterpolation { None, Interpolate }

    public class Collision
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    // The placeholder bundle is text: one object a line, "path: Component, Component", a child's
    // path joined with '/'. Its prefabs are built with the named components; nothing wakes.
    public class AssetBundle
    {
        private readonly Dictionary<string, GameObject> _objects = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new();
            using StreamReader reader = new(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] parts = line.Split(':');
                string path = parts[0].Trim();
                int slash = path.LastIndexOf('/');
                GameObject gameObject = new(path.Substring(slash + 1), true);
                if (slash >= 0) gameObject.transform.SetParent(bundle._objects[path.Substring(0, slash)].transform);
                foreach (string typeName in parts[1].Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
                {
                    gameObject.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null));
                }
                bundle._objects[path] = gameObject;
            }
            return bundle;
        }

        /// <summary>
        /// A name that isn't in the bundle throws KeyNotFoundException here, where Unity's
        /// LoadAsset returns null.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => (T)(Object)_objects[name];
    }
}
