// Stand-in for JsonFx (JsonFx.Json with type converters and type hints), written on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute { }

	// WriteJson returns a plain value (string, number, bool, null) written in place of the object;
	// ReadJson gets the plain value read from JSON (string, int/long/double, bool, null) and returns a `type`.
	public abstract class JsonConverter
	{
		public abstract bool CanConvert(Type t);
		public abstract object WriteJson(Type type, object value);
		public abstract object ReadJson(Type type, object value);
	}

	public class JsonWriterSettings
	{
		internal readonly List<JsonConverter> converters = new List<JsonConverter>();
		public string TypeHintName { get; set; }
		public void AddTypeConverter(JsonConverter converter) { converters.Add(converter); }
	}

	public class JsonReaderSettings
	{
		internal readonly List<JsonConverter> converters = new List<JsonConverter>();
		public string TypeHintName { get; set; }
		public void AddTypeConverter(JsonConverter converter) { converters.Add(converter); }
	}

	static class JsonTypes
	{
		static readonly ConcurrentDictionary<Type, Dictionary<string, MemberInfo>> members = new ConcurrentDictionary<Type, Dictionary<string, MemberInfo>>();
		static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

		// public instance fields and non-indexer properties, [JsonIgnore] left out, in declaration order
		public static Dictionary<string, MemberInfo> Members(Type t)
		{
			return members.GetOrAdd(t, x =>
			{
				var d = new Dictionary<string, MemberInfo>();
				foreach (var f in x.GetFields(BindingFlags.Public | BindingFlags.Instance))
					if (!f.IsDefined(typeof(JsonIgnoreAttribute), true)) d.TryAdd(f.Name, f);
				foreach (var p in x.GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(JsonIgnoreAttribute), true)) d.TryAdd(p.Name, p);
				return d;
			});
		}

		public static Type Find(string fullName)
		{
			Type t;
			if (types.TryGetValue(fullName, out t)) return t;
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
				if ((t = a.GetType(fullName, false)) != null) return types[fullName] = t;
			return null;
		}

		public static Type Generic(Type t, Type definition)
		{
			if (t.IsGenericType && t.GetGenericTypeDefinition() == definition) return t;
			foreach (var i in t.GetInterfaces())
				if (i.IsGenericType && i.GetGenericTypeDefinition() == definition) return i;
			return null;
		}
	}

	public class JsonWriter
	{
		static readonly CultureInfo CI = CultureInfo.InvariantCulture;
		readonly StringBuilder sb;
		readonly JsonWriterSettings settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			sb = output;
			this.settings = settings ?? new JsonWriterSettings();
		}

		public void Write(object value) { Write(value, true); }

		void Write(object v, bool useConverters)
		{
			if (v == null || v is Delegate) { sb.Append("null"); return; }
			Type t = v.GetType();
			if (useConverters)
				foreach (var c in settings.converters)
					if (c.CanConvert(t)) { Write(c.WriteJson(t, v), false); return; }
			switch (v)
			{
				case string s: Str(s); return;
				case bool b: sb.Append(b ? "true" : "false"); return;
				case char ch: Str(ch.ToString()); return;
				case double d: if (double.IsFinite(d)) sb.Append(d.ToString("R", CI)); else Str(d.ToString(CI)); return;
				case float f: if (float.IsFinite(f)) sb.Append(f.ToString("R", CI)); else Str(f.ToString(CI)); return;
				case Enum e: Str(e.ToString()); return;
				case DateTime dt: Str(dt.ToString("o", CI)); return;
				case decimal m: sb.Append(m.ToString(CI)); return;
				case IFormattable n when t.IsPrimitive: sb.Append(n.ToString(null, CI)); return;
			}
			bool first = true;
			if (v is IDictionary dict)
			{
				sb.Append('{');
				foreach (DictionaryEntry de in dict) { Name(Convert.ToString(de.Key, CI), ref first); Write(de.Value, true); }
				sb.Append('}');
			}
			else if (v is IEnumerable list)
			{
				sb.Append('[');
				foreach (var item in list) { if (!first) sb.Append(','); first = false; Write(item, true); }
				sb.Append(']');
			}
			else
			{
				sb.Append('{');
				if (settings.TypeHintName != null && !t.IsValueType) { Name(settings.TypeHintName, ref first); Str(t.FullName); }
				foreach (var m in JsonTypes.Members(t).Values)
				{
					var p = m as PropertyInfo;
					if (p != null && p.GetGetMethod() == null) continue;
					Name(m.Name, ref first);
					Write(p != null ? p.GetValue(v) : ((FieldInfo)m).GetValue(v), true);
				}
				sb.Append('}');
			}
		}

		void Name(string name, ref bool first)
		{
			if (!first) sb.Append(',');
			first = false;
			Str(name);
			sb.Append(':');
		}

		// everything outside printable ASCII is \u-escaped, so the text's Length is also its UTF-8 byte count
		void Str(string s)
		{
			sb.Append('"');
			foreach (char c in s)
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ' || c > '~') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			sb.Append('"');
		}
	}

	public class JsonReader
	{
		static readonly CultureInfo CI = CultureInfo.InvariantCulture;
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256 };
		readonly string json;
		readonly JsonReaderSettings settings;

		public JsonReader(string input, JsonReaderSettings settings)
		{
			json = input;
			this.settings = settings ?? new JsonReaderSettings();
		}

		public T Deserialize<T>()
		{
			object o = Read(typeof(T));
			return o == null ? default(T) : (T)o;
		}

		public object Deserialize() { return Read(typeof(object)); }

		object Read(Type t)
		{
			if (string.IsNullOrWhiteSpace(json)) return null;
			using (var doc = JsonDocument.Parse(json, options)) return Read(doc.RootElement, t);
		}

		Type Hinted(JsonElement e)
		{
			JsonElement h;
			return settings.TypeHintName != null && e.TryGetProperty(settings.TypeHintName, out h) && h.ValueKind == JsonValueKind.String
				? JsonTypes.Find(h.GetString()) : null;
		}

		// the value as read for an `object` target
		object Plain(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Type hinted = Hinted(e);
					if (hinted != null) return Read(e, hinted);
					var d = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) d[p.Name] = Plain(p.Value);
					return d;
				case JsonValueKind.Array:
					var list = new List<object>();
					Type common = null;
					bool same = true;
					foreach (var x in e.EnumerateArray())
					{
						object o = Plain(x);
						list.Add(o);
						if (o == null || o.GetType().IsValueType) same = false;
						else if (common == null) common = o.GetType();
						else if (common != o.GetType()) same = false;
					}
					var a = Array.CreateInstance(same && common != null ? common : typeof(object), list.Count);
					((ICollection)list).CopyTo(a, 0);
					return a;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					int i; long l;
					return e.TryGetInt32(out i) ? i : e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		object Read(JsonElement e, Type t)
		{
			if (t == typeof(object)) return Plain(e);
			foreach (var c in settings.converters)
				if (c.CanConvert(t)) return c.ReadJson(t, Plain(e));
			var kind = e.ValueKind;
			if (kind == JsonValueKind.Null) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
			Type u = Nullable.GetUnderlyingType(t);
			if (u != null) return Read(e, u);
			if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return kind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(DateTime)) return DateTime.Parse(e.GetString(), CI, DateTimeStyles.RoundtripKind);
			if (t == typeof(decimal) && kind == JsonValueKind.Number) return e.GetDecimal();
			if (t == typeof(ulong) && kind == JsonValueKind.Number) return e.GetUInt64();
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(Plain(e), t, CI);
			if (t.IsArray && kind == JsonValueKind.Array)
			{
				Type et = t.GetElementType();
				var a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (var x in e.EnumerateArray()) a.SetValue(Read(x, et), i++);
				return a;
			}
			Type dictType = JsonTypes.Generic(t, typeof(IDictionary<,>));
			if (kind == JsonValueKind.Object && (dictType != null || typeof(IDictionary).IsAssignableFrom(t)))
			{
				Type kt = dictType == null ? typeof(string) : dictType.GetGenericArguments()[0];
				Type vt = dictType == null ? typeof(object) : dictType.GetGenericArguments()[1];
				var d = (IDictionary)Activator.CreateInstance(t.IsInterface ? typeof(Dictionary<,>).MakeGenericType(kt, vt) : t, true);
				foreach (var p in e.EnumerateObject())
					d[kt == typeof(string) || kt == typeof(object) ? p.Name : kt.IsEnum ? Enum.Parse(kt, p.Name) : Convert.ChangeType(p.Name, kt, CI)] = Read(p.Value, vt);
				return d;
			}
			Type collType = JsonTypes.Generic(t, typeof(ICollection<>)) ?? (t.IsInterface ? JsonTypes.Generic(t, typeof(IEnumerable<>)) : null);
			if (kind == JsonValueKind.Array && collType != null)
			{
				Type et = collType.GetGenericArguments()[0];
				object c = Activator.CreateInstance(t.IsInterface ? typeof(List<>).MakeGenericType(et) : t, true);
				var add = typeof(ICollection<>).MakeGenericType(et).GetMethod("Add");
				foreach (var x in e.EnumerateArray()) add.Invoke(c, new[] { Read(x, et) });
				return c;
			}
			if (kind != JsonValueKind.Object)
			{
				object o = Plain(e);
				return t.IsInstanceOfType(o) ? o : Convert.ChangeType(o, t, CI);
			}
			Type hinted = Hinted(e);
			if (hinted != null && t.IsAssignableFrom(hinted)) t = hinted;
			object obj = Activator.CreateInstance(t, true);
			var members = JsonTypes.Members(t);
			foreach (var p in e.EnumerateObject())
			{
				MemberInfo m;
				if (!members.TryGetValue(p.Name, out m)) continue;
				var f = m as FieldInfo;
				if (f != null) { if (!f.IsInitOnly) f.SetValue(obj, Read(p.Value, f.FieldType)); continue; }
				var pi = (PropertyInfo)m;
				if (pi.GetSetMethod() != null) pi.SetValue(obj, Read(p.Value, pi.PropertyType));
			}
			return obj;
		}
	}
}
