// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's field rules (public or [SerializeField] fields of [Serializable] types), written with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializer s_strict, s_loose;

        internal static JsonSerializer Strict => s_strict ?? (s_strict = Make(false));
        internal static JsonSerializer Loose => s_loose ?? (s_loose = Make(true));

        static JsonSerializer Make(bool loose)
        {
            var s = new JsonSerializerSettings
            {
                ContractResolver = new UnityContractResolver(loose),
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Culture = CultureInfo.InvariantCulture,
                FloatParseHandling = FloatParseHandling.Double,
                MaxDepth = 64,
            };
            if (loose) s.Converters.Add(new ObjectRefConverter());
            return JsonSerializer.Create(s);
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj is Object o && !(o is MonoBehaviour) && !(o is ScriptableObject))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            if (obj.GetType().IsPrimitive || obj is string || obj is IEnumerable) return "{}";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                Strict.Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = CreateInstance(type);
            Populate(json, obj, Strict);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Populate(json, objectToOverwrite, Strict);
        }

        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void Populate(string json, object target, JsonSerializer serializer)
        {
            try
            {
                using (var r = new JsonTextReader(new StringReader(json)) { Culture = CultureInfo.InvariantCulture })
                {
                    if (!r.Read() || r.TokenType != JsonToken.StartObject) throw new JsonReaderException("JSON must be an object");
                    serializer.Populate(r, target);
                }
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false));

        internal static bool IsCoreBase(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);

        // Unity's rule for which field types its serializer writes.
        internal static bool IsSerializableType(Type t, bool allowObjects)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return allowObjects;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType(), allowObjects);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0], allowObjects);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == typeof(Object).Assembly) return true;
            return t.IsSerializable;
        }
        static bool IsElement(Type e, bool allowObjects) =>
            !(e.IsArray || (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>))) && IsSerializableType(e, allowObjects);

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            readonly bool m_loose;
            public UnityContractResolver(bool loose) { m_loose = loose; }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var list = new List<JsonProperty>();
                var names = new HashSet<string>();
                foreach (var f in Fields(type))
                {
                    if (!IsSerializedField(f)) continue;
                    // In strict mode, a field typed as UnityEngine.Object, or as an array or List
                    // of such objects, is left out entirely. Unity's JsonUtility instead writes
                    // such a reference as an object holding its instance ID.
                    if (!m_loose && !IsSerializableType(f.FieldType, false)) continue;
                    if (m_loose && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    var p = base.CreateProperty(f, MemberSerialization.Fields);
                    p.PropertyName = f.Name;
                    p.UnderlyingName = f.Name;
                    p.Readable = true; p.Writable = true; p.Ignored = false;
                    p.ValueProvider = new FieldValueProvider(f, !m_loose);
                    if (names.Add(f.Name)) list.Add(p); else { list.RemoveAll(x => x.PropertyName == f.Name); list.Add(p); }
                }
                return list;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface && !objectType.IsValueType)
                {
                    c.DefaultCreator = () => CreateInstance(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }
        }

        sealed class FieldValueProvider : IValueProvider
        {
            readonly FieldInfo m_field;
            readonly bool m_unityNulls;
            public FieldValueProvider(FieldInfo f, bool unityNulls) { m_field = f; m_unityNulls = unityNulls; }
            public void SetValue(object target, object value) => m_field.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = m_field.GetValue(target);
                if (v != null || !m_unityNulls) return v;
                var t = m_field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                return null;
            }
        }

        // Asset JSON (Resources): a UnityEngine.Object field is written as a Resources path.
        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var tok = JToken.Load(reader);
                if (tok.Type == JTokenType.String)
                {
                    string path = (string)tok;
                    if (string.IsNullOrEmpty(path)) return null;
                    var o = Resources.Load(path, objectType);
                    if ((object)o == null && !typeof(Component).IsAssignableFrom(objectType) && objectType != typeof(GameObject)
                        && !typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                        o = Engine.CreatePlaceholder(objectType, System.IO.Path.GetFileName(path));
                    return o;
                }
                return null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                if (o == null) writer.WriteNull(); else writer.WriteValue(o.name);
            }
        }
    }
}
