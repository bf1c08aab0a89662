// Stand-in for the JsonFx library (JsonFx.Json.JsonReader): reads JSON into the callers' classes with Newtonsoft.Json.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json {
	public static class JsonReader {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ContractResolver = new SkipUnityResolver(),
		};

		/// <summary>A new T filled from the JSON text; default(T) when the text is empty or not JSON of that shape.</summary>
		public static T Deserialize<T>(string json) {
			if (string.IsNullOrWhiteSpace(json)) return default(T);
			try {
				return JsonConvert.DeserializeObject<T>(json, settings);
			} catch (JsonException) {
				return default(T);
			}
		}

		// Leaves out fields of Unity types (Texture2D image, ...): the JSON never fills them.
		class SkipUnityResolver : DefaultContractResolver {
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				Type type = property.PropertyType;
				while (type != null && type.IsArray) type = type.GetElementType();
				if (type != null && type.Namespace == "UnityEngine") property.Ignored = true;
				return property;
			}
		}
	}
}
