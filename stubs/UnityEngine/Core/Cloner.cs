// Stand-in for Unity's Object.Instantiate (Unity engine): deep copy of a GameObject tree; references inside the copy point to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool hasPos, Vector3 pos, Quaternion rot, bool worldStays)
        {
            if ((object)original == null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            if ((object)srcGo == null)
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Engine.AwakeAsset(so);
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            bool asset = Engine.s_assetDepth > 0 || ((object)parent != null && parent.m_gameObject.m_isAsset);
            GameObject root;
            Engine.BeginDefer();
            try
            {
                if (asset) Engine.s_assetDepth++;
                try { root = CloneTree(srcGo, map, pairs); }
                finally { if (asset) Engine.s_assetDepth--; }
                foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, map);
                root.name = srcGo.name + "(Clone)";

                var st = srcGo.m_transform;
                var rt = root.m_transform;
                bool srcIsChild = (object)st.m_parent != null;
                if (hasPos)
                {
                    if ((object)parent != null) Engine.SetParent(rt, parent, false);
                    rt.position = pos;
                    rt.rotation = rot;
                }
                else if ((object)parent != null)
                {
                    if (worldStays)
                    {
                        var wp = st.position; var wr = st.rotation;
                        Engine.SetParent(rt, parent, false);
                        rt.position = wp; rt.rotation = wr;
                    }
                    else Engine.SetParent(rt, parent, false);
                }
                else if (srcIsChild)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
                Engine.Activate(root);
            }
            finally { Engine.EndDefer(); }

            if (original is Component oc) return map.TryGetValue(oc, out var m) ? (Object)m : null;
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, true);
            go.m_activeSelf = src.m_activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            go.isStatic = src.isStatic;
            map[src] = go;
            foreach (var c in src.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                if (c is Transform st)
                {
                    var dt = (Transform)Engine.CreateComponent(go, st.GetType());
                    dt.m_localPosition = st.m_localPosition;
                    dt.m_localRotation = st.m_localRotation;
                    dt.m_localScale = st.m_localScale;
                    if (st is RectTransform srt && dt is RectTransform drt) drt.CopyLayoutFrom(srt);
                    map[st] = dt;
                }
                else
                {
                    var dc = Engine.CreateComponent(go, c.GetType());
                    if ((object)dc == null) continue;
                    map[c] = dc;
                    pairs.Add(new KeyValuePair<Component, Component>(c, dc));
                }
            }
            foreach (var ch in src.m_transform.m_children.ToArray())
            {
                var cc = CloneTree(ch.m_gameObject, map, pairs);
                Engine.s_roots.Remove(cc);
                cc.m_transform.m_parent = go.m_transform;
                go.m_transform.m_children.Add(cc.m_transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
            CopyObjectFields(src, dst, src.GetType(), map, 0);
        }

        static void CopyObjectFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (var t = type; t != null && !JsonUtility.IsCoreBase(t); t = t.BaseType)
            {
                bool stub = t.Assembly == Engine.StubsAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!stub && (!JsonUtility.IsSerializedField(f) || !JsonUtility.IsSerializableType(f.FieldType, true))) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, stub, depth));
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool stub, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // Structs are returned as they are, so any list or class reference inside a struct
            // field still points at the source's object; Unity's Instantiate copies the serialized
            // contents of struct fields deeply.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            // If one plain object is reached twice, both places get the same copy, and cycles are
            // kept. Unity's serializer without SerializeReference gives each field its own
            // separate copy and does not keep cycles.
            if (map.TryGetValue(v, out var seen)) return seen;
            if (depth > 16) return v;
            if (v is Array arr)
            {
                // Unity does not serialize multidimensional arrays, so its clone keeps the field's
                // default value; this stub gives a shallow copy of the array instead.
                if (arr.Rank != 1) return arr.Clone();
                var n = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = n;
                for (int i = 0; i < arr.Length; i++) n.SetValue(CloneValue(arr.GetValue(i), map, stub, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (var x in (IList)v) l.Add(CloneValue(x, map, stub, depth + 1));
                return l;
            }
            if (v is Delegate) return stub ? v : null;
            if (stub && v is IDictionary d && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in d) nd[e.Key] = CloneValue(e.Value, map, stub, depth + 1);
                return nd;
            }
            if (DeepCopy(t))
            {
                var copy = JsonUtility.CreateInstance(t);
                map[v] = copy;
                CopyObjectFields(v, copy, t, map, depth + 1);
                return copy;
            }
            return v;
        }

        static bool DeepCopy(Type t)
        {
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.Assembly == Engine.StubsAssembly && (t.Name == "AnimationCurve" || t.Name == "Gradient")) return true;
            return t.IsSerializable && !t.IsAbstract;
        }
    }
}
