// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes registered by the host, loaded at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    [Serializable]
    public struct Scene
    {
        int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        Engine.SceneInfo Info => Engine.GetSceneInfo(m_Handle);
        public int handle => m_Handle;
        public string name { get => Info?.name; set { var i = Info; if (i != null) i.name = value; } }
        public string path => Info?.path;
        public int buildIndex => Info != null ? Info.buildIndex : -1;
        public bool isLoaded => Info != null && Info.loaded;
        public bool isDirty => false;
        public bool isSubScene { get => false; set { } }
        public int rootCount => Engine.SceneRoots(m_Handle).Count;
        public bool IsValid() => Info != null;
        public GameObject[] GetRootGameObjects() => Engine.SceneRoots(m_Handle).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Engine.SceneRoots(m_Handle)); }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { var e = sceneLoaded; if (e != null) foreach (UnityAction<Scene, LoadSceneMode> d in e.GetInvocationList()) Engine.Call(null, () => d(s, m)); }
        internal static void RaiseUnloaded(Scene s) { var e = sceneUnloaded; if (e != null) foreach (UnityAction<Scene> d in e.GetInvocationList()) Engine.Call(null, () => d(s)); }
        internal static void RaiseActiveChanged(Scene a, Scene b) { var e = activeSceneChanged; if (e != null) foreach (UnityAction<Scene, Scene> d in e.GetInvocationList()) Engine.Call(null, () => d(a, b)); }

        public static int sceneCount => Engine.LoadedScenes().Count;
        public static int sceneCountInBuildSettings => Engine.s_registered.Count;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == Engine.DdolHandle) return false;
            var old = GetActiveScene();
            Engine.s_activeScene = scene.handle;
            if (old != scene) RaiseActiveChanged(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(Engine.LoadedScenes()[index].handle);
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in Engine.LoadedScenes()) if (s.name == name || s.path == name) return new Scene(s.handle);
            return default;
        }
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in Engine.LoadedScenes()) if (s.buildIndex == buildIndex) return new Scene(s.handle);
            return default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(Engine.FindSceneIndex(sceneName), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Engine.RequestLoad(sceneBuildIndex, "#" + sceneBuildIndex, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            return Engine.RequestLoad(Engine.FindSceneIndex(sceneName), sceneName, mode, op) ? op : null;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            return Engine.RequestLoad(sceneBuildIndex, "#" + sceneBuildIndex, mode, op) ? op : null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            var op = new AsyncOperation();
            Engine.UnloadScene(scene.handle);
            op.SetDone();
            return op;
        }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(int sceneBuildIndex) => UnloadSceneAsync(sceneBuildIndex) != null;

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if ((object)go == null || go.transform.parent != null || !scene.isLoaded) return;
            go.m_sceneHandle = scene.handle;
        }
    }
}
