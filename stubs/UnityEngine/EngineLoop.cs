// Stand-in for the Unity engine's player loop; it exists only here, where no engine runs. It sends
// the messages that Unity finds by name on each script: Awake and OnEnable when the object becomes
// active, then on each Step: Start once, FixedUpdate, Update, due coroutines and LateUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public int Step;
            public float WakeTime;
        }

        private static readonly List<Component> live = new List<Component>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        private static int step;

        /// <summary>Exceptions thrown by the scripts' messages; each is logged and the loop goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Every live component, in the order added (what Object.FindObjectsOfType searches).</summary>
        public static IList<Component> Components { get { return live.AsReadOnly(); } }

        /// <summary>One frame: advances Time by deltaTime and runs the scripts of active objects.</summary>
        public static void Step(float deltaTime)
        {
            step++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> running = live.OfType<MonoBehaviour>().Where(IsRunning).ToList();
            foreach (MonoBehaviour m in running)
            {
                if (m.m_started || !IsRunning(m)) continue;
                m.m_started = true;
                Send(m, "Start");
            }
            // FixedUpdate runs exactly once per Step with the frame's deltaTime, unlike Unity,
            // which runs it on its own fixed timestep, zero or more times per frame.
            Each(running, "FixedUpdate");
            Each(running, "Update");
            foreach (Routine r in routines.ToArray())
            {
                // A routine whose owner is disabled or inactive is only paused here and resumes
                // once its owner runs again, unlike Unity, which keeps it running when only the
                // script is disabled and stops it for good when the object is deactivated.
                if (r.Step < step && Time.time + 1e-4f >= r.WakeTime && IsRunning(r.Owner))
                {
                    try { Advance(r); }
                    catch (Exception e) { Report(r.Owner, "coroutine", e); }
                }
            }
            Each(running, "LateUpdate");
        }

        /// <summary>A new scene: every live object is destroyed and forgotten, and time starts at zero.</summary>
        public static void Reset()
        {
            foreach (MonoBehaviour m in live.OfType<MonoBehaviour>().Where(m => m.m_awoken).ToArray())
            {
                if (IsRunning(m)) Send(m, "OnDisable");
                Send(m, "OnDestroy");
            }
            live.Clear();
            routines.Clear();
            Exceptions.Clear();
            step = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
        }

        private static bool IsRunning(MonoBehaviour m) { return m.enabled && m.gameObject.activeInHierarchy; }

        private static void Each(List<MonoBehaviour> running, string message)
        {
            foreach (MonoBehaviour m in running)
                if (IsRunning(m)) Send(m, message);
        }

        internal static void Added(Component c)
        {
            live.Add(c);
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Send(c, "Awake");
            }
            if (!(c is Behaviour b) || b.enabled) Send(c, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active == wasActive) return;
            var affected = new List<Component>();
            Gather(go.transform, affected);
            foreach (Component c in affected)
            {
                if (active) Wake(c);
                else if (c.m_awoken && (!(c is Behaviour b) || b.enabled)) Send(c, "OnDisable");
            }
        }

        private static void Gather(Transform t, List<Component> affected)
        {
            affected.AddRange(t.gameObject.components);
            foreach (Transform child in t.children)
                if (child.gameObject.activeSelf) Gather(child, affected);
        }

        /// <summary>Calls the named message on a script, found by name on its runtime type whatever its visibility.</summary>
        internal static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo method = Find(c.GetType(), message, args.Length);
            if (method == null) return;
            try { method.Invoke(c, args); }
            catch (TargetInvocationException e) { Report(c, message, e.InnerException); }
        }

        private static MethodInfo Find(Type type, string message, int argc)
        {
            string key = type.FullName + "." + message + "/" + argc;
            MethodInfo found;
            if (messages.TryGetValue(key, out found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argc);
            return messages[key] = found;
        }

        private static void Report(Component c, string message, Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(c.GetType().Name + "." + message + " threw " + e);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Advance(new Routine { Owner = owner, Body = body });
        }

        internal static void StopCoroutine(IEnumerator body)
        {
            // Every routine with this body is removed, whichever script owns it; Unity stops it
            // only on the script it is called on.
            routines.RemoveAll(r => r.Body == body);
        }

        private static void Advance(Routine r)
        {
            routines.Remove(r);
            if (!r.Body.MoveNext()) return;
            var wait = r.Body.Current as WaitForSeconds;
            r.Step = step;
            r.WakeTime = Time.time + (wait != null ? wait.seconds : 0f);
            routines.Add(r);
        }
    }
}
