// Stand-in for the Unity engine's native core (Unity engine): object registry, lifecycle calls, the frame loop, coroutines, Invoke, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class Hooks
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
            OnApplicationPause, OnApplicationFocus, OnApplicationQuit, OnLevelWasLoaded;
        static readonly Dictionary<Type, Hooks> s_cache = new Dictionary<Type, Hooks>();

        public static Hooks Get(Type t)
        {
            if (s_cache.TryGetValue(t, out var h)) return h;
            h = new Hooks
            {
                Awake = Find(t, "Awake", 0), OnEnable = Find(t, "OnEnable", 0), Start = Find(t, "Start", 0),
                Update = Find(t, "Update", 0), LateUpdate = Find(t, "LateUpdate", 0), FixedUpdate = Find(t, "FixedUpdate", 0),
                OnDisable = Find(t, "OnDisable", 0), OnDestroy = Find(t, "OnDestroy", 0),
                OnApplicationPause = Find(t, "OnApplicationPause", 1), OnApplicationFocus = Find(t, "OnApplicationFocus", 1),
                OnApplicationQuit = Find(t, "OnApplicationQuit", 0), OnLevelWasLoaded = Find(t, "OnLevelWasLoaded", 1),
            };
            s_cache[t] = h;
            return h;
        }

        static MethodInfo Find(Type t, string name, int argc)
        {
            for (var c = t; c != null && c != typeof(Component) && c != typeof(Object) && c != typeof(object); c = c.BaseType)
                foreach (var m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == argc) return m;
            return null;
        }
    }

    internal static class Engine
    {
        internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, Fixed, Custom, Async, Coroutine }
        enum Phase { Normal, EndOfFrame, Fixed }

        internal sealed class SceneInfo { public int handle; public string name, path; public int buildIndex; public bool loaded; }
        sealed class PendingLoad { public int index; public LoadSceneMode mode; public AsyncOperation op; }
        sealed class InvokeEntry { public MonoBehaviour owner; public string name; public MethodInfo method; public double time; public float rate; public bool cancelled; }

        internal static readonly Assembly StubsAssembly = typeof(Engine).Assembly;
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<Component> s_components = new List<Component>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly List<GameObject> s_deferred = new List<GameObject>();
        internal static readonly List<KeyValuePair<string, Type[]>> s_registered = new List<KeyValuePair<string, Type[]>>();
        internal static readonly Dictionary<string, Action<GameObject[]>> s_sceneSetups = new Dictionary<string, Action<GameObject[]>>();
        static readonly Dictionary<int, SceneInfo> s_sceneInfos = new Dictionary<int, SceneInfo>();
        internal static readonly List<object> s_pendingLoads = new List<object>();
        static readonly Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        // The project's assets by type and name: a scene, prefab or data field naming one refers to that object.
        internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();

        internal static GameObject s_constructingFor;
        internal static int s_defer, s_assetDepth, s_buildingScene;
        internal static int s_activeScene;
        static int s_nextHandle = 1, s_ddol;
        static bool s_inFrame, s_booted, s_anyLoaded;

        // ---------- calls ----------
        internal static object Call(Object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }
        internal static void Call(Object context, Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e, context); }
        }
        static readonly object[] s_true = { true }, s_false = { false };

        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            MethodInfo any = null;
            for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                foreach (var m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.ContainsGenericParameters) continue;
                    int n = m.GetParameters().Length;
                    if (argc >= 0 ? n == argc : n == 0) return m;
                    if (argc < 0 && n == 1 && any == null) any = m;
                }
            return any;
        }

        // ---------- objects ----------
        internal static void RegisterGameObject(GameObject go)
        {
            go.m_isAsset = s_assetDepth > 0;
            if (go.m_isAsset) return;
            s_live.Add(go);
            s_roots.Add(go);
            go.m_sceneHandle = s_buildingScene != 0 ? s_buildingScene : ActiveSceneHandle;
        }

        internal static IEnumerable<GameObject> LiveObjects() { foreach (var go in s_live.ToArray()) if (!go.m_destroyed) yield return go; }
        internal static IEnumerable<GameObject> LiveRoots() { foreach (var go in s_roots.ToArray()) if (!go.m_destroyed) yield return go; }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            var prev = s_constructingFor;
            s_constructingFor = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            finally { s_constructingFor = prev; }
            c.m_gameObject = go;
            c.m_hooks = Hooks.Get(type);
            if (c is Transform t) { go.m_transform = t; go.m_components.Insert(0, t); }
            else
            {
                go.m_components.Add(c);
                if (!go.m_isAsset) s_components.Add(c);
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null) { Debug.LogError("AddComponent asking for invalid type"); return null; }
            if ((object)go == null || go.m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (!typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent asking for \"" + type.Name + "\" which is not a Unity engine type."); return null; }
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract. Add component of type that is derived from '" + type.Name + "' instead.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_transform is RectTransform)) return SwapToRect(go);
                return go.m_transform;
            }
            // RequireComponent is honoured, but no DisallowMultipleComponent check is made
            // anywhere below, so a second copy of such a component is always added; Unity refuses
            // to add that second copy.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req == null || (object)go.GetComponent(req) != null) continue;
                    if (req == typeof(RectTransform)) SwapToRect(go);
                    else if (!req.IsAbstract && !req.IsInterface && typeof(Component).IsAssignableFrom(req)) AddComponent(go, req);
                }
            var c = CreateComponent(go, type);
            if ((object)c == null) return null;
            if (!go.m_isAsset && go.activeInHierarchy)
            {
                if (s_defer > 0) s_deferred.Add(go);
                else ActivateComponent(c);
            }
            return c;
        }

        static RectTransform SwapToRect(GameObject go)
        {
            var old = go.m_transform;
            var prev = s_constructingFor;
            s_constructingFor = go;
            RectTransform rt;
            try { rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true); }
            finally { s_constructingFor = prev; }
            rt.m_gameObject = go;
            rt.m_hooks = Hooks.Get(typeof(RectTransform));
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if ((object)old.m_parent != null)
            {
                int i = old.m_parent.m_children.IndexOf(old);
                if (i >= 0) old.m_parent.m_children[i] = rt;
            }
            foreach (var ch in old.m_children) { ch.m_parent = rt; rt.m_children.Add(ch); }
            old.m_children.Clear();
            rt.SetLocalPosition(old.GetLocalPosition());
            int ci = go.m_components.IndexOf(old);
            if (ci >= 0) go.m_components[ci] = rt; else go.m_components.Insert(0, rt);
            go.m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        // ---------- activation ----------
        internal static void BeginDefer() => s_defer++;
        internal static void EndDefer()
        {
            if (--s_defer > 0) return;
            s_defer = 0;
            while (s_deferred.Count > 0)
            {
                var list = s_deferred.ToArray();
                s_deferred.Clear();
                foreach (var go in list) Activate(go);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.m_destroyed || go.m_isAsset) return;
            if (s_defer > 0) { s_deferred.Add(go); return; }
            if (!go.activeInHierarchy) return;
            ActivateRec(go);
        }

        static void ActivateRec(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                ActivateComponent(c);
                if (go.m_destroyed || !go.activeInHierarchy) return;
            }
            foreach (var ch in go.m_transform.m_children.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) return;
                if (ch.m_gameObject.m_activeSelf && (object)ch.m_parent == go.m_transform) ActivateRec(ch.m_gameObject);
            }
        }

        static void ActivateComponent(Component c)
        {
            if (c.m_destroyed || c is Transform) return;
            var go = c.m_gameObject;
            if (go.m_isAsset || !go.activeInHierarchy) return;
            var h = c.m_hooks;
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, h.Awake);
                if (c.m_destroyed || !go.activeInHierarchy) return;
            }
            if (c is Behaviour b && !b.m_enabled) return;
            if (!c.m_enabledCalled)
            {
                c.m_enabledCalled = true;
                Call(c, h.OnEnable);
            }
        }

        static void DisableRec(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, c.m_hooks.OnDisable); }
                if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
            }
            foreach (var ch in go.m_transform.m_children.ToArray())
                if (ch.m_gameObject.m_activeSelf) DisableRec(ch.m_gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.m_isAsset) return;
            bool now = go.activeInHierarchy;
            if (was && !now) DisableRec(go);
            else if (!was && now) Activate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var go = b.m_gameObject;
            if (b.m_destroyed || (object)go == null || go.m_isAsset || !go.activeInHierarchy) return;
            if (b.m_enabled) { if (s_defer > 0) s_deferred.Add(go); else ActivateComponent(b); }
            else if (b.m_enabledCalled) { b.m_enabledCalled = false; Call(b, b.m_hooks.OnDisable); }
        }

        // ---------- hierarchy ----------
        internal static void SetParent(Transform t, Transform p, bool stays)
        {
            if ((object)t.m_parent == (object)p) return;
            var go = t.m_gameObject;
            if ((object)p != null && p.IsChildOf(t))
            {
                Debug.LogError("Cannot set the parent of the GameObject '" + go.name + "' to itself or one of its children.");
                return;
            }
            bool was = !go.m_isAsset && go.activeInHierarchy;
            Vector3 wp = default, ws = default; Quaternion wr = default;
            if (stays) { wp = t.position; wr = t.rotation; ws = t.lossyScale; }
            int scene = SceneHandleOf(go);
            if ((object)t.m_parent != null) t.m_parent.m_children.Remove(t);
            else s_roots.Remove(go);
            t.m_parent = p;
            if ((object)p != null)
            {
                p.m_children.Add(t);
                if (p.m_gameObject.m_isAsset != go.m_isAsset) SetAssetMode(go, p.m_gameObject.m_isAsset, was);
            }
            else if (!go.m_isAsset) { s_roots.Add(go); go.m_sceneHandle = scene != 0 ? scene : ActiveSceneHandle; }
            if (stays)
            {
                t.position = wp;
                t.rotation = wr;
                var ps = (object)p == null ? Vector3.one : p.lossyScale;
                t.localScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            t.hasChanged = true;
            if (go.m_isAsset) return;
            bool now = go.activeInHierarchy;
            if (was && !now) DisableRec(go);
            else if (!was && now) Activate(go);
        }

        static void SetAssetMode(GameObject go, bool asset, bool wasActive)
        {
            if (asset && wasActive) DisableRec(go);
            go.m_isAsset = asset;
            if (!asset) s_live.Add(go);
            foreach (var c in go.m_components)
                if (!(c is Transform)) { if (asset) s_components.Remove(c); else s_components.Add(c); }
            if (asset) s_live.Remove(go);
            foreach (var ch in go.m_transform.m_children) SetAssetMode(ch.m_gameObject, asset, false);
        }

        internal static int GetSiblingIndex(Transform t)
        {
            if ((object)t.m_parent != null) return t.m_parent.m_children.IndexOf(t);
            var go = t.m_gameObject;
            return s_roots.Where(r => !r.m_destroyed && r.m_sceneHandle == go.m_sceneHandle).ToList().IndexOf(go);
        }

        internal static void SetSiblingIndex(Transform t, int index)
        {
            if ((object)t.m_parent != null)
            {
                var l = t.m_parent.m_children;
                if (!l.Remove(t)) return;
                l.Insert(Math.Max(0, Math.Min(index, l.Count)), t);
                return;
            }
            var go = t.m_gameObject;
            if (go.m_isAsset || !s_roots.Remove(go)) return;
            var sibs = s_roots.Where(r => !r.m_destroyed && r.m_sceneHandle == go.m_sceneHandle).ToList();
            index = Math.Max(0, index);
            if (index >= sibs.Count) s_roots.Add(go);
            else s_roots.Insert(s_roots.IndexOf(sibs[index]), go);
        }

        internal static int SceneHandleOf(GameObject go)
        {
            var r = go.m_transform != null ? go.m_transform.root.m_gameObject : go;
            return r.m_isAsset ? 0 : r.m_sceneHandle;
        }

        // ---------- destroy ----------
        internal static void Destroy(Object o, float t)
        {
            if ((object)o == null || o.m_destroyed) return;
            if (IsAsset(o)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            s_pendingDestroy.Add(new KeyValuePair<Object, double>(o, t <= 0f ? double.NegativeInfinity : Time.s_time + t));
        }

        static bool IsAsset(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.m_gameObject;
            return (object)go != null && go.m_isAsset && s_assetDepth == 0 && s_prefabs.ContainsValue(go.m_transform.root.m_gameObject);
        }

        static void ProcessPendingDestroys()
        {
            for (int pass = 0; pass < 8 && s_pendingDestroy.Count > 0; pass++)
            {
                var due = s_pendingDestroy.Where(kv => kv.Value <= Time.s_time).ToList();
                if (due.Count == 0) break;
                s_pendingDestroy.RemoveAll(kv => kv.Value <= Time.s_time);
                foreach (var kv in due) DestroyNow(kv.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.m_destroyed) return;
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + tr.name + "' instead.");
                    break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    var h = Hooks.Get(so.GetType());
                    Call(so, h.OnDisable);
                    Call(so, h.OnDestroy);
                    so.m_destroyed = true;
                    break;
                default: o.m_destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (!go.m_isAsset && go.activeInHierarchy) DisableRec(go);
            DestroyRec(go);
            var t = go.m_transform;
            if ((object)t.m_parent != null) t.m_parent.m_children.Remove(t);
            else s_roots.Remove(go);
        }

        static void DestroyRec(GameObject go)
        {
            if (go.m_destroyed) return;
            go.m_destroyed = true;
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_awoken && !go.m_isAsset) Call(c, c.m_hooks.OnDestroy);
                c.m_destroyed = true;
                if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
            }
            foreach (var ch in go.m_transform.m_children.ToArray()) DestroyRec(ch.m_gameObject);
        }

        static void DestroyComponent(Component c)
        {
            var go = c.m_gameObject;
            if (c.m_enabledCalled) { c.m_enabledCalled = false; Call(c, c.m_hooks.OnDisable); }
            if (c.m_awoken && !go.m_isAsset) Call(c, c.m_hooks.OnDestroy);
            c.m_destroyed = true;
            go?.m_components.Remove(c);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_gameObject;
            if ((object)go == null || go.m_destroyed || go.m_isAsset) return;
            if ((object)go.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_sceneHandle = DdolHandle;
        }

        // ---------- find / messages ----------
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            foreach (var go in s_live.ToArray())
            {
                if (go.m_destroyed || go.m_isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; if (firstOnly) yield break; continue; }
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) { yield return c; if (firstOnly) yield break; }
            }
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool any = false;
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                var m = FindMethod(c.GetType(), methodName, value == null ? -1 : 1) ?? (value != null ? FindMethod(c.GetType(), methodName, 0) : null);
                if (m == null) continue;
                any = true;
                Call(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            return any;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e, string name)
        {
            var go = mb.m_gameObject;
            if (mb.m_destroyed || (object)go == null || go.m_destroyed) return null;
            if (go.m_isAsset || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + go.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = mb, m_root = e, m_methodName = name };
            co.m_stack.Push(e);
            s_coroutines.Add(co);
            Run(co);
            return co;
        }

        static void Run(Coroutine co)
        {
            int guard = 0;
            while (!co.m_done)
            {
                // Unity has no such limit, and a coroutine that keeps stepping without yielding
                // freezes it; this stub logs an error and ends the coroutine after a million
                // steps.
                if (++guard > 1000000) { Debug.LogError("Coroutine did not yield after a million steps; stopped."); co.m_done = true; return; }
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.m_owner); co.m_done = true; return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { co.m_done = true; return; }
                    continue;
                }
                if (SetWait(co, top.Current)) return;
            }
        }

        static bool SetWait(Coroutine co, object y)
        {
            co.m_waitFrame = Time.s_frameCount;
            co.m_waitObj = y;
            switch (y)
            {
                case null: co.m_wait = WaitKind.NextFrame; return true;
                case WaitForSeconds w: co.m_wait = WaitKind.Seconds; co.m_waitUntil = Time.s_time + w.m_Seconds; return true;
                case WaitForEndOfFrame _: co.m_wait = WaitKind.EndOfFrame; return true;
                case WaitForFixedUpdate _: co.m_wait = WaitKind.Fixed; return true;
                case Coroutine c: co.m_wait = c == co ? WaitKind.NextFrame : WaitKind.Coroutine; return true;
                case AsyncOperation _: co.m_wait = WaitKind.Async; return true;
                case CustomYieldInstruction cy:
                    bool keep;
                    try { keep = cy.keepWaiting; }
                    catch (Exception ex) { Debug.LogException(ex, co.m_owner); co.m_done = true; return true; }
                    if (!keep) return false;
                    co.m_wait = WaitKind.Custom; return true;
                case IEnumerator e: co.m_stack.Push(e); return false;
                default: co.m_wait = WaitKind.NextFrame; return true;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            int f = Time.s_frameCount;
            switch (phase)
            {
                case Phase.EndOfFrame: return co.m_wait == WaitKind.EndOfFrame;
                case Phase.Fixed: return co.m_wait == WaitKind.Fixed && f > co.m_waitFrame;
            }
            switch (co.m_wait)
            {
                case WaitKind.NextFrame: return f > co.m_waitFrame;
                case WaitKind.Seconds: return f > co.m_waitFrame && Time.s_time >= co.m_waitUntil;
                case WaitKind.Coroutine: return ((Coroutine)co.m_waitObj).m_done;
                case WaitKind.Async: return ((AsyncOperation)co.m_waitObj).isDone;
                case WaitKind.Custom:
                    if (f <= co.m_waitFrame) return false;
                    try { return !((CustomYieldInstruction)co.m_waitObj).keepWaiting; }
                    catch (Exception ex) { Debug.LogException(ex, co.m_owner); co.m_done = true; return false; }
                default: return false;
            }
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                var mb = co.m_owner;
                var go = mb.m_gameObject;
                if (mb.m_destroyed || (object)go == null || go.m_destroyed || !go.activeInHierarchy) { co.m_done = true; continue; }
                if (Ready(co, phase) && !co.m_done) Run(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> pred)
        {
            foreach (var co in s_coroutines)
                if (!co.m_done && co.m_owner == (object)mb && pred(co)) co.m_done = true;
        }

        // ---------- invoke ----------
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
            s_invokes.Add(new InvokeEntry { owner = mb, name = name, method = m, time = Time.s_time + Math.Max(0f, time), rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes) if (e.owner == (object)mb && (name == null || e.name == name)) e.cancelled = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes) if (!e.cancelled && e.owner == (object)mb && (name == null || e.name == name)) return true;
            return false;
        }
        static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_destroyed) { e.cancelled = true; continue; }
                if (Time.s_time < e.time) continue;
                if (e.rate > 0f) e.time += e.rate; else e.cancelled = true;
                Call(e.owner, e.method);
            }
        }

        // ---------- scenes ----------
        internal static SceneInfo NewScene(string name, string path, int buildIndex)
        {
            var s = new SceneInfo { handle = s_nextHandle++, name = name, path = path, buildIndex = buildIndex };
            s_sceneInfos[s.handle] = s;
            return s;
        }
        internal static SceneInfo GetSceneInfo(int handle) => handle != 0 && s_sceneInfos.TryGetValue(handle, out var s) ? s : null;
        internal static int ActiveSceneHandle
        {
            get
            {
                if (s_activeScene == 0) { var s = NewScene("", "", -1); s.loaded = true; s_activeScene = s.handle; }
                return s_activeScene;
            }
        }
        internal static int DdolHandle
        {
            get
            {
                if (s_ddol == 0) { var s = NewScene("DontDestroyOnLoad", "", -1); s.loaded = true; s_ddol = s.handle; }
                return s_ddol;
            }
        }
        internal static List<SceneInfo> LoadedScenes() =>
            s_sceneInfos.Values.Where(s => s.loaded && s.handle != s_ddol).OrderBy(s => s.handle).ToList();
        internal static List<GameObject> SceneRoots(int handle) =>
            s_roots.Where(r => !r.m_destroyed && r.m_sceneHandle == handle).ToList();

        internal static int FindSceneIndex(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            for (int i = 0; i < s_registered.Count; i++) if (s_registered[i].Key == name) return i;
            string n = name.Replace('\\', '/');
            if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
            n = n.Substring(n.LastIndexOf('/') + 1);
            for (int i = 0; i < s_registered.Count; i++) if (string.Equals(s_registered[i].Key, n, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal static bool RequestLoad(int index, string label, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= s_registered.Count)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return false;
            }
            // Progress jumps straight to 0.9 when the load is queued; in Unity it rises gradually
            // towards 0.9 while the scene loads.
            if (op != null) op.m_progress = 0.9f;
            s_pendingLoads.Add(new PendingLoad { index = index, mode = mode, op = op });
            return true;
        }

        static void ProcessPendingLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                var p = (PendingLoad)s_pendingLoads[0];
                if (p.op != null && !p.op.allowSceneActivation) return;
                s_pendingLoads.RemoveAt(0);
                LoadSceneNow(p.index, p.mode);
                p.op?.SetDone();
            }
        }

        internal static void LoadSceneNow(int index, LoadSceneMode mode, SceneInfo info = null)
        {
            var reg = s_registered[index];
            bool first = !s_anyLoaded;
            s_anyLoaded = true;
            var oldActive = new Scene(ActiveSceneHandle);
            // The path is always built as Assets/Scenes/<name>.unity in this stub, whereas in
            // Unity Scene.path is the real location of the scene asset.
            if (info == null) info = NewScene(reg.Key, "Assets/Scenes/" + reg.Key + ".unity", index);
            List<Component> survivors = null;
            if (mode == LoadSceneMode.Single)
            {
                var unloaded = LoadedScenes().Where(s => s.handle != info.handle).ToList();
                foreach (var root in s_roots.ToArray())
                {
                    if (root.m_destroyed || root.m_sceneHandle == s_ddol) continue;
                    if (first) root.m_sceneHandle = info.handle;
                    else DestroyNow(root);
                }
                foreach (var s in unloaded) s.loaded = false;
                if (!first) foreach (var s in unloaded) if (s.buildIndex >= 0) SceneManager.RaiseUnloaded(new Scene(s.handle));
                survivors = s_components.Where(c => !c.m_destroyed && !c.m_gameObject.m_isAsset).ToList();
                s_activeScene = info.handle;
                Time.s_levelLoadTime = Time.s_time;
            }
            BeginDefer();
            var made = new List<Component>();
            int prevBuilding = s_buildingScene;
            s_buildingScene = info.handle;
            try
            {
                foreach (var t in reg.Value)
                {
                    var go = new GameObject(t.Name);
                    var c = go.AddComponent(t);
                    if ((object)c != null) made.Add(c);
                }
                Wiring.WireScene(made, info.handle);
                if (s_sceneSetups.TryGetValue(reg.Key, out var setup))
                {
                    var before = new HashSet<Component>(SceneRoots(info.handle).SelectMany(go => go.GetComponentsInChildren<Component>(true)));
                    setup(made.Select(c => c.gameObject).ToArray());
                    // Objects the setup added (roots or children) are wired too; fields it set stay as set.
                    var added = SceneRoots(info.handle).SelectMany(go => go.GetComponentsInChildren<Component>(true)).Where(c => !before.Contains(c));
                    Wiring.WireScene(SceneRoots(info.handle).SelectMany(go => go.m_components).Concat(added).ToList(), info.handle);
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_buildingScene = prevBuilding; }
            info.loaded = true;
            EndDefer();
            var scene = new Scene(info.handle);
            if (mode == LoadSceneMode.Single && oldActive != scene) SceneManager.RaiseActiveChanged(oldActive, scene);
            SceneManager.RaiseLoaded(scene, mode);
            if (survivors != null && !first)
            {
                var arg = new object[] { index };
                foreach (var c in survivors)
                    if (!c.m_destroyed && c.m_hooks.OnLevelWasLoaded != null && c.m_gameObject.activeInHierarchy) Call(c, c.m_hooks.OnLevelWasLoaded, arg);
            }
        }

        internal static void UnloadScene(int handle)
        {
            var info = GetSceneInfo(handle);
            if (info == null || !info.loaded) return;
            foreach (var root in SceneRoots(handle)) DestroyNow(root);
            info.loaded = false;
            if (s_activeScene == handle) { var other = LoadedScenes().FirstOrDefault(); s_activeScene = other?.handle ?? 0; }
            SceneManager.RaiseUnloaded(new Scene(handle));
        }

        // ---------- prefabs / assets ----------
        static string NormPath(string p) => (p ?? "").Replace('\\', '/').Trim('/');

        internal static void RegisterPrefab(string path, Func<GameObject> build)
        {
            path = NormPath(path);
            s_prefabBuilders[path] = build;
            s_prefabs.Remove(path);
        }
        internal static IEnumerable<string> PrefabPaths() => s_prefabBuilders.Keys.ToList();

        internal static GameObject GetPrefab(string path)
        {
            path = NormPath(path);
            if (!s_prefabBuilders.ContainsKey(path))
            {
                var k = s_prefabBuilders.Keys.FirstOrDefault(x => string.Equals(x, path, StringComparison.OrdinalIgnoreCase));
                if (k == null) return null;
                path = k;
            }
            if (s_prefabs.TryGetValue(path, out var have) && !have.m_destroyed) return have;
            GameObject go = null;
            s_assetDepth++;
            try
            {
                go = s_prefabBuilders[path]();
                if ((object)go != null)
                {
                    if (!go.m_isAsset) MakeAsset(go);
                    if (string.IsNullOrEmpty(go.name)) go.name = path.Substring(path.LastIndexOf('/') + 1);
                    Wiring.WireTree(go);
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_assetDepth--; }
            if ((object)go != null) s_prefabs[path] = go;
            return go;
        }

        static void MakeAsset(GameObject go)
        {
            var t = go.m_transform;
            if ((object)t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
            else s_roots.Remove(go);
            SetAssetMode(go, true, go.activeInHierarchy);
        }

        internal static void AwakeAsset(ScriptableObject so)
        {
            var h = Hooks.Get(so.GetType());
            Call(so, h.Awake);
            Call(so, h.OnEnable);
        }

        internal static Object CreatePlaceholder(Type t, string name)
        {
            Object o;
            if (s_assets.TryGetValue(t.FullName + "/" + name, out o)) return o;
            try { o = (Object)Activator.CreateInstance(t, true); }
            catch (Exception) { o = (Object)RuntimeHelpers.GetUninitializedObject(t); o.InitObject(); }
            o.name = name;
            return o;
        }

        // ---------- game assemblies ----------
        static bool IsGameName(string n) =>
            !(n == "Stubs" || n == "mscorlib" || n == "netstandard" || n.StartsWith("System") || n.StartsWith("Microsoft") ||
              n.StartsWith("Newtonsoft") || n.StartsWith("xunit") || n.StartsWith("Google.") || n.StartsWith("testhost") ||
              n.StartsWith("NuGet") || n.StartsWith("Castle") || n.StartsWith("Moq") || n.StartsWith("JetBrains") ||
              n.StartsWith("Internal.") || n.StartsWith("Anonymously"));

        internal static List<Assembly> GameAssemblies()
        {
            var list = new List<Assembly>();
            void Add(Assembly a) { if (a != null && !a.IsDynamic && IsGameName(a.GetName().Name) && !list.Contains(a)) list.Add(a); }
            try { Assembly.Load("Game"); } catch (Exception) { }
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                Add(entry);
                foreach (var r in entry.GetReferencedAssemblies())
                    if (IsGameName(r.Name)) { try { Add(Assembly.Load(r)); } catch (Exception) { } }
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) Add(a);
            return list;
        }

        static Type[] TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        internal static Type FindGameType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_typeCache.TryGetValue(name, out var t)) return t;
            foreach (var a in GameAssemblies())
                foreach (var x in TypesOf(a))
                    if (x.FullName == name) { t = x; break; }
            if (t == null)
                foreach (var a in GameAssemblies())
                {
                    foreach (var x in TypesOf(a)) if (x.Name == name) { t = x; break; }
                    if (t != null) break;
                }
            if (t != null) s_typeCache[name] = t;
            return t;
        }

        static void RunInitializers(params RuntimeInitializeLoadType[] kinds)
        {
            foreach (var a in GameAssemblies())
                foreach (var t in TypesOf(a))
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var at = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                        if (at == null || Array.IndexOf(kinds, at.loadType) < 0 || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        Call(null, m);
                    }
                }
        }

        // ---------- host ----------
        internal static void Boot(string firstScene)
        {
            if (s_booted) throw new InvalidOperationException("EngineHost.Boot was already called; call EngineHost.Reset first.");
            int idx = FindSceneIndex(firstScene);
            if (idx < 0) throw new ArgumentException("Scene '" + firstScene + "' is not registered (EngineHost.RegisterScene).");
            s_booted = true;
            var info = NewScene(s_registered[idx].Key, "Assets/Scenes/" + s_registered[idx].Key + ".unity", idx);
            s_activeScene = info.handle;
            // All four early kinds run in a single pass, in type and method order, so an
            // AfterAssembliesLoaded method can run before a SubsystemRegistration one; Unity runs
            // each kind as a separate stage, in the order listed.
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadSceneNow(idx, LoadSceneMode.Single, info);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            // As on a device, the application gains focus once it has started.
            Broadcast(h => h.OnApplicationFocus, Bool(true));
        }

        internal static void Frame()
        {
            if (s_inFrame) throw new InvalidOperationException("EngineHost.Step cannot be called from inside a frame.");
            s_inFrame = true;
            try
            {
                WebStandIn.Settle();
                EngineHost.RaiseFrameStarted();
                Time.Advance();

                foreach (var c in s_components.ToArray())
                    if (!c.m_destroyed && !c.m_started && c.m_enabledCalled)
                    {
                        c.m_started = true;
                        var r = Call(c, c.m_hooks.Start);
                        if (r is IEnumerator e && c is MonoBehaviour mb && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) StartCoroutine(mb, e, "Start");
                    }

                int steps = 0;
                while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6 && steps++ < 20)
                {
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Time.s_inFixedTimeStep = true;
                    try { RunHook(h => h.FixedUpdate); }
                    finally { Time.s_inFixedTimeStep = false; }
                    RunCoroutines(Phase.Fixed);
                }
                // Catch-up here stops after 20 fixed steps, and fixed time then jumps to the
                // current time; Unity instead bounds catch-up through Time.maximumDeltaTime.
                if (steps >= 20) Time.s_fixedTime = Time.s_time;

                RunHook(h => h.Update);
                RunInvokes();
                RunCoroutines(Phase.Normal);
                RunHook(h => h.LateUpdate);
                RunCoroutines(Phase.EndOfFrame);
                ProcessPendingDestroys();
                ProcessPendingLoads();

                s_live.RemoveAll(g => g.m_destroyed || g.m_isAsset);
                s_components.RemoveAll(c => c.m_destroyed || c.m_gameObject.m_isAsset);
                s_coroutines.RemoveAll(c => c.m_done);
                s_invokes.RemoveAll(e => e.cancelled);
            }
            finally { s_inFrame = false; }
            EngineHost.RaiseFrameEnded();
        }

        static void RunHook(Func<Hooks, MethodInfo> pick)
        {
            // Hooks run in the order components were added to the list. Neither
            // [DefaultExecutionOrder] nor the Script Execution Order settings, both of which Unity
            // applies, is read.
            foreach (var c in s_components.ToArray())
            {
                if (c.m_destroyed || !c.m_started || !c.m_enabledCalled) continue;
                var m = pick(c.m_hooks);
                if (m != null) Call(c, m);
            }
        }

        internal static void Broadcast(Func<Hooks, MethodInfo> pick, object[] args)
        {
            foreach (var c in s_components.ToArray())
            {
                if (c.m_destroyed || !c.m_awoken || c.m_gameObject.m_isAsset || !c.m_gameObject.activeInHierarchy) continue;
                var m = pick(c.m_hooks);
                if (m != null) Call(c, m, args);
            }
        }
        internal static object[] Bool(bool b) => b ? s_true : s_false;

        internal static void DestroyAll()
        {
            foreach (var root in s_roots.ToArray()) DestroyNow(root);
        }

        internal static void Reset()
        {
            s_pendingLoads.Clear();
            s_pendingDestroy.Clear();
            try { DestroyAll(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var p in s_prefabs.Values) DestroyRec(p);
            s_live.Clear(); s_roots.Clear(); s_components.Clear(); s_coroutines.Clear(); s_invokes.Clear();
            s_deferred.Clear(); s_defer = 0; s_assetDepth = 0; s_buildingScene = 0;
            s_registered.Clear(); s_sceneSetups.Clear(); s_sceneInfos.Clear(); s_activeScene = 0; s_ddol = 0;
            s_prefabBuilders.Clear(); s_prefabs.Clear(); s_assets.Clear();
            s_booted = false; s_anyLoaded = false; s_inFrame = false;
            Time.ResetAll();
            Random.InitState(Random.SeedFromEnvironment());
            PlayerPrefs.ClearCache();
            Resources.ClearCache();
            Application.s_quitRequested = false;
            Application.isFocused = true;
            Application.ResetPaths();
            ResetGameStatics();
        }

        // A new start of the program begins with fresh statics: the game's static fields (singletons, the popup
        // service's tables, caches, events) are zeroed and its type initializers run again, so nothing of an
        // earlier run in this process (tests start the program many times) reaches the next. Reflection's
        // TypeInitializer.Invoke does not run an initializer twice, so each is called from a dynamic method.
        static List<FieldInfo> s_gameStatics;
        static List<Action> s_gameInitializers;

        static void ResetGameStatics()
        {
            if (s_gameInitializers == null)
            {
                Assembly game;
                try { game = Assembly.Load("Game"); } catch (Exception) { return; }
                var types = TypesOf(game).Where(t => !t.ContainsGenericParameters).ToList();
                foreach (var t in types.ToArray())
                    for (var b = t.BaseType; b != null && b.Assembly == game; b = b.BaseType)
                        if (b.IsConstructedGenericType && !types.Contains(b)) types.Add(b);
                s_gameStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
                s_gameInitializers = new List<Action>();
                foreach (var t in types.Where(t => t.TypeInitializer != null))
                {
                    var method = new System.Reflection.Emit.DynamicMethod(t.Name + "_cctor", null, Type.EmptyTypes, t.Module, true);
                    var il = method.GetILGenerator();
                    il.Emit(System.Reflection.Emit.OpCodes.Call, t.TypeInitializer);
                    il.Emit(System.Reflection.Emit.OpCodes.Ret);
                    s_gameInitializers.Add((Action)method.CreateDelegate(typeof(Action)));
                }
            }
            foreach (var f in s_gameStatics) f.SetValue(null, null);
            foreach (var init in s_gameInitializers)
                try { init(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
