// Stand-in for Unity's player host (Unity engine): the driver the Player and tests use to register scenes and prefabs, boot and run frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static event Action FrameStarted;
        public static event Action FrameEnded;
        public static event Action<Exception> ExceptionLogged;

        [ThreadStatic] static bool s_inException;

        internal static void RaiseFrameStarted() { var e = FrameStarted; if (e != null) Engine.Call(null, e); }
        internal static void RaiseFrameEnded() { var e = FrameEnded; if (e != null) Engine.Call(null, e); }
        internal static void RaiseException(Exception ex)
        {
            if (s_inException) return;
            s_inException = true;
            try { ExceptionLogged?.Invoke(ex); } catch (Exception) { } finally { s_inException = false; }
        }

        // Each root = new GameObject(type.Name) + AddComponent(type); serialized fields are wired when the scene is built.
        public static void RegisterScene(string name, params Type[] rootComponents)
        {
            var roots = rootComponents ?? new Type[0];
            for (int i = 0; i < Engine.s_registered.Count; i++)
                if (Engine.s_registered[i].Key == name) { Engine.s_registered[i] = new KeyValuePair<string, Type[]>(name, roots); return; }
            Engine.s_registered.Add(new KeyValuePair<string, Type[]>(name, roots));
        }

        // As above; setup then sets what the scene file holds beyond the wiring (inspector values, extra objects, wired in turn), before Awake runs.
        public static void RegisterScene(string name, Action<GameObject[]> setup, params Type[] rootComponents)
        {
            RegisterScene(name, rootComponents);
            if (setup != null) Engine.s_sceneSetups[name] = setup;
            else Engine.s_sceneSetups.Remove(name);
        }

        // The build runs once, on the first Resources.Load of the path; its result is the template that callers Instantiate.
        public static void RegisterPrefab(string resourcesPath, Func<GameObject> build) => Engine.RegisterPrefab(resourcesPath, build);

        // An asset of the project (a clip, a sprite): each serialized field or data entry of its type that
        // names it gets this one object instead of a blank placeholder of its own.
        public static void RegisterAsset(Object asset) => Engine.s_assets[asset.GetType().FullName + "/" + asset.name] = asset;

        public static void Boot(string firstScene) => Engine.Boot(firstScene);

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        public static bool QuitRequested => Application.s_quitRequested;

        public static void ApplicationPause(bool paused) => Engine.Broadcast(h => h.OnApplicationPause, Engine.Bool(paused));

        public static void ApplicationFocus(bool focused)
        {
            Application.isFocused = focused;
            Application.RaiseFocus(focused);
            Engine.Broadcast(h => h.OnApplicationFocus, Engine.Bool(focused));
        }

        public static void Quit()
        {
            ApplicationFocus(false);
            ApplicationPause(true);
            Engine.Broadcast(h => h.OnApplicationQuit, null);
            Engine.Call(null, Application.RaiseQuitting);
            Engine.DestroyAll();
            PlayerPrefs.Save();
        }

        public static void Reset() => Engine.Reset();

        public static IEnumerable<GameObject> AllObjects => Engine.LiveObjects().ToList();
    }
}
