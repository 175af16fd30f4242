/*
 * Starts a password-protected redis-server on a local port without persistence, and installs a
 * configuration whose Password is made by an openssl script in the format AesHelper.Decrypt reads.
 * The constructor then waits until the port accepts connections; Dispose kills the server.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace GarsaNex.Util.Redis.Tests;

/// <summary>
/// The test run's own redis-server, configured as in the README with a Password made by its command.
/// </summary>
public sealed class RedisServer : IDisposable
{
	public const string DataSource = "127.0.0.1:16379";

	private readonly Process process = Process.Start("redis-server", ["--port", "16379", "--bind", "127.0.0.1", "--requirepass", "s3cret", "--save", ""]);

	public RedisServer()
	{
		// sha256sum of the Encrypt text, cut to 64 hex digits, gives the same 32-byte key as
		// AesHelper; the 16-byte IV is written before the ciphertext, then all is Base64.
		var openssl = Process.Start(new ProcessStartInfo("bash", ["-c", """
			PASSWORD=s3cret ENCRYPT='my key'
			openssl rand 16 > iv; (cat iv; printf %s "$PASSWORD" | openssl enc -aes-256-cbc -K $(printf %s "$ENCRYPT" | sha256sum | cut -c1-64) -iv $(od -An -tx1 iv | tr -d ' \n')) | base64 -w0; rm iv
			"""]) { RedirectStandardOutput = true })!;
		AppSettings.Configuration = Configure($$"""
			{ "Encrypt": "my key", "GarsaNex.Util.Redis": { "Servers": [ { "DataSource": "{{DataSource}}", "Password": "{{openssl.StandardOutput.ReadToEnd()}}", "Databases": { "First": 1, "Second": "2" } } ] } }
			""");
		// Tries 0 to 49 sleep 100 ms and retry; on try 50 the SocketException propagates.
		for (var tries = 0; ; tries++)
		{
			try
			{
				using var client = new TcpClient("127.0.0.1", 16379);
				return;
			}
			catch (SocketException) when (tries < 50)
			{
				Thread.Sleep(100);
			}
		}
	}

	public static IConfiguration Configure(string json)
	{
		return new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build();
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}
