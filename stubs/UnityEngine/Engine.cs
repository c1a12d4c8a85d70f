// Stand-in for Unity: the frame loop that a host drives, calling the scripts' messages as Unity does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static int frame;
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static bool busy => coroutines.Count > 0;

        // the key is down during the next frame
        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        /// <summary>
        /// Each frame calls Start, FixedUpdate, Update and one coroutine step, and calls no Awake
        /// or LateUpdate. Unity calls Awake first, calls LateUpdate after Update, and runs
        /// FixedUpdate zero or more times per frame by its fixed timestep.
        /// </summary>
        public static void Frame()
        {
            frame++;
            List<MonoBehaviour> live = Live().ToList();
            foreach (MonoBehaviour m in live)
                if (!m.started && Alive(m))
                {
                    m.started = true;
                    Call(m, "Start");
                }
            foreach (MonoBehaviour m in live)
                if (Alive(m))
                    Call(m, "FixedUpdate");
            foreach (MonoBehaviour m in live)
                if (Alive(m))
                    Call(m, "Update");
            foreach (Coroutine c in coroutines.ToList())
                if (c.born != frame && (!Alive(c.owner) || !c.Step()))
                    coroutines.Remove(c);
            keys.Clear();
        }

        // frames a few ms apart until done() or the time is over; false on time-out
        public static bool RunUntil(Func<bool> done, int milliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Frame();
                if (done())
                    return true;
                Thread.Sleep(2);
            }
            return false;
        }

        public static void Run(int milliseconds)
        {
            RunUntil(() => false, milliseconds);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());
        }

        static bool Alive(MonoBehaviour m)
        {
            // A behaviour counts as live while its object is active; there is no enabled flag,
            // which Unity also checks.
            return m.gameObject != null && m.gameObject.activeInHierarchy && m.gameObject.components.Contains(m);
        }

        internal static void Call(MonoBehaviour m, string message)
        {
            (Type, string) key = (m.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = m.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try
            {
                method?.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // OnEnable or OnDisable on the part of the tree that changed state with g
        internal static void Toggled(GameObject g, bool on)
        {
            foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
                Call(m, on ? "OnEnable" : "OnDisable");
            foreach (Transform child in g.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Toggled(child.gameObject, on);
        }

        internal static void Awaken(GameObject g)
        {
            if (g.activeInHierarchy)
                Toggled(g, true);
        }

        internal static void Clear()
        {
            foreach (GameObject g in objects.Where(o => o.transform.parent == null).ToList())
                g.DestroyTree();
            coroutines.Clear();
        }
    }
}
