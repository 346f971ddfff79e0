// Stand-in for the scene and prefab data Unity deserializes (Unity engine): fills null serialized fields of game components as an inspector would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Wiring
    {
        const int MaxDepth = 3;
        static readonly string[] s_assetTypes = { "UnityEngine.Sprite", "UnityEngine.Texture2D", "UnityEngine.AudioClip", "UnityEngine.Material" };

        sealed class Ctx
        {
            public int scene;
            public GameObject tree;
            public readonly HashSet<Component> done = new HashSet<Component>();
        }

        internal static void WireScene(List<Component> roots, int sceneHandle)
        {
            var ctx = new Ctx { scene = sceneHandle };
            foreach (var c in roots) WireGo(c.m_gameObject, 0, ctx);
        }

        internal static void WireTree(GameObject root)
        {
            var ctx = new Ctx { tree = root };
            foreach (var c in root.GetComponentsInChildren<Component>(true)) Wire(c, 0, ctx);
        }

        static void WireGo(GameObject go, int depth, Ctx ctx)
        {
            foreach (var c in go.m_components.ToArray()) Wire(c, depth, ctx);
        }

        static IEnumerable<Component> Scope(Ctx ctx)
        {
            if ((object)ctx.tree != null) return ctx.tree.GetComponentsInChildren<Component>(true);
            return Engine.s_live.ToArray().Where(go => !go.m_destroyed && Engine.SceneHandleOf(go) == ctx.scene).SelectMany(go => go.m_components.ToArray());
        }

        static void Wire(Component c, int depth, Ctx ctx)
        {
            if (c.m_destroyed || !ctx.done.Add(c)) return;
            for (var t = c.GetType(); t != null && t.Assembly != Engine.StubsAssembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!JsonUtility.IsSerializedField(f) || f.GetValue(c) != null) continue;
                    object v;
                    try { v = Make(c, f.Name, f.FieldType, depth, ctx); }
                    catch (Exception e) { Debug.LogException(e); continue; }
                    if (v != null && f.FieldType.IsInstanceOfType(v)) f.SetValue(c, v);
                }
        }

        /// <summary>
        /// Unity leaves a serialized reference null when the saved data assigns nothing; here a
        /// null field gets an existing component of its type from the same scene or tree (for types
        /// outside the stubs assembly), else a new child named after the field, or, for names
        /// ending in Prefab, a detached template, each wired in turn until MaxDepth; listed asset
        /// types get a placeholder.
        /// </summary>
        static object Make(Component owner, string name, Type ft, int depth, Ctx ctx)
        {
            bool prefab = name.EndsWith("Prefab", StringComparison.Ordinal);
            if (ft == typeof(GameObject))
            {
                if (depth >= MaxDepth) return null;
                return prefab ? Template(name, null, depth) : Child(owner, name, null, depth, ctx);
            }
            if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters)
            {
                if (!prefab && ft.Assembly != Engine.StubsAssembly)
                    foreach (var x in Scope(ctx))
                        if (!x.m_destroyed && x != (object)owner && ft.IsInstanceOfType(x)) return x;
                if (depth >= MaxDepth) return null;
                return prefab ? Template(name, ft, depth) : Child(owner, name, ft, depth, ctx);
            }
            if (Array.IndexOf(s_assetTypes, ft.FullName) >= 0 && !ft.IsAbstract) return Engine.CreatePlaceholder(ft, name);
            return null;
        }

        static Component AddTyped(GameObject go, Type type)
        {
            if (type == typeof(RectTransform)) return go.AddComponent(typeof(RectTransform));
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            return go.AddComponent(type);
        }

        static object Child(Component owner, string name, Type type, int depth, Ctx ctx)
        {
            var go = new GameObject(name);
            if (owner.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            go.transform.SetParent(owner.transform, false);
            if (type == null) return go;
            var c = AddTyped(go, type);
            if ((object)c == null) return null;
            WireGo(go, depth + 1, ctx);
            return c;
        }

        static object Template(string name, Type type, int depth)
        {
            Engine.s_assetDepth++;
            try
            {
                var go = new GameObject(name);
                if (type == null) return go;
                var c = AddTyped(go, type);
                if ((object)c == null) return null;
                var tctx = new Ctx { tree = go };
                foreach (var x in go.m_components.ToArray()) Wire(x, depth + 1, tctx);
                return c;
            }
            finally { Engine.s_assetDepth--; }
        }
    }
}
