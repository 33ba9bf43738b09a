// Stand-in for the Unity engine's scripting API (UnityEngine): objects, components, maths, time,
// logging, PlayerPrefs, Resources and the few physics and rendering parts the scripts touch. It is
// not Unity: there is no renderer and no physics response; World runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's objects on plain C# classes: each GameObject joins the World that is
    /// current when it is made, Destroy queues objects for that world's end of frame, and destroyed
    /// objects compare equal to null. Instantiate clones a hierarchy by reflection and points
    /// references into the copy. Every message call, Awake included, goes through World.
    /// </summary>
    public class Object
    {
        string objectName = "";
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.objectName : objectName; }
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && this == null; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return Clone(original, parent, worldPositionStays, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, false, go => { go.transform.position = position; go.transform.rotation = rotation; });
        }

        /// <summary>
        /// Clones the hierarchy into the current world; fields that point inside the original point at
        /// the clone's parts. setup runs before Awake.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Action<GameObject> setup) where T : Object
        {
            var source = original is Component comp ? comp.gameObject : original as GameObject;
            var map = new Dictionary<object, object>();
            var copy = CloneObject(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            }
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            setup?.Invoke(copy);
            if (copy.world != null && copy.activeInHierarchy) copy.world.AwakeAll(copy);
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag };
            copy.active = source.active;
            map[source] = copy;
            foreach (var c in source.components)
            {
                map[c] = c is Transform ? copy.AddComponent(c.GetType()) : copy.AddComponentRaw(c.GetType());
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneObject(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Copies every instance field not marked NonSerialized, private ones included,
                    // whereas Unity copies only public or SerializeField fields of types it can
                    // serialize. Dictionaries are copied too, with their keys and values left
                    // pointing at the original's objects.
                    if (!f.IsNotSerialized) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
                case IDictionary dict:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) newDict[e.Key] = e.Value;
                    return newDict;
                default: return value;
            }
        }

        /// <summary>Deferred to the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) World.Current?.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : (GameObject)target;
            // Marks the top of the hierarchy even when target is a child; Unity acts only on root
            // objects and warns for others.
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return World.Current?.ActiveObjects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal bool keepOnLoad;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal World world;
        [NonSerialized] Transform ownTransform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            world = World.Current;
            AddComponent<Transform>();
            world?.objects.Add(this);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only sets the flag. No OnEnable or OnDisable is sent, and a first Awake waits for the
        /// next World.Step, while Unity calls it during SetActive(true).
        /// </summary>
        public void SetActive(bool value) { active = value; }
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>A Transform type replaces the object's transform, as RectTransform does in Unity.</summary>
        public Component AddComponent(Type type)
        {
            // Adding a component sends no Awake here; it comes at the next World.Step, while Unity
            // calls Awake inside AddComponent on an active object.
            if (!typeof(Transform).IsAssignableFrom(type)) return AddComponentRaw(type);
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            if (ownTransform != null)
            {
                t.localPosition = ownTransform.localPosition;
                t.rotation = ownTransform.rotation;
                t.parentTransform = ownTransform.parentTransform;
                t.children.AddRange(ownTransform.children);
                foreach (var child in t.children) child.parentTransform = t;
                if (t.parentTransform != null) t.parentTransform.children[t.parentTransform.children.IndexOf(ownTransform)] = t;
                components[components.IndexOf(ownTransform)] = t;
            }
            else components.Add(t);
            ownTransform = t;
            return t;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>Searches this object and all its descendants, active or not.</summary>
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        /// <summary>
        /// Includes inactive descendants, where Unity's overload without includeInactive skips
        /// them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() { return Descendants().SelectMany(g => g.components).OfType<T>().ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal IEnumerable<GameObject> Descendants()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Descendants()) yield return g;
        }

        /// <summary>
        /// Matches by name only; Unity also reads a name containing '/' as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return World.Current?.ActiveObjects().FirstOrDefault(g => g.name == name); }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that no object uses gives an empty array here; Unity throws for a tag not
            // defined in its tag manager.
            return World.Current?.ActiveObjects().Where(g => g.tag == tag).ToArray() ?? new GameObject[0];
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;
        [NonSerialized] internal bool awoken;
        public GameObject gameObject { get { return gameObjectField; } internal set { gameObjectField = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) { return gameObject.tag == t; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    /// <summary>Positions are world space, children move with their parent; rotations are world space only.</summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }
        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public Transform root { get { return parentTransform is null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void LookAt(Transform target)
        {
            var direction = target.position - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>Screen pixels; the stand-in has one canvas space for all UI.</summary>
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            gameObject.world.Advance(c);
            if (!c.done) gameObject.world.routines.Add(c);
            return c;
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var w = gameObject.world;
            w.invokes.Add(new World.Invocation { owner = this, method = methodName, due = w.time + time, repeat = repeatRate });
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float wake;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public const float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Every frame here lasts exactly fixedDeltaTime, and World sends FixedUpdate once per
        /// frame; in Unity deltaTime varies with the frame rate.
        /// </summary>
        public static float deltaTime { get { return fixedDeltaTime; } }
    }

    public static class Debug
    {
        public static void Log(object message) { World.Print(message?.ToString() ?? "Null"); }
        public static void LogError(object message) { Log(message); }
    }

    /// <summary>Each world's own, kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> Prefs { get { return World.Current.prefs; } }
        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { Prefs[key] = value; }
        // Unity flushes to disk here; this stand-in keeps prefs in memory only, so there is nothing to write.
        public static void Save() { }
    }

    /// <summary>Prefabs by path ("PhotonPrefabs/Enemy"), made outside any world by the build.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        public static T Load<T>(string path) where T : Object { return Prefabs.TryGetValue(path, out var go) ? go as T : null; }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) { generator = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
    }

    public class Rigidbody : Component
    {
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>
        /// Moves at once, while Unity applies MovePosition in the next physics step; this body also
        /// has no velocity or gravity.
        /// </summary>
        public void MovePosition(Vector3 target) { transform.position = target; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        internal virtual Vector3 Extents { get { return Vector3.zero; } }
        internal Vector3 Center { get { return transform.position + center; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 Extents { get { return size * 0.5f; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 Extents { get { return new Vector3(radius, radius, radius); } }
    }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        /// <summary>
        /// A trigger stays true in parameters; Unity resets a trigger once a transition consumes
        /// it.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
    }

    /// <summary>Keeps its playing state; a non-looping system stops after duration seconds.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop = true;
        public bool playOnAwake = true;
        public bool destroyOnStop;
        public Color startColor = Color.white;
        [NonSerialized] bool playing;
        [NonSerialized] float elapsed;

        public bool isPlaying { get { return playing; } }
        public MainModule main { get { return new MainModule(this); } }
        public void Play() { playing = true; elapsed = 0f; }
        public void Stop() { playing = false; }

        void Awake() { if (playOnAwake) Play(); }

        void Update()
        {
            if (!playing) return;
            elapsed += Time.deltaTime;
            if (elapsed < duration) return;
            elapsed = 0f;
            if (loop) return;
            playing = false;
            if (destroyOnStop) Destroy(gameObject);
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
            public Color startColor { get { return system.startColor; } set { system.startColor = value; } }
        }
    }

    public class Material
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out var c) ? c : Color.white; }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Material is a plain class here, so Instantiate gives the clone the same Material object
        /// as the original; in Unity, reading material gives each renderer its own instance.
        /// </summary>
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public string sortingLayerName = "Default";
    }

    public class Canvas : Behaviour { }

    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height = 8f) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
}
