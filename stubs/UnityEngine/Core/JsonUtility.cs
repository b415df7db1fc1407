// Stand-in for UnityEngine.JsonUtility: Unity's field rules (public and [SerializeField] fields of [Serializable] types, arrays and lists; no properties, no dictionaries), handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves null fields out of the output. Unity's serializer has no
        /// nulls for strings or serializable class fields: it writes an empty string or a
        /// default-built object instead.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// There is no check on the type here, so types derived from UnityEngine.Object are created
        /// like any other class. Unity throws an ArgumentException for them and supports them only
        /// through FromJsonOverwrite.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }

        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                else if (!objectType.IsValueType)
                    contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                var hierarchy = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType) hierarchy.Insert(0, t);
                foreach (var t in hierarchy)
                {
                    var engineValue = t.IsValueType && t.Namespace == "UnityEngine";
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsLiteral || !(engineValue && field.IsPublic || Cloner.Serialized(field)) || !Supported(field.FieldType)) continue;
                        var property = CreateProperty(field, memberSerialization);
                        property.Readable = property.Writable = true;
                        property.PropertyName = field.Name;
                        properties.Add(property);
                    }
                }
                return properties;
            }

            static bool Supported(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
                if (type.IsArray) return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && Supported(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var item = type.GetGenericArguments()[0];
                    return !item.IsArray && !(item.IsGenericType && item.GetGenericTypeDefinition() == typeof(List<>)) && Supported(item);
                }
                if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition) return false;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
                return type.IsSerializable || type.IsValueType && type.Namespace == "UnityEngine";
            }
        }
    }
}
