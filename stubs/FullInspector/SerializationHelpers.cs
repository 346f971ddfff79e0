// Stand-in for FullInspector.SerializationHelpers and JsonNetSerializer (Full Inspector): JSON (de)serialization handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FullInspector
{
    public abstract class BaseSerializer
    {
        public abstract string Serialize(Type storageType, object value);
        public abstract object Deserialize(Type storageType, string serializedState);
    }

    public class JsonNetSerializer : BaseSerializer
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new UnityContractResolver(),
        };

        public override string Serialize(Type storageType, object value) => JsonConvert.SerializeObject(value, storageType, s_settings);
        public override object Deserialize(Type storageType, string serializedState) => JsonConvert.DeserializeObject(serializedState, storageType, s_settings);

        // Unity value types (Vector3, Color, ...) go by their fields only; references to engine objects are not written.
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.IsValueType && objectType.Namespace == "UnityEngine")
                    return new List<MemberInfo>(objectType.GetFields(BindingFlags.Public | BindingFlags.Instance));
                return base.GetSerializableMembers(objectType);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                // Members whose type is a UnityEngine.Object are left out both when writing and
                // when reading, so such references do not survive a round trip, whereas Full
                // Inspector itself keeps references to engine objects.
                if (typeof(UnityEngine.Object).IsAssignableFrom(p.PropertyType)) p.Ignored = true;
                return p;
            }
        }
    }

    public static class SerializationHelpers
    {
        public static string SerializeToContent<T, TSerializer>(T value) where TSerializer : BaseSerializer, new()
            => new TSerializer().Serialize(typeof(T), value);

        public static T DeserializeFromContent<T, TSerializer>(string content) where TSerializer : BaseSerializer, new()
            => (T)new TSerializer().Deserialize(typeof(T), content);
    }
}
