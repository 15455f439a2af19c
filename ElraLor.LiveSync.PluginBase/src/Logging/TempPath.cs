using System;

namespace ElraLor.LiveSync.PluginBase.Logging;

public static class TempPath
{
	/// <summary>
	/// Reads the user-level variable from the registry rather than the process environment, so it
	/// can be null.
	/// </summary>
	public static string? GetRealTempPath()
	{
		// We are specifically looking for the user temp directory, because when impersonating
		// GetTempPath2 returns wrong path
		return Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User);
	}
}
