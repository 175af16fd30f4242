/*
 * Wraps one configured Redis database and its shared connection. Values are written through
 * ToRedisValue and read back through ToObject, so both directions use the same text or serialized
 * form.
 */
using StackExchange.Redis;
using GarsaNex.Util.Extensions;

namespace GarsaNex.Util.Redis;

public class RedisDatabase
{
	internal RedisDatabase(IDatabase database, IConnectionMultiplexer multiplexer)
	{
		Database = database;
		Multiplexer = multiplexer;
	}

	public IDatabase Database { get; }

	public IConnectionMultiplexer Multiplexer { get; }

	public Task<bool> SaveObjectAsync<T>(string key, T value)
	{
		return Database.StringSetAsync(key, value.ToRedisValue());
	}

	public Task<bool> SaveObjectAsync<T>(string key, T value, int seconds)
	{
		return Database.StringSetAsync(key, value.ToRedisValue(), TimeSpan.FromSeconds(seconds));
	}

	public async Task<T?> GetObjectAsync<T>(string key)
	{
		// A missing key gives a null RedisValue, which ToObject turns into default(T).
		var redisValue = await Database.StringGetAsync(key).ConfigureAwait(continueOnCapturedContext: false);
		return redisValue.ToObject<T>();
	}

	public Task<bool> DeleteObjectAsync(string key)
	{
		return Database.KeyDeleteAsync(key);
	}
}
