// Stand-in for the Unity engine's object model (not Unity itself): objects that read as false once
// destroyed, game objects with a transform hierarchy and components, the MonoBehaviour life cycle
// (Awake, OnEnable, OnDisable, OnDestroy, Update, OnGUI) and Instantiate of whole hierarchies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        public virtual string name { get { return objectName; } set { objectName = value; } }
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return (!a || !b) ? !a && !b : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Copy(original, null, go => { go.transform.position = position; go.transform.rotation = rotation; });
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Copy(original, parent, null); }

        /// <summary>Copies the whole hierarchy inactive, points references into it at the copy,
        /// then wakes it if it is active where it lands.</summary>
        private static T Copy<T>(T original, Transform parent, Action<GameObject> place) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            bool active = copy.active;
            copy.active = false;
            copy.transform.SetParent(parent, false);
            place?.Invoke(copy);
            copy.SetActive(active);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        /// <summary>Engine components are copied whole; scripts by their public and [SerializeField]
        /// fields only, as Unity serializes them.</summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).on = b.on;
            bool script = from is MonoBehaviour;
            // Public fields marked NonSerialized are copied here too, whereas Unity skips them
            // when it clones.
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!script || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        /// <summary>
        /// Only single references and Object arrays are pointed at the copy here; lists, other
        /// arrays and nested serializable objects stay shared with the original, whereas a Unity
        /// clone gets its own copies of them.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object copy)) return copy;
            if (value is Object[] array)
            {
                var result = (Object[])Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result[i] = (Object)Remap(array[i], map);
                return result;
            }
            return value;
        }

        /// <summary>
        /// Destruction happens at once here, whereas Unity's Destroy waits until the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object o) { DestroyImmediate(o); }
        /// <summary>
        /// Destroying a Transform marks it destroyed here, whereas Unity refuses with an error and
        /// keeps it.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject go) go.DestroyTree(true);
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour m) Engine.Retire(m);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }
    }

    public enum PrimitiveType { Sphere, Cube }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public int layer;
        public Transform transform { get; }
        public GameObject(string name) { this.name = name; transform = (Transform)Attach(new Transform()); Engine.Objects.Add(this); }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.Activate(this, !was);
        }

        internal Component Attach(Component c) { c.gameObject = this; components.Add(c); if (c is MonoBehaviour m) Engine.Scripts.Add(m); return c; }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy && c is MonoBehaviour m) Engine.Wake(m);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(found, includeInactive);
            return found.ToArray();
        }
        private void Collect<T>(List<T> found, bool includeInactive)
        {
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                if (includeInactive || child.gameObject.active) child.gameObject.Collect(found, includeInactive);
        }

        internal IEnumerable<GameObject> Tree(bool activeOnly)
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                if (!activeOnly || child.gameObject.active)
                    foreach (GameObject go in child.gameObject.Tree(activeOnly)) yield return go;
        }

        internal void DestroyTree(bool detach)
        {
            if (activeInHierarchy) Engine.Activate(this, false);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree(false);
            foreach (Component c in components) { if (c is MonoBehaviour m) Engine.Retire(m); c.destroyed = true; }
            if (detach) transform.SetParent(null, false);
            destroyed = true;
            Engine.Objects.Remove(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube;
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>(); else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && gameObject.activeInHierarchy) { if (value) Engine.Wake(m); else Engine.Disable(m); }
            }
        }
        public bool isActiveAndEnabled { get { return on && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledCalled;
    }

    /// <summary>The engine's player loop: every script, the messages it receives, and the frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Scripts = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(MonoBehaviour m, string message)
        {
            var key = (m.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = m.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try { method?.Invoke(m, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine("Exception in " + m.GetType().Name + "." + message + ": " + e.InnerException); }
        }

        internal static void Wake(MonoBehaviour m)
        {
            if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
            if (m && m.on && !m.enabledCalled && m.gameObject.activeInHierarchy) { m.enabledCalled = true; Send(m, "OnEnable"); }
        }
        internal static void Disable(MonoBehaviour m) { if (m.enabledCalled) { m.enabledCalled = false; Send(m, "OnDisable"); } }
        internal static void Retire(MonoBehaviour m)
        {
            Disable(m);
            if (m.awoken && !m.destroyed) Send(m, "OnDestroy");
            Scripts.Remove(m);
        }

        internal static void Activate(GameObject root, bool active)
        {
            foreach (GameObject go in root.Tree(true).ToArray())
                foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToArray())
                    if (active) Wake(m); else Disable(m);
        }

        /// <summary>One frame: time moves on, every active script gets Update, then one OnGUI pass.</summary>
        public static void Frame(float seconds)
        {
            Time.time += seconds; Time.unscaledTime += seconds;
            // No Start, FixedUpdate or LateUpdate message is ever sent here, whereas Unity calls
            // Start once before a script's first Update and runs the other two in its loop.
            foreach (MonoBehaviour m in Scripts.ToArray()) if (m && m.isActiveAndEnabled && m.awoken) Send(m, "Update");
            GUI.BeginPass();
            // Unity may call OnGUI several times a frame, once per GUI event such as layout and
            // repaint; here it runs once.
            foreach (MonoBehaviour m in Scripts.ToArray()) if (m && m.isActiveAndEnabled && m.awoken) Send(m, "OnGUI");
            GUI.EndPass();
            Input.pressed.Clear();
        }

        /// <summary>Ends the running world: every object is destroyed and time starts again.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray()) if (go && go.transform.parent == null) Object.DestroyImmediate(go);
            Objects.Clear(); Scripts.Clear();
            Time.time = Time.unscaledTime = 0f;
            Input.pressed.Clear();
            GUI.Reset();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }
}
