/*
 * Builds a name-to-database map from configuration on first request and answers lookups from it.
 * Load reads each server entry, decrypts its password with an AesHelper built from the Encrypt
 * setting, and opens one multiplexer per server. Every database name under that server is
 * registered on that multiplexer. Names must be unique across all servers. Any failure disposes
 * the connections opened so far.
 */
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using GarsaNex.Util.Extensions;

namespace GarsaNex.Util.Redis;

internal class ConfigEnvironment
{
	internal static readonly ConfigEnvironment Instance = new();
	/// <summary>
	/// Lazy runs Load once, thread-safely, on first access; with this constructor a Load exception
	/// is cached and rethrown on every later lookup.
	/// </summary>
	private readonly Lazy<Dictionary<string, RedisDatabase>> redisDatabases = new(Load);

	internal RedisDatabase GetDatabase(string name)
	{
		if (!redisDatabases.Value.TryGetValue(name, out var redisDatabase))
			throw BusinessException.Get(ExceptionInfoType.SystemError, "Redis 数据源不存在", new
			{
				Name = name
			});

		return redisDatabase;
	}

	private static Dictionary<string, RedisDatabase> Load()
	{
		var multiplexers = new List<ConnectionMultiplexer>();
		try
		{
			var aes = new AesHelper(AppSettings.Configuration.GetSection("Encrypt").Value.FromObject());

			var collection = new Dictionary<string, RedisDatabase>();
			foreach (var server in AppSettings.Configuration.GetSection("GarsaNex.Util.Redis:Servers").GetChildren())
			{
				var dataSource = server.GetSection("DataSource").Value.FromObject();
				var passwordText = server.GetSection("Password").Value.FromObject();
				// Timeouts are in milliseconds; abortConnect=false lets Connect return a
				// multiplexer that keeps retrying in the background even when the server is down
				// at startup.
				var options = ConfigurationOptions.Parse($"{dataSource},connectTimeout=1000,connectRetry=1,asyncTimeout=10000,abortConnect=false");

				if (passwordText != "")
				{
					options.Password = aes.Decrypt(passwordText);
				}

				var multiplexer = Connect(options, dataSource);
				// Tracked before its databases are parsed, so a bad number or duplicate name still
				// disposes this connection.
				multiplexers.Add(multiplexer);
				foreach (var database in server.GetSection("Databases").GetChildren())
				{
					if (!int.TryParse(database.Value, out var databaseNumber) || databaseNumber < 0)
					{
						throw BusinessException.Get(ExceptionInfoType.SystemError, "Redis 库号必须是非负整数", new
						{
							Name = database.Key,
							Number = database.Value
						});
					}

					// Example: Databases { cache: 0, session: 1 } yields two names sharing this
					// multiplexer on databases 0 and 1.
					if (!collection.TryAdd(database.Key, new RedisDatabase(multiplexer.GetDatabase(databaseNumber), multiplexer)))
					{
						throw BusinessException.Get(ExceptionInfoType.SystemError, "Redis 数据源名称重复", new
						{
							Name = database.Key
						});
					}
				}
			}

			return collection;
		}
		catch (Exception exception)
		{
			// Any failure, including those already wrapped above, is reported as a configuration
			// read failure, and the connections already opened are closed.
			multiplexers.ForEach(multiplexer => multiplexer.Dispose());
			throw BusinessException.Get(exception).Add(ExceptionInfoType.SystemError, "Redis 配置读取失败");
		}
	}

	private static ConnectionMultiplexer Connect(ConfigurationOptions options, string dataSource)
	{
		try
		{
			return ConnectionMultiplexer.Connect(options);
		}
		catch (Exception exception)
		{
			throw BusinessException.Get(exception).Add(ExceptionInfoType.SystemError, "Redis 连接失败", new
			{
				DataSource = dataSource
			});
		}
	}
}
