/*
 * Plugs Newtonsoft.Json into RestSharp as the client's serializer. Request bodies are written
 * indented through CustomResolver, which renames any member marked with
 * JsonPropertyTypeAsNameAttribute to its type's name.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serialization;
using RestSharp.Serializers;

namespace NorsaVo {
    public class CustomSerializer : IRestSerializer, ISerializer, IDeserializer {
        public string ContentType { get; set; } = "application/json";
        
        public string[] SupportedContentTypes { get; } = {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings() {
            ContractResolver = new CustomResolver(),
            Formatting = Formatting.Indented
        };
        
        
        public DataFormat DataFormat => DataFormat.Json;

        public string Serialize(object obj) {
            return JsonConvert.SerializeObject(obj, serializerSettings);
        }

        /// <summary>
        /// RestSharp hands over the body as a Parameter, and only its Value is serialized.
        /// </summary>
        public string Serialize(Parameter bodyParameter) {
            return Serialize(bodyParameter.Value);
        }

        public T Deserialize<T>(IRestResponse response) {
            // Uses JsonConvert defaults instead of serializerSettings, so the resolver's renaming
            // affects only outgoing bodies.
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }

    public class CustomResolver : DefaultContractResolver {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization) {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            
            if (member.GetCustomAttribute<JsonPropertyTypeAsNameAttribute>() != null) {
                // Arrays take their element type's name and other types their own. A string[]
                // member is written as String, while a List<string> member is written as List`1
                // because GetElementType returns null for it.
                property.PropertyName = (property.PropertyType.GetElementType() ?? property.PropertyType).Name;
            }
            
            return property;
        }
    }

    public class JsonPropertyTypeAsNameAttribute : Attribute { }
}
