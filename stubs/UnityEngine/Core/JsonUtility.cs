// Stand-in for the Unity engine: JsonUtility under Unity's rules (public and [SerializeField] fields of
// serializable types, lists and arrays, enums as numbers, no dictionaries or properties,
// ISerializationCallbackReceiver called), handed on to Newtonsoft.Json. A reference to an asset is read
// from its Resources path; one to a live object is written as {"instanceID": n}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectReferenceConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Newtonsoft writes a top-level array, list or primitive as JSON of its own kind,
            // while Unity's ToJson only handles an object and gives {} for these.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Newtonsoft reads a top-level array or primitive into the requested type, while
            // Unity's FromJson throws an ArgumentException because the JSON must represent an
            // object type.
            object result = JsonConvert.DeserializeObject(json, type, settings);
            SerializedFields.FillDefaults(result);
            return result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            SerializedFields.FillDefaults(objectToOverwrite);
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => SerializedFields.Fields(objectType).Where(f => !IsDictionary(f.FieldType)).Cast<MemberInfo>().ToList();

            static bool IsDictionary(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                // Unity makes a class without a parameterless constructor without calling any constructor.
                if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// UnityEngine.Object fields inside serialized data: no nested copies, only references.
        class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override bool CanRead => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Resources.Load((string)token, objectType);
                if (token is JObject obj && obj["instanceID"] != null)
                {
                    int id = (int)obj["instanceID"];
                    return Engine.Find(objectType, true).FirstOrDefault(x => x.GetInstanceID() == id);
                }
                return null;
            }
        }
    }
}
