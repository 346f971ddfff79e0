// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets; CreateInstance runs Awake and OnEnable.
using System;

namespace UnityEngine
{
    [Serializable]
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.AwakeAsset(so);
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            var t = Engine.FindGameType(className);
            if (t == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }
        public void SetDirty() { }
    }
}
