// Stand-in for Unity: objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = GameObject.CopyTree(source, map);
            // Components are copied field by field, so lists and arrays are shared with the
            // original; Unity's copy gets its own.
            foreach (Object o in map.Values.ToList())
                if (o is Component c && !(c is Transform))
                    for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (f.GetValue(c) is Object r && map.TryGetValue(r, out Object n))
                                f.SetValue(c, n);
            copy.transform.SetParent(parent);
            // Only OnEnable runs on the copy; Unity calls Awake as well.
            Engine.Awaken(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            // Destroys at once, where Unity waits until the end of the current frame.
            if (obj is GameObject g)
                g.DestroyTree();
            else if (obj is Component c)
                c.gameObject.RemoveComponent(c);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool destroyed;
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, where a new GameObject in Unity gets a plain
            // Transform.
            AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        GameObject(string name, bool register)
        {
            this.name = name;
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == active)
                return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy)
                Engine.Toggled(this, value);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            // Calls OnEnable but no Awake; Unity runs Awake first.
            if (activeInHierarchy && c is MonoBehaviour m)
                Engine.Call(m, "OnEnable");
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Tree())
                    yield return g;
        }

        internal static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.active = source.active;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component n = c is Transform t ? t.CopyEmpty() : (Component)c.ShallowCopy();
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            Engine.objects.Add(copy);
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour m)
            {
                if (activeInHierarchy)
                    Engine.Call(m, "OnDisable");
                Engine.Call(m, "OnDestroy");
            }
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (destroyed)
                return;
            foreach (GameObject g in Tree().ToList())
            {
                foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
                    g.RemoveComponent(m);
                g.destroyed = true;
                Engine.objects.Remove(g);
            }
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 eulerAngles;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            // Reparenting calls no OnEnable or OnDisable, even when activeInHierarchy changes,
            // unlike Unity.
            parent = p;
            p?.children.Add(this);
        }

        public void Rotate(Vector3 eulers)
        {
            eulerAngles = new Vector3((eulerAngles.x + eulers.x + 360) % 360, (eulerAngles.y + eulers.y + 360) % 360, (eulerAngles.z + eulers.z + 360) % 360);
        }

        internal virtual Transform CopyEmpty()
        {
            Transform t = (Transform)ShallowCopy();
            t.children = new List<Transform>();
            t.parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// These are independent fields here; in Unity, setting offsetMin or offsetMax also changes
        /// sizeDelta and the anchored position.
        /// </summary>
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            if (c.Step())
                Engine.coroutines.Add(c);
            return c;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal int born = Engine.frame;
        IEnumerator routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // one frame of the routine: resumes it unless its wait goes on; false once it is over
        internal bool Step()
        {
            try
            {
                // Only a CustomYieldInstruction makes the routine wait. Any other yielded value
                // resumes on the next frame, where Unity waits out a WaitForSeconds or a nested
                // coroutine.
                if (routine.Current is CustomYieldInstruction y && y.keepWaiting)
                    return true;
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }
}
