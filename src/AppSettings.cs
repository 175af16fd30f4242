using Microsoft.Extensions.Configuration;

namespace GarsaNex.Util;

/// <summary>
/// The optional appsettings.json beside the program, unless a host program hands in its own configuration.
/// </summary>
public static class AppSettings
{
	public static IConfiguration Configuration { get; set; } = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true).Build();
}
