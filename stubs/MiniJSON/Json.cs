// Stands in for MiniJSON (the small JSON reader and writer used by the game), handing on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		#region Deserialize
		/// <summary>
		/// object → Dictionary&lt;string,object&gt;, array → List&lt;object&gt;, integer → long,
		/// number with '.' or an exponent → double, bool, string, null; malformed text → null.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToValue(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToValue(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = ToValue(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(ToValue(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					long l;
					// Unlike MiniJSON, which checks only for '.' and gives 0 for text such as 1e5,
					// a number with an exponent or one beyond the long range becomes a double
					// here.
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
		#endregion

		#region Serialize
		/// <summary>
		/// IDictionary → object, IList → array, strings escaped, integers as numbers, float/double as
		/// round-trip invariant text, bool, null; anything else as the string of its ToString().
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
				{
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void WriteValue(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string s)
			{
				writer.WriteStringValue(s);
			}
			else if (value is bool b)
			{
				writer.WriteBooleanValue(b);
			}
			else if (value is IDictionary dict)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList list)
			{
				writer.WriteStartArray();
				foreach (object item in list)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is char c)
			{
				writer.WriteStringValue(c.ToString());
			}
			else if (value is float f)
			{
				writer.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true);
			}
			else if (value is double d)
			{
				writer.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture), true);
			}
			else if (value is decimal m)
			{
				writer.WriteRawValue(m.ToString(CultureInfo.InvariantCulture), true);
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong)
			{
				writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture), true);
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
		#endregion
	}
}
