// A plain stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour):
// only the members that the game's scripts and the start call. It is not Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object o) { return ReferenceEquals(this, o); }

        public override int GetHashCode() { return base.GetHashCode(); }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj) Engine.toDestroy.Add(obj);
        }

        public static Object Instantiate(Object original)
        {
            // The original must be a GameObject here, and a component throws InvalidCastException;
            // Unity also clones a component together with its GameObject.
            Transform t = ((GameObject)original).transform;
            return Instantiate(original, t.position, t.rotation);
        }

        // An active copy of the whole hierarchy as a new root: scripts are made anew and get the public fields,
        // engine components copy their state; references inside the hierarchy point at the copies.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Copy((GameObject)original, map);
            // The copy is always active, whereas Unity's copy keeps the original's activeSelf.
            copy.active = true;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is MonoBehaviour)) continue;
                // Only public instance fields carry over, whereas Unity also copies private fields
                // marked SerializeField.
                foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = f.GetValue(pair.Key);
                    Object mapped;
                    if (value is Object o && map.TryGetValue(o, out mapped)) value = mapped;
                    f.SetValue(pair.Value, value);
                }
                ((MonoBehaviour)pair.Value).enabled = ((MonoBehaviour)pair.Key).enabled;
            }
            return copy;
        }

        static GameObject Copy(GameObject g, Dictionary<Object, Object> map)
        {
            GameObject c = new GameObject(g.name);
            c.tag = g.tag;
            c.active = g.active;
            c.transform.localPosition = g.transform.localPosition;
            c.transform.localRotation = g.transform.localRotation;
            map[g] = c;
            map[g.transform] = c.transform;
            foreach (Component k in g.components)
            {
                if (k is Transform) continue;
                Component n = k is MonoBehaviour ? (Component)Activator.CreateInstance(k.GetType()) : k.Clone();
                c.Attach(n);
                map[k] = n;
            }
            foreach (Transform child in g.transform.children)
                Copy(child.gameObject, map).transform.SetParent(c.transform, false);
            return c;
        }

        internal virtual void MarkDestroyed() { destroyed = true; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.roots.Add(transform);
        }

        /// <summary>
        /// Only a flag is set here, and no OnEnable or OnDisable is sent as Unity would.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        /// <summary>
        /// No Awake or OnEnable is sent when a component is added, unlike Unity; Start comes at the
        /// next Engine.Step.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject g in Engine.Objects())
            {
                Transform t = g.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i]) { t = t.parent; i--; }
                if (i < 0) return g;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return Engine.Objects().FindAll(g => g.tag == tag).ToArray();
        }

        /// <summary>
        /// No OnDestroy message is sent, as Unity would send.
        /// </summary>
        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            foreach (Component c in components) c.MarkDestroyed();
            foreach (Transform child in transform.children) child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual Component Clone() { return (Component)MemberwiseClone(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool isActiveAndEnabled { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        public static void print(object message) { Console.WriteLine(message); }

        // Runs a message method (Start, Update, OnTriggerEnter...) if this script has one; an exception is logged, as Unity does.
        internal void Call(string message, object argument)
        {
            MethodInfo m;
            if (!messages.TryGetValue((GetType(), message), out m))
                messages[(GetType(), message)] = m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || !isActiveAndEnabled) return;
            try { m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { argument }); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }
    }
}
