using System.Text.Json;

namespace GarsaNex.Util.Extensions;

internal static class ObjectExtensions
{
	/// <summary>
	/// The value as text, and null, such as a missing setting, as "".
	/// </summary>
	internal static string FromObject(this object? value)
	{
		return value?.ToString() ?? "";
	}

	internal static string Serialize<T>(this T value)
	{
		return JsonSerializer.Serialize(value);
	}

	internal static T? Deserialize<T>(this string text)
	{
		return JsonSerializer.Deserialize<T>(text);
	}
}
