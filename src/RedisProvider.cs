/*
 * Public entry point resolving configured Redis databases by name.
 */
namespace GarsaNex.Util.Redis;

public static class RedisProvider
{
	public static RedisDatabase GetDatabase(string name)
	{
		return ConfigEnvironment.Instance.GetDatabase(name);
	}
}
