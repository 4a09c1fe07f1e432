// Stand-in for JsonFx's JsonWriter and JsonWriterSettings: writes objects with System.Text.Json.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JsonFx.Json
{
	public class JsonWriterSettings
	{
		public bool PrettyPrint { get; set; }
		/// <summary>"\n" or "\r\n"; pretty output indents with tabs.</summary>
		public string NewLine { get; set; } = Environment.NewLine;
	}

	public static class JsonWriter
	{
		public static string Serialize(object value)
		{
			return Serialize(value, new JsonWriterSettings());
		}

		/// <summary>Public fields and public read/write properties, enums by name, dictionaries in
		/// their own order.</summary>
		public static string Serialize(object value, JsonWriterSettings settings)
		{
			// JsonWriterOptions accepts only "\n" or "\r\n" as NewLine and throws on any other
			// string, whereas JsonFx's settings take any newline text.
			var options = new JsonWriterOptions
			{
				Indented = settings.PrettyPrint,
				NewLine = settings.NewLine,
				IndentCharacter = '\t',
				IndentSize = 1,
				Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			};
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, options))
				{
					Write(writer, value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null)
				w.WriteNullValue();
			else if (value is string || value is char || value is Enum)
				w.WriteStringValue(value.ToString());
			else if (value is bool)
				w.WriteBooleanValue((bool)value);
			else if (value is float)
				w.WriteNumberValue((float)value);
			else if (value is double)
				w.WriteNumberValue((double)value);
			else if (value is decimal)
				w.WriteNumberValue((decimal)value);
			else if (value is ulong)
				w.WriteNumberValue((ulong)value);
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
				w.WriteNumberValue(Convert.ToInt64(value));
			else if (value is DateTime)
				w.WriteStringValue((DateTime)value);
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture));
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value)
					Write(w, item);
				w.WriteEndArray();
			}
			else
				WriteObject(w, value);
		}

		static void WriteObject(Utf8JsonWriter w, object value)
		{
			Type type = value.GetType();
			w.WriteStartObject();
			// JsonIgnore and JsonName attributes are not consulted when writing members, unlike
			// JsonFx, which skips or renames members by them.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				w.WritePropertyName(field.Name);
				Write(w, field.GetValue(value));
			}
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (prop.GetGetMethod() == null || prop.GetSetMethod() == null || prop.GetIndexParameters().Length > 0)
					continue;
				w.WritePropertyName(prop.Name);
				Write(w, prop.GetValue(value));
			}
			w.WriteEndObject();
		}
	}
}
