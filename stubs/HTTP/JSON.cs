// Stand-in for the JSON class that ships with UnityHTTP: Hashtable/ArrayList JSON through System.Text.Json.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class JSON
{
	public static object JsonDecode(string json)
	{
		bool success = true;
		return JsonDecode(json, ref success);
	}

	public static object JsonDecode(string json, ref bool success)
	{
		success = true;
		if (json == null)
		{
			return null;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return Read(document.RootElement);
			}
		}
		catch (JsonException)
		{
			success = false;
			return null;
		}
	}

	static object Read(JsonElement element)
	{
		switch (element.ValueKind)
		{
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty property in element.EnumerateObject())
			{
				table[property.Name] = Read(property.Value);
			}
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in element.EnumerateArray())
			{
				list.Add(Read(item));
			}
			return list;
		case JsonValueKind.String:
			return element.GetString();
		// Unlike UnityHTTP's JSON, which decodes every number as a double, this stub gives whole
		// numbers as int, or long beyond int's range.
		case JsonValueKind.Number:
			// The callers unbox whole numbers as int (account_id, server_time, error_code...).
			int i;
			long l;
			if (element.TryGetInt32(out i))
			{
				return i;
			}
			if (element.TryGetInt64(out l))
			{
				return l;
			}
			return element.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}

	public static string JsonEncode(object json)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				if (!Write(writer, json))
				{
					return null;
				}
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	static bool Write(Utf8JsonWriter writer, object value)
	{
		switch (value)
		{
		case null:
			writer.WriteNullValue();
			return true;
		case string s:
			writer.WriteStringValue(s);
			return true;
		case char c:
			writer.WriteStringValue(c.ToString());
			return true;
		case bool b:
			writer.WriteBooleanValue(b);
			return true;
		case int or short or sbyte or byte or ushort or long:
			writer.WriteNumberValue(Convert.ToInt64(value));
			return true;
		case uint or ulong:
			writer.WriteNumberValue(Convert.ToUInt64(value));
			return true;
		case float f:
			writer.WriteNumberValue(f);
			return true;
		case double d:
			writer.WriteNumberValue(d);
			return true;
		case decimal m:
			writer.WriteNumberValue(m);
			return true;
		case IDictionary dictionary:
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in dictionary)
			{
				writer.WritePropertyName(entry.Key.ToString());
				if (!Write(writer, entry.Value))
				{
					return false;
				}
			}
			writer.WriteEndObject();
			return true;
		case IList list:
			writer.WriteStartArray();
			foreach (object item in list)
			{
				if (!Write(writer, item))
				{
					return false;
				}
			}
			writer.WriteEndArray();
			return true;
		default:
			return false;
		}
	}
}
