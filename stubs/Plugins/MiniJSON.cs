// Stand-in for the MiniJSON library with the game's object-mapper extension (ToObject/ToObjectArray); parsing is handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		// Objects come back as Dictionary<string, object>, arrays as List<object>; a whole number as int
		// (long when it does not fit), a number with a fraction or exponent as double. Not JSON: null.
		public static object Deserialize(string json) {
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) return FromElement(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object FromElement(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = FromElement(p.Value);
				return d;
			case JsonValueKind.Array:
				var l = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) l.Add(FromElement(x));
				return l;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			case JsonValueKind.Number:
				int i; long n;
				if (e.TryGetInt32(out i)) return i;
				if (e.TryGetInt64(out n)) return n;
				return e.GetDouble();
			default: return null;
			}
		}

		// Dictionaries (any key type), lists/arrays, strings, numbers, enums (as numbers), bool, null;
		// any other object as its public fields.
		public static string Serialize(object obj) {
			var sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object v) {
			if (v == null) { sb.Append("null"); return; }
			if (v is string || v is char) { WriteString(sb, v.ToString()); return; }
			if (v is bool) { sb.Append((bool)v ? "true" : "false"); return; }
			if (v is Enum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
			if (v is float) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (v is double) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (v is IConvertible) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
			bool first = true;
			if (v is IDictionary) {
				sb.Append('{');
				foreach (DictionaryEntry e in (IDictionary)v) {
					if (!first) sb.Append(',');
					first = false;
					WriteString(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
					sb.Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
				return;
			}
			if (v is IEnumerable) {
				sb.Append('[');
				foreach (object o in (IEnumerable)v) {
					if (!first) sb.Append(',');
					first = false;
					Write(sb, o);
				}
				sb.Append(']');
				return;
			}
			sb.Append('{');
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, f.Name);
				sb.Append(':');
				Write(sb, f.GetValue(v));
			}
			sb.Append('}');
		}

		static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		// Fills the public fields of target from a parsed JSON object, by field name; keys that are
		// missing leave their field as it was. Nested objects and arrays become new instances.
		public static void ToObject(object target, object json) {
			var d = json as Dictionary<string, object>;
			if (target == null || d == null) return;
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				object v;
				if (f.IsInitOnly || !d.TryGetValue(f.Name, out v)) continue;
				if (v == null && f.FieldType.IsValueType) continue;
				f.SetValue(target, ConvertTo(v, f.FieldType));
			}
		}

		// T is an array type (CardInfo[], int[], ...); null unless json is a parsed JSON array.
		public static T ToObjectArray<T>(object json) {
			if (!(json is IList)) return default(T);
			return (T)ConvertTo(json, typeof(T));
		}

		static object ConvertTo(object v, Type t) {
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(v)) return v;
			if (t.IsEnum) {
				if (v is string) return Enum.Parse(t, (string)v, true);
				return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
			}
			IList list = v as IList;
			if (list != null && t.IsArray) {
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, list.Count);
				for (int i = 0; i < list.Count; i++) a.SetValue(ConvertTo(list[i], et), i);
				return a;
			}
			if (list != null && t.IsGenericType && typeof(IList).IsAssignableFrom(t)) {
				Type et = t.GetGenericArguments()[0];
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object o in list) l.Add(ConvertTo(o, et));
				return l;
			}
			if (v is Dictionary<string, object>) {
				object o = Activator.CreateInstance(t);
				ToObject(o, v);
				return o;
			}
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}
	}
}
