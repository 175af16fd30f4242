/*
 * Runs against the shared RedisServer fixture, whose constructor installs a configuration with
 * databases First and Second on one server. The tests save, read, expire and delete keys through
 * RedisProvider, and check the stored JSON text and typed reads of missing keys. They also check
 * that unknown or badly configured names throw BusinessException. BadConfigurationFails swaps
 * AppSettings.Configuration and restores it in finally, so the other tests keep the fixture's
 * configuration.
 */
using Xunit;

namespace GarsaNex.Util.Redis.Tests;

public class RedisDatabaseTests : IClassFixture<RedisServer>
{
	public record Item(string Name, int Count, List<string> Tags);

	public record struct Point(int X, int Y);

	[Fact]
	public async Task NamedDatabaseUsesItsNumberAndDecryptedPassword()
	{
		// The configured password is encrypted, so a successful save shows it was decrypted with
		// the Encrypt text.
		var first = RedisProvider.GetDatabase("First");
		Assert.True(await first.SaveObjectAsync("named", "one"));
		Assert.Equal("one", await first.GetObjectAsync<string>("named"));
		// First is configured as 1, so its connection selects database number 1.
		Assert.Equal(1, first.Database.Database);
		// Second is database 2 on the same server, so a key saved in First is not visible there.
		Assert.Null(await RedisProvider.GetDatabase("Second").GetObjectAsync<string>("named"));
	}

	[Fact]
	public async Task SavedValuesReadBack()
	{
		var database = RedisProvider.GetDatabase("Second");
		var item = new Item("apple", 3, ["red", "ripe"]);
		await database.SaveObjectAsync("item", item);
		await database.SaveObjectAsync("int", 5);
		await database.SaveObjectAsync<int?>("nullable", 7);
		var when = new DateTime(2026, 12, 14, 1, 2, 3, 456, DateTimeKind.Utc);
		await database.SaveObjectAsync("when", when);
		await database.SaveObjectAsync("point", new Point(1, 2));
		Assert.Equivalent(item, await database.GetObjectAsync<Item>("item"), strict: true);
		// The stored string is compact JSON with property names as declared.
		Assert.Equal("""{"Name":"apple","Count":3,"Tags":["red","ripe"]}""", database.Database.StringGet("item"));
		Assert.Equal(5, await database.GetObjectAsync<int>("int"));
		Assert.Equal(7, await database.GetObjectAsync<int?>("nullable"));
		// Comparing round-trip "O" text checks that the milliseconds and the Utc kind survive.
		Assert.Equal(when.ToString("O"), (await database.GetObjectAsync<DateTime>("when")).ToString("O"));
		Assert.Equal(new Point(1, 2), await database.GetObjectAsync<Point>("point"));
		// A missing key reads as null for int? and as the default 0 for int.
		Assert.Null(await database.GetObjectAsync<int?>("missing"));
		Assert.Equal(0, await database.GetObjectAsync<int>("missing"));
	}

	[Fact]
	public async Task SaveWithExpirySetsTimeToLive()
	{
		var database = RedisProvider.GetDatabase("First");
		await database.SaveObjectAsync("expiring", "soon", 60);
		// Remaining lifetime must lie between one second and the sixty requested; ! assumes the
		// key got an expiry.
		Assert.InRange(database.Database.KeyTimeToLive("expiring")!.Value, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(60));
	}

	[Fact]
	public async Task DeletedKeyReadsAsMissing()
	{
		var database = RedisProvider.GetDatabase("First");
		await database.SaveObjectAsync("deleted", "gone");
		Assert.True(await database.DeleteObjectAsync("deleted"));
		Assert.Null(await database.GetObjectAsync<string>("deleted"));
	}

	[Fact]
	public void UnknownNameFails()
	{
		// The anonymous data object prints as "{ Name = ... }" after the message.
		Assert.Contains("Redis 数据源不存在 { Name = NoSuchName }", Assert.Throws<BusinessException>(() => RedisProvider.GetDatabase("NoSuchName")).Message);
	}

	/// <summary>
	/// Each case gives the expected cause, then one Databases object per server entry; the third
	/// case defines Twice on two servers.
	/// </summary>
	[Theory]
	[InlineData("Redis 库号必须是非负整数 { Name = Bad, Number = -1 }", """{ "Bad": "-1" }""")]
	[InlineData("Redis 库号必须是非负整数 { Name = Bad, Number = x }", """{ "Bad": "x" }""")]
	[InlineData("Redis 数据源名称重复 { Name = Twice }", """{ "Twice": 0 }""", """{ "Twice": 1 }""")]
	public void BadConfigurationFails(string cause, params string[] databases)
	{
		var configuration = AppSettings.Configuration;
		AppSettings.Configuration = RedisServer.Configure($$"""{ "GarsaNex.Util.Redis": { "Servers": [ {{string.Join(", ", databases.Select(servers => $$"""{ "DataSource": "{{RedisServer.DataSource}}", "Databases": {{servers}} }"""))}} ] } }""");
		try
		{
			// The message must hold both the specific cause and the wrapping entry checked next.
			var message = Assert.Throws<BusinessException>(() => new ConfigEnvironment().GetDatabase("Bad")).Message;
			Assert.Contains(cause, message);
			Assert.Contains("Redis 配置读取失败", message);
		}
		finally
		{
			AppSettings.Configuration = configuration;
		}
	}
}
