// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tags, layers, Find, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GameObject: each object keeps its own component list, active flag, tag and
    /// layer, while registration, component creation, activation changes and message delivery are
    /// handed to Engine. Component lookups scan that list in order and skip destroyed components,
    /// and child and parent searches walk the transform hierarchy.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_isAsset;
        [NonSerialized] internal int m_sceneHandle;
        [NonSerialized] string m_goName;
        [NonSerialized] int m_layer;
        [NonSerialized] string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { Init(name, null); }
        public GameObject(string name, params Type[] components) { Init(name, components); }
        internal GameObject(string name, bool noTransform) { m_goName = name; Engine.RegisterGameObject(this); }

        void Init(string name, Type[] components)
        {
            m_goName = name ?? "";
            Engine.RegisterGameObject(this);
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (var t in components) if (t != null && typeof(RectTransform).IsAssignableFrom(t)) transformType = typeof(RectTransform);
            Engine.CreateComponent(this, transformType);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal override string GetName() => m_goName;
        internal override void SetName(string value) => m_goName = value;

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored here in this stub, unlike Unity, which accepts only layers 0 to 31
        /// and reports an error for other values.
        /// </summary>
        public int layer { get => m_layer; set => m_layer = value; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, with null turned into "Untagged", unlike
        /// Unity, which throws for a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool isStatic { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; (object)t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return m_activeSelf;
            }
        }
        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public Scene scene => new Scene(Engine.SceneHandleOf(this));

        public void SetActive(bool value)
        {
            if (m_destroyed || value == m_activeSelf) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActiveChanged(this, was);
        }
        [Obsolete("gameObject.SetActiveRecursively() is obsolete. Use GameObject.SetActive(), which is now inherited by children.")]
        public void SetActiveRecursively(bool state) => SetActive(state);

        public bool CompareTag(string tag) => m_tag == tag;

        // Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed)
                    for (var t = c.GetType(); t != null; t = t.BaseType)
                        if (t.Name == type || t.FullName == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (!c.m_destroyed && c is T t) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent(type);
                if ((object)c != null) return c;
            }
            foreach (var ch in m_transform.m_children)
            {
                if (!includeInactive && !ch.m_gameObject.m_activeSelf) continue;
                var c = ch.m_gameObject.GetComponentInChildren(type, includeInactive);
                if ((object)c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectChildren(this, includeInactive, c => { if (c is T t) results.Add(t); });
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            CollectChildren(this, includeInactive, c => { if (type.IsInstanceOfType(c)) l.Add(c); });
            return l.ToArray();
        }
        static void CollectChildren(GameObject go, bool includeInactive, Action<Component> add)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_components) if (!c.m_destroyed) add(c);
            foreach (var ch in go.m_transform.m_children.ToArray())
                if (includeInactive || ch.m_gameObject.m_activeSelf) CollectChildren(ch.m_gameObject, includeInactive, add);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if ((object)c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInParent(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                foreach (var c in t.m_gameObject.m_components) if (!c.m_destroyed && c is T x) results.Add(x);
            }
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            for (var t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                foreach (var c in t.m_gameObject.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add(c);
            }
            return l.ToArray();
        }

        // Messages
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            for (var t = m_transform; (object)t != null; t = t.m_parent)
                if (t.m_gameObject.activeInHierarchy) any |= Engine.SendMessageTo(t.m_gameObject, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(this, methodName, parameter) && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        static bool Broadcast(GameObject go, string m, object p)
        {
            if (!go.activeInHierarchy) return false;
            bool any = Engine.SendMessageTo(go, m, p);
            foreach (var ch in go.m_transform.m_children.ToArray()) any |= Broadcast(ch.m_gameObject, m, p);
            return any;
        }

        // Static finds
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (var r in Engine.LiveRoots())
                {
                    if (r.name != first || !r.m_activeSelf) continue;
                    if (i < 0) return r;
                    var t = r.m_transform.Find(path.Substring(i + 1));
                    if ((object)t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
                }
                return null;
            }
            foreach (var go in Engine.LiveObjects()) if (go.m_goName == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that no object carries simply gives null in this stub, unlike Unity, which throws
        /// when the tag is not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.LiveObjects()) if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.LiveObjects()) if (go.m_tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
    }
}
