// Stand-in of the Unity engine (UnityEngine): objects, hierarchy, components, the frame loop and
// coroutines, with only the members the theatre's scripts call and no rendering. The host
// (player/) builds the scenes in code and calls Engine.Frame() about 60 times a second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        /// <summary>
        /// A destroyed object still compares unequal to null in this stub, unlike Unity, whose ==
        /// makes it equal null.
        /// </summary>
        internal bool destroyed;

        /// <summary>
        /// Clones the whole hierarchy of original under parent: references that point inside the
        /// hierarchy point at the clones, lists and serializable classes are copied.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<object, object> map = new();
            GameObject copy = Engine.Clone(original, map);
            // Components keep the original's name, since name is copied once in AddComponent; in
            // Unity a component's name is always its GameObject's.
            copy.name = original.name + "(Clone)";
            Engine.Fill(map);
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(GameObject obj)
        {
            Engine.destroyqueue.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Type t = types.FirstOrDefault(x => typeof(Transform).IsAssignableFrom(x)) ?? typeof(Transform);
            transform = (Transform)AddComponent(t);
            foreach (Type x in types.Where(x => x != t))
                AddComponent(x);
            Engine.roots.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also calls OnEnable or OnDisable.
            activeSelf = value;
        }

        public Component AddComponent(Type t)
        {
            // No Awake or OnEnable is called here or by Frame, which runs only Start and Update,
            // unlike Unity, which calls them as the component is added.
            Component c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>Components of this object and its descendants, in hierarchy order.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> res = new();
            collect(res, includeInactive);
            return res.ToArray();
        }

        void collect<T>(List<T> res, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            res.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.collect(res, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p)
        {
            if (parent != null)
                parent.children.Remove(this);
            else
                Engine.roots.Remove(gameObject);
            parent = p;
            if (p != null)
                p.children.Add(this);
            else
                Engine.roots.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new();
        internal object wait;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine up to its first yield now, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            if (Engine.resume(c))
                Engine.coroutines.Add(c);
            return c;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Always done in this stub; in Unity isDone stays false until the operation finishes.
        /// </summary>
        public virtual bool isDone => true;
    }

    /// <summary>The host's side of the engine: the scene's roots and the frame loop.</summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new();
        internal static List<GameObject> destroyqueue = new();
        internal static List<Coroutine> coroutines = new();
        internal static int pendingscene = -1;

        /// <summary>Builds scene n; set by the host, called at the end of the frame that asked for it.</summary>
        public static Action<int> sceneloader;

        /// <summary>The scene's root objects.</summary>
        public static List<GameObject> Roots => roots.ToList();

        /// <summary>
        /// One frame: Start for the newly active behaviours, Update for all active ones, then the
        /// coroutines, then the destructions and the scene load asked for during the frame.
        /// </summary>
        public static void Frame()
        {
            List<MonoBehaviour> all = Roots.SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (MonoBehaviour b in all.Where(b => !b.started))
            {
                b.started = true;
                call(b, "Start");
            }
            foreach (MonoBehaviour b in all)
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                    call(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy || (ready(c) && !resume(c)))
                    coroutines.Remove(c);
            }
            foreach (GameObject g in destroyqueue.ToList())
                destroy(g);
            destroyqueue.Clear();
            if (pendingscene >= 0)
            {
                int n = pendingscene;
                pendingscene = -1;
                foreach (GameObject g in roots.ToList())
                    destroy(g);
                sceneloader(n);
            }
        }

        static void call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                m?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static bool ready(Coroutine c)
        {
            try
            {
                return c.wait switch
                {
                    CustomYieldInstruction y => !y.keepWaiting,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.stack.Clear();
                return true;
            }
        }

        /// <summary>Runs the coroutine to its next yield; false when it has ended.</summary>
        internal static bool resume(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
                if (top.Current is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.wait = top.Current;
                return true;
            }
            return false;
        }

        static void destroy(GameObject g)
        {
            if (g.destroyed)
                return;
            if (g.transform.parent != null)
                g.transform.parent.children.Remove(g.transform);
            roots.Remove(g);
            markdestroyed(g);
        }

        static void markdestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components)
                c.destroyed = true;
            foreach (Transform t in g.transform.children)
                markdestroyed(t.gameObject);
        }

        /// <summary>Copies the objects and components of a hierarchy, recording old to new in map.</summary>
        internal static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform.GetType());
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => c != source.transform))
                map[c] = copy.AddComponent(c.GetType());
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>Copies the serialized fields of every cloned component, remapping references.</summary>
        internal static void Fill(Dictionary<object, object> map)
        {
            foreach (KeyValuePair<object, object> kv in map.Where(kv => kv.Key is Component).ToList())
                copyfields(kv.Key, kv.Value, map);
        }

        static void copyfields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in serialized(from.GetType()))
                f.SetValue(to, copy(f.GetValue(from), map));
        }

        static IEnumerable<FieldInfo> serialized(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public fields are copied in this stub; Unity also copies private fields
                    // marked SerializeField.
                    if (f.IsPublic && !f.IsInitOnly)
                        yield return f;
                }
            }
        }

        static object copy(object v, Dictionary<object, object> map)
        {
            if (v == null)
                return null;
            if (v is Object)
                return map.TryGetValue(v, out object m) ? m : v;
            Type t = v.GetType();
            // Arrays are not generic types, so a clone shares the original's array here, while
            // Unity gives it its own copy.
            if (v is IList list && t.IsGenericType)
            {
                IList res = (IList)Activator.CreateInstance(t);
                foreach (object x in list)
                    res.Add(copy(x, map));
                return res;
            }
            if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object res = Activator.CreateInstance(t);
                copyfields(v, res, map);
                return res;
            }
            // Other values are shared by reference, including public fields of types Unity does
            // not serialize, such as a Dictionary, which Unity does not copy.
            return v;
        }
    }
}
