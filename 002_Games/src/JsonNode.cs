using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

/// <summary>
/// A read-only view of parsed JSON. obj is the plain value behind the node: a dictionary, a list, a
/// string, a long, a double, a bool, or null where the JSON has null or the key or index is missing,
/// so a missing part can be indexed further without throwing.
/// </summary>
public class JsonNode
{
	public readonly object obj;

	public JsonNode(object obj)
	{
		this.obj = obj;
	}

	public static JsonNode Parse(string json)
	{
		using (var document = JsonDocument.Parse(json))
		{
			return new JsonNode(ToObject(document.RootElement));
		}
	}

	private static object ToObject(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				var dictionary = new Dictionary<string, object>();
				foreach (var property in element.EnumerateObject())
				{
					dictionary[property.Name] = ToObject(property.Value);
				}
				return dictionary;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var item in element.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long l;
				return element.TryGetInt64(out l) ? (object)l : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public JsonNode this[string key]
	{
		get
		{
			var dictionary = obj as Dictionary<string, object>;
			object value = null;
			if (dictionary != null)
			{
				dictionary.TryGetValue(key, out value);
			}
			return new JsonNode(value);
		}
	}

	public JsonNode this[int index]
	{
		get
		{
			var list = obj as List<object>;
			if (list != null)
			{
				return new JsonNode(index >= 0 && index < list.Count ? list[index] : null);
			}
			return new JsonNode(null);
		}
	}

	/// <summary>
	/// Items of an array, entries of an object, 0 for anything else.
	/// </summary>
	public int Count
	{
		get
		{
			var list = obj as List<object>;
			if (list != null)
			{
				return list.Count;
			}
			var dictionary = obj as Dictionary<string, object>;
			return dictionary != null ? dictionary.Count : 0;
		}
	}

	public List<string> GetKeys()
	{
		var dictionary = obj as Dictionary<string, object>;
		return dictionary != null ? new List<string>(dictionary.Keys) : new List<string>();
	}

	/// <summary>
	/// The value as T (string, long, int, double, float, bool or their nullable forms); a missing
	/// value gives T's default.
	/// </summary>
	public T Get<T>()
	{
		if (obj == null)
		{
			return default(T);
		}
		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		if (type.IsInstanceOfType(obj))
		{
			return (T)obj;
		}
		if (type == typeof(string))
		{
			return (T)(object)ToString();
		}
		return (T)Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
	}

	public override string ToString()
	{
		if (obj == null)
		{
			return "";
		}
		if (obj is string)
		{
			return (string)obj;
		}
		if (obj is bool)
		{
			return (bool)obj ? "true" : "false";
		}
		if (obj is double)
		{
			return ((double)obj).ToString("R", CultureInfo.InvariantCulture);
		}
		if (obj is long)
		{
			return ((long)obj).ToString(CultureInfo.InvariantCulture);
		}
		return JsonSerializer.Serialize(obj);
	}
}
