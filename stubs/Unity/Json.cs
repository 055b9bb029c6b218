// Stands in for Unity's JsonUtility (handed on to Newtonsoft.Json) and PlayerPrefs (kept in a JSON file; like Unity's, it throws off the main thread).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                Host.Fields(type).Where(f => !Host.RefersToObject(f.FieldType) && !(typeof(Object).IsAssignableFrom(f.DeclaringType) && f.DeclaringType.Assembly == typeof(Object).Assembly)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ObjectCreationHandling = typeof(IEnumerable).IsAssignableFrom(property.PropertyType) ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                if (!property.PropertyType.IsValueType) property.ValueProvider = new NullAsEmpty(property.ValueProvider, property.PropertyType);
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract) contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return contract;
            }
        }

        // As Unity writes them: a null string as "", a null array or list as [], a null [Serializable] class as a default one.
        private class NullAsEmpty : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;
            public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target)
                ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Host.New(type));
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != "" ? p : "playerprefs.json";

        private static Dictionary<string, object> Values
        {
            get
            {
                // This stub checks the thread only once Host.mainThread has been set, whereas
                // Unity's PlayerPrefs always throws when called from a thread other than the main
                // one.
                if (Host.mainThread != null && Thread.CurrentThread != Host.mainThread)
                    throw new InvalidOperationException("PlayerPrefs can only be called from the main thread.");
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var pair in JObject.Parse(File.ReadAllText(FilePath)))
                        values[pair.Key] = pair.Value.Type == JTokenType.Integer ? pair.Value.Value<int>() : (object)pair.Value.ToString();
                return values;
            }
        }

        internal static void Reload() => values = null;
        /// <summary>
        /// In this stub every Set and DeleteAll rewrites the whole JSON file at once, whereas
        /// Unity's PlayerPrefs keeps changes in memory until PlayerPrefs.Save is called or the
        /// application quits.
        /// </summary>
        private static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        private static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() { Values.Clear(); Save(); }
    }
}
