/*
 * Lets JsonFx write the anti-cheat obscured types as plain JSON values. CanConvert accepts the six
 * types in the readers table. WriteJson unwraps a value to its string, int, long, float, double or
 * bool. ReadJson converts the parsed JSON value with the invariant culture and wraps it again.
 * Both tables must list the same types, because CanConvert checks only the readers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;

/// <summary>
/// Writes the obscured types as their plain JSON values and reads them back.
/// </summary>
public class CustomConverter : JsonConverter
{
	static readonly Dictionary<Type, Func<object, object>> readers = new Dictionary<Type, Func<object, object>>()
	{
		{ typeof(ObscuredString), v => v == null ? null : (ObscuredString)Convert.ToString(v, CultureInfo.InvariantCulture) },
		{ typeof(ObscuredInt), v => (ObscuredInt)Convert.ToInt32(v, CultureInfo.InvariantCulture) },
		{ typeof(ObscuredLong), v => (ObscuredLong)Convert.ToInt64(v, CultureInfo.InvariantCulture) },
		{ typeof(ObscuredFloat), v => (ObscuredFloat)Convert.ToSingle(v, CultureInfo.InvariantCulture) },
		{ typeof(ObscuredDouble), v => (ObscuredDouble)Convert.ToDouble(v, CultureInfo.InvariantCulture) },
		{ typeof(ObscuredBool), v => (ObscuredBool)Convert.ToBoolean(v, CultureInfo.InvariantCulture) },
	};
	static readonly Dictionary<Type, Func<object, object>> writers = new Dictionary<Type, Func<object, object>>()
	{
		{ typeof(ObscuredString), v => (string)(ObscuredString)v },
		{ typeof(ObscuredInt), v => (int)(ObscuredInt)v },
		{ typeof(ObscuredLong), v => (long)(ObscuredLong)v },
		{ typeof(ObscuredFloat), v => (float)(ObscuredFloat)v },
		{ typeof(ObscuredDouble), v => (double)(ObscuredDouble)v },
		{ typeof(ObscuredBool), v => (bool)(ObscuredBool)v },
	};

	public override bool CanConvert(Type t)
	{
		return readers.ContainsKey(t);
	}

	public override object WriteJson(Type type, object value)
	{
		// Null is written as null before any table lookup.
		return value == null ? null : writers[type](value);
	}

	public override object ReadJson(Type type, object value)
	{
		return readers[type](value);
	}
}
