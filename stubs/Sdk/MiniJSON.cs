// Stand-in for MiniJSON (MiniJSON.Json): hands on to System.Text.Json; objects read as Dictionary<string, object>, arrays as List<object>, numbers as long or double.
// LOLSDK.MiniJSON only holds the namespace that a game file's using names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Null for null or for text that is not JSON.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json)) return Read(document.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> obj = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject()) obj[property.Name] = Read(property.Value);
					return obj;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray()) list.Add(Read(item));
					return list;
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// Dictionaries become objects, other collections arrays; a value of another type is written as its ToString().
		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(writer, obj);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null: writer.WriteNullValue(); break;
				case string s: writer.WriteStringValue(s); break;
				case bool b: writer.WriteBooleanValue(b); break;
				case char c: writer.WriteStringValue(c.ToString()); break;
				case float f: writer.WriteNumberValue(f); break;
				case double d: writer.WriteNumberValue(d); break;
				case decimal m: writer.WriteNumberValue(m); break;
				case ulong u: writer.WriteNumberValue(u); break;
				case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: writer.WriteNumberValue(Convert.ToInt64(value)); break;
				case IDictionary dictionary:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dictionary)
					{
						writer.WritePropertyName(entry.Key.ToString());
						Write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list) Write(writer, item);
					writer.WriteEndArray();
					break;
				default: writer.WriteStringValue(value.ToString()); break;
			}
		}
	}
}

namespace LOLSDK.MiniJSON
{
	public static class Json { }
}
