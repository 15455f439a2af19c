/*
 * Holds the log subfolder and file-name prefix that FileLoggerProvider uses.
 */
namespace ElraLor.LiveSync.PluginBase.Logging;

public class LogFileConfiguration
{
	public required string Path { get; init; }
	public required string FilePrefix { get; init; }
}
