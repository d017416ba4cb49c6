/*
 * Writes Vector3Int as a JSON object with x, y and z integers and reads that same shape back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace TelroDex
{
	public class Vector3IntJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector3Int);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Reading expects the keys x, y and z inside the object.
			if (reader.TokenType == JsonToken.StartObject)
			{
				var load = JObject.Load(reader);
				return new Vector3Int((int)load["x"], (int)load["y"], (int)load["z"]);
			}
			else if (reader.TokenType == JsonToken.Null)
			{
				// in case of null exit and return null
				return null;
			}
			else
			{
				// Any other token, such as an array or a number, throws instead of being
				// converted.
				throw new JsonException("Unexpected token type: " + reader.TokenType);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A null value is written as JSON null.
			if (value != null)
			{
				Vector3Int v = (Vector3Int)value;
				var o = new JObject(
					new JProperty("x", v.x),
					new JProperty("y", v.y),
					new JProperty("z", v.z)
				);
				o.WriteTo(writer);
			}
			else
			{
				// in the case it is null
				var o = JValue.CreateNull();
				o.WriteTo(writer);
			}
		}
	}
}
