// Stand-in for JsonFx's JsonReader: parses with System.Text.Json and converts to JsonFx's typing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace JsonFx.Json
{
	public static class JsonReader
	{
		/// <summary>Objects become Dictionary&lt;string,object&gt;, integers int (long, decimal when
		/// larger), other numbers double, arrays a typed array of their common element type.</summary>
		public static T Deserialize<T>(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return default(T);
			// JsonDocument.Parse refuses comments and trailing commas and throws JsonException on
			// malformed text, whereas JsonFx's own reader skips comments and signals errors with
			// JsonDeserializationException.
			using (JsonDocument doc = JsonDocument.Parse(value))
			{
				return CoerceType<T>(ToUntyped(doc.RootElement));
			}
		}

		public static T CoerceType<T>(object value)
		{
			return (T)Coerce(typeof(T), value);
		}

		static object ToUntyped(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						dict[p.Name] = ToUntyped(p.Value);
					return dict;
				case JsonValueKind.Array:
					return ToTypedArray(e);
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return ToNumber(e);
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static object ToNumber(JsonElement e)
		{
			string raw = e.GetRawText();
			if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
				return e.GetDouble();
			int i;
			long l;
			decimal m;
			if (e.TryGetInt32(out i))
				return i;
			if (e.TryGetInt64(out l))
				return l;
			if (e.TryGetDecimal(out m))
				return m;
			return e.GetDouble();
		}

		/// <summary>The element type is the first item's type while every later item shares it
		/// (nulls allowed for reference types); an empty array or a leading null gives object[].</summary>
		static Array ToTypedArray(JsonElement e)
		{
			var items = new List<object>();
			foreach (JsonElement item in e.EnumerateArray())
				items.Add(ToUntyped(item));
			Type type = items.Count > 0 && items[0] != null ? items[0].GetType() : typeof(object);
			foreach (object item in items)
			{
				if (item == null ? type.IsValueType : item.GetType() != type)
					type = typeof(object);
			}
			Array result = Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++)
				result.SetValue(items[i], i);
			return result;
		}

		static object Coerce(Type type, object value)
		{
			if (value == null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsEnum)
			{
				string name = value as string;
				return name != null ? Enum.Parse(type, name) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (type == typeof(DateTime) && value is string)
				return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

			var dict = value as IDictionary<string, object>;
			if (dict != null)
				return typeof(IDictionary).IsAssignableFrom(type) ? CoerceDictionary(type, dict) : CoerceObject(type, dict);
			if (value is IEnumerable && !(value is string))
				return CoerceList(type, (IEnumerable)value);
			if (value is IConvertible)
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			throw new InvalidCastException("Cannot coerce " + value.GetType() + " to " + type);
		}

		static object CoerceDictionary(Type type, IDictionary<string, object> source)
		{
			var result = (IDictionary)Activator.CreateInstance(type);
			Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
			foreach (KeyValuePair<string, object> pair in source)
				result[pair.Key] = Coerce(valueType, pair.Value);
			return result;
		}

		/// <summary>Public fields and public read/write properties by exact name; other keys are
		/// ignored and members without a key keep their initialisers.</summary>
		static object CoerceObject(Type type, IDictionary<string, object> source)
		{
			object result = Activator.CreateInstance(type);
			foreach (KeyValuePair<string, object> pair in source)
			{
				// Keys are matched to member names only; JsonName and JsonIgnore attributes are
				// not consulted here, unlike JsonFx, whose member map honours both.
				FieldInfo field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					field.SetValue(result, Coerce(field.FieldType, pair.Value));
					continue;
				}
				PropertyInfo prop = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				if (prop != null && prop.GetGetMethod() != null && prop.GetSetMethod() != null && prop.GetIndexParameters().Length == 0)
					prop.SetValue(result, Coerce(prop.PropertyType, pair.Value));
			}
			return result;
		}

		static object CoerceList(Type type, IEnumerable source)
		{
			Type elementType = type.IsArray ? type.GetElementType()
				: type.IsGenericType && typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
			if (elementType == null)
				throw new InvalidCastException("Cannot coerce an array to " + type);
			var items = new List<object>();
			foreach (object item in source)
				items.Add(Coerce(elementType, item));
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(items[i], i);
				return array;
			}
			var list = (IList)Activator.CreateInstance(type);
			foreach (object item in items)
				list.Add(item);
			return list;
		}
	}
}
