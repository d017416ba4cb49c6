/*
 * Converts SerializedConstruction to and from JSON and to and from a binary form made by
 * ProtoBufModelsSerializer with Config_Lego.ProfileSerializer. The JSON side uses shared default
 * settings unless a caller passes its own. The binary side logs failures through CSDebug instead
 * of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
	public static class SerializedConstructionExtensions
	{

		/// <summary>
		/// Keeps only the properties that Newtonsoft marks as writable, so get-only properties are
		/// left out of the JSON.
		/// </summary>
		public class ExcludeNonWriteablePropertiesResolver : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
			}
		}

		/// <summary>
		/// These are the defaults for ToJson and FromJson: indented output, Vector3Int written as
		/// an x/y/z object, and only writable properties.
		/// </summary>
		public static readonly JsonSerializerSettings PrettyPrintJsonSerializerSettings = new JsonSerializerSettings
		{
			Formatting = Formatting.Indented,
			Converters = new List<JsonConverter> { new Vector3IntJsonConverter() },
			ContractResolver = new ExcludeNonWriteablePropertiesResolver(),
		};

		public static string ToJson(this SerializedConstruction construction, JsonSerializerSettings jsonSerializerSettings = null)
		{
			return JsonConvert.SerializeObject(construction, jsonSerializerSettings ?? PrettyPrintJsonSerializerSettings); // Indented - To much data wrapped!
		}

		public static SerializedConstruction FromJson(string json, JsonSerializerSettings jsonSerializerSettings = null)
		{
			return JsonConvert.DeserializeObject<SerializedConstruction>(json, jsonSerializerSettings ?? PrettyPrintJsonSerializerSettings);
		}

		public static byte[] ToBinary(this SerializedConstruction construction)
		{
			ProtoBufModelsSerializer.DeSerializationStatus status;
			byte[] binaryData;
			status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, construction, null, false, out binaryData);
			// On failure the error is logged, but the method still returns whatever binaryData the
			// serializer produced.
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				CSDebug.LogError($"Error serializing SerializedConstruction!\n{status}");
			}
			return binaryData;
		}

		public static SerializedConstruction FromBinary(this byte[] data)
		{
			ProtoBufModelsSerializer.DeSerializationStatus status;
			SerializedConstruction construction;
			List<KeyValuePair<string, string>> deserializationHeader;
			status = ProtoBufModelsSerializer.Deserialize(Config_Lego.ProfileSerializer, data, out construction, out deserializationHeader);
			// On failure this returns null, so callers that set fields on the result need a
			// successful decode.
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				CSDebug.LogError($"Error deserializing SerializedConstruction!\n{status}");
				return null;
			}
			return construction;
		}
	}
}
