// Stand-in for UnityEngine.Object (Unity engine): names, instance ids, the destroyed-is-null test, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    [Serializable]
    public class Object
    {
        static int s_nextId;
        [NonSerialized] internal int m_id;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name = "";
        [NonSerialized] HideFlags m_hideFlags;

        public Object() { InitObject(); }

        internal void InitObject() { m_id = --s_nextId; m_destroyed = false; if (m_name == null) m_name = ""; }

        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value;

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get => m_hideFlags; set => m_hideFlags = value; }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override string ToString() => (m_destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if ((object)o == null && other != null) return false;
            return CompareBaseObjects(this, o);
        }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = (object)a == null || a.m_destroyed;
            bool bn = (object)b == null || b.m_destroyed;
            if (an && bn) return true;
            if (an || bn) return false;
            return ReferenceEquals(a, b);
        }

        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);
        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        internal Object CloneShallow()
        {
            var c = (Object)MemberwiseClone();
            c.InitObject();
            return c;
        }

        // Instantiate
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, default, default, false);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, default, default, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, false, default, default, instantiateInWorldSpace);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation, false);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // Destroy
        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored here, and the call goes to Engine.DestroyNow either
        /// way. In Unity, destroying an asset is refused with an error unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);
        public static void DestroyObject(Object obj) => Engine.Destroy(obj, 0f);
        public static void DestroyObject(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        // Find
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Engine.FindObjects(type, false, true)) return o;
            return null;
        }
        public static Object[] FindObjectsOfType(Type type) => new List<Object>(Engine.FindObjects(type, false, false)).ToArray();
    }
}
