// Stand-in for the Unity player loop: a World is one player's machine, with its scene objects, its
// PlayerPrefs and its Photon client. Step runs one frame of Time.deltaTime in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs one player's simulated frames. Step makes the world current, wakes and starts new
    /// components, then sends FixedUpdate, trigger messages, Update, due Invoke calls and
    /// coroutines, and LateUpdate. It then applies queued destruction and any pending scene load.
    /// Messages are found by reflection and cached by type and name; an exception in one is printed
    /// and the frame goes on.
    /// </summary>
    public class World
    {
        /// <summary>The world whose frame runs; GameObject.Find*, Debug.Log and PUN act on it.</summary>
        public static World Current;

        public readonly string Name;
        public TextWriter Out = Console.Out;
        public readonly List<string> Log = new List<string>();
        public int frameCount;
        public float time;
        public int sceneIndex = -1;
        internal readonly List<GameObject> objects = new List<GameObject>();
        internal readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        internal readonly List<Object> destroyQueue = new List<Object>();
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal readonly List<Invocation> invokes = new List<Invocation>();
        internal int pendingScene = -1;
        HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>PUN's client of this world (Photon.Pun sets it up).</summary>
        public object Photon;
        public static event Action<World> Created;
        public static event Action<World> BeforeFrame, AfterFrame;

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        public World(string name)
        {
            Name = name;
            Created?.Invoke(this);
        }

        /// <summary>Runs action with this world current, as its frame code would.</summary>
        public void Run(Action action)
        {
            var previous = Current;
            Current = this;
            try { action(); }
            finally { Current = previous; }
        }

        public static void Print(string text)
        {
            if (Current == null) { Console.WriteLine(text); return; }
            Current.Log.Add(text);
            Current.Out.WriteLine("[" + Current.Name + "] " + text);
        }

        public IEnumerable<GameObject> ActiveObjects() { return objects.Where(g => g.activeInHierarchy); }
        public IEnumerable<GameObject> Roots() { return objects.Where(g => g.transform.parent is null); }

        public void LoadScene(int index) { pendingScene = index; }

        public void Step()
        {
            Run(() =>
            {
                frameCount++;
                BeforeFrame?.Invoke(this);
                foreach (var c in Behaviours()) AwakeOnce(c);
                foreach (var c in Behaviours().OfType<MonoBehaviour>())
                {
                    if (!c.started && c.isActiveAndEnabled) { c.started = true; Send(c, "Start"); }
                }
                Broadcast("FixedUpdate");
                Triggers();
                Broadcast("Update");
                RunTimers();
                Broadcast("LateUpdate");
                AfterFrame?.Invoke(this);
                FinishFrame();
                time = frameCount * Time.deltaTime;
            });
        }

        List<Component> Behaviours()
        {
            return ActiveObjects().SelectMany(g => g.components).Where(c => !(c is MonoBehaviour m) || m.enabled).ToList();
        }

        void Broadcast(string message)
        {
            foreach (var c in Behaviours())
            {
                if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is MonoBehaviour m) || m.started)) Send(c, message);
            }
        }

        /// <summary>Awake for every component of a clone or a scene object that is in place.</summary>
        internal void AwakeAll(GameObject root)
        {
            foreach (var c in root.GetComponentsInChildren<Component>()) AwakeOnce(c);
        }

        void AwakeOnce(Component c)
        {
            if (!c.awoken && c.gameObject.activeInHierarchy) { c.awoken = true; Send(c, "Awake"); }
        }

        /// <summary>Finds a message by name, private ones and those of base classes too.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
            }
            return messages[(type, name)] = found;
        }

        /// <summary>Calls a message; an exception is printed, as Unity does, and the frame goes on.</summary>
        internal void Send(object target, string name, params object[] args)
        {
            var method = FindMethod(target.GetType(), name);
            if (method != null) Call(() => method.Invoke(target, method.GetParameters().Length == 0 ? null : args));
        }

        public void Call(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                var where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Print(e.GetType().Name + ": " + e.Message + " " + where);
            }
        }

        internal void Advance(Coroutine c)
        {
            // A coroutine ends only when its owner is destroyed; in Unity, deactivating the
            // owner's object also stops it, but here it keeps running.
            if (c.owner == null) { c.done = true; return; }
            bool more = false;
            Call(() => more = c.routine.MoveNext());
            if (!more) { c.done = true; return; }
            var wait = c.routine.Current as WaitForSeconds;
            c.wake = time + (wait != null ? wait.seconds : Time.deltaTime);
        }

        void RunTimers()
        {
            const float early = 0.0001f;
            foreach (var i in invokes.ToList())
            {
                if (i.owner == null) { invokes.Remove(i); continue; }
                if (i.due > time + early) continue;
                if (i.repeat > 0) i.due += i.repeat; else invokes.Remove(i);
                Send(i.owner, i.method);
            }
            foreach (var c in routines.ToList())
            {
                if (c.wake <= time + early) Advance(c);
                if (c.done) routines.Remove(c);
            }
        }

        /// <summary>A pair where one is a trigger and, as in Unity, one has a Rigidbody (its own or an ancestor's).</summary>
        void Triggers()
        {
            var colliders = ActiveObjects().SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled).ToList();
            var bodies = colliders.Select(c => c.attachedRigidbody != null).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (bodies[i] || bodies[j]) && Overlap(a, b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach (var pair in now) TriggerMessage(pair, contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in contacts.Where(p => !now.Contains(p) && p.Item1 != null && p.Item2 != null && p.Item1.gameObject.activeInHierarchy && p.Item2.gameObject.activeInHierarchy))
            {
                TriggerMessage(pair, "OnTriggerExit");
            }
            contacts = now;
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb) return (a.Center - b.Center).magnitude <= sa.radius + sb.radius;
            if (a is BoxCollider && b is SphereCollider) return Overlap(b, a);
            Vector3 d = a.Center - b.Center, e = a.Extents + b.Extents;
            if (a is SphereCollider sphere)
            {
                // Distance from the sphere's centre to the nearest point of the box.
                Vector3 half = b.Extents;
                var nearest = new Vector3(Mathf.Clamp(d.x, -half.x, half.x), Mathf.Clamp(d.y, -half.y, half.y), Mathf.Clamp(d.z, -half.z, half.z));
                return (d - nearest).magnitude <= sphere.radius;
            }
            return Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y && Mathf.Abs(d.z) <= e.z;
        }

        /// <summary>To both objects' scripts, and to the Rigidbody's object of a compound collider.</summary>
        void TriggerMessage((Collider, Collider) pair, string message)
        {
            void Deliver(Collider self, Collider other)
            {
                var targets = self.gameObject.components.ToList();
                var body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject) targets.AddRange(body.gameObject.components);
                foreach (var m in targets.OfType<MonoBehaviour>())
                {
                    if (!other.destroyed) Send(m, message, other);
                }
            }
            Deliver(pair.Item1, pair.Item2);
            Deliver(pair.Item2, pair.Item1);
        }

        void FinishFrame()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                foreach (var root in Roots().Where(r => !r.keepOnLoad).ToList()) DestroyNow(root);
                sceneIndex = index;
                SceneManagement.SceneManager.sceneBuilders[index](this);
            }
        }

        void DestroyNow(Object o)
        {
            // Nothing is sent on destruction; Unity would call OnDisable and OnDestroy.
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var g in go.Descendants().ToList())
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }
    }
}
