using System.ComponentModel;
using StackExchange.Redis;
using GarsaNex.Util.Extensions;

namespace GarsaNex.Util.Redis;

internal static class RedisExtensions
{
	/// <summary>
	/// Primitives and enums are stored as their ToString text so ToObject can parse them back; other
	/// objects, structs and dates included, are serialized.
	/// </summary>
	internal static RedisValue ToRedisValue<T>(this T value)
	{
		return value switch
		{
			null => RedisValue.Null,
			ValueType when value.GetType().IsStoredAsText() => value.ToString(),
			string text => text,
			_ => value.Serialize()
		};
	}

	internal static T? ToObject<T>(this RedisValue value)
	{
		if (!value.HasValue)
		{
			return default;
		}

		// Nullable types are parsed as their underlying type, so "5" reads back as an int? of 5.
		var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

		if (type == typeof(string))
		{
			return (T)(object)value.ToString();
		}

		if (type.IsStoredAsText())
		{
			return (T)TypeDescriptor.GetConverter(type).ConvertFromString(value.ToString());
		}

		return value.ToString().Deserialize<T>();
	}

	private static bool IsStoredAsText(this Type type)
	{
		return type.IsPrimitive || type.IsEnum;
	}
}
