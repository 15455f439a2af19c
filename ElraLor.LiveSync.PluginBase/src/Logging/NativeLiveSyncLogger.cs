/*
 * Adapts ILiveSyncLogger to a typed ILogger, forwarding each message at its mapped LogLevel.
 */
using System;
using LiveSyncNET;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

public class NativeLiveSyncLogger : ILiveSyncLogger
{
	private ILogger<NativeLiveSyncLogger> _logger;

	public NativeLiveSyncLogger(ILogger<NativeLiveSyncLogger> logger)
	{
		_logger = logger;
	}

	public void Log(ILiveSyncLogger.LevelEnum level, string message)
	{
		_logger.Log(ToLogLevel(level), message);
	}

	private static LogLevel ToLogLevel(ILiveSyncLogger.LevelEnum level)
	{
		// Always maps to LogLevel.None. An undefined enum value throws
		// ArgumentOutOfRangeException, which carries the offending level.
		return level switch
		{
			ILiveSyncLogger.LevelEnum.Trace => LogLevel.Trace,
			ILiveSyncLogger.LevelEnum.Debug => LogLevel.Debug,
			ILiveSyncLogger.LevelEnum.Info => LogLevel.Information,
			ILiveSyncLogger.LevelEnum.Warning => LogLevel.Warning,
			ILiveSyncLogger.LevelEnum.Error => LogLevel.Error,
			ILiveSyncLogger.LevelEnum.Assert => LogLevel.Critical,
			ILiveSyncLogger.LevelEnum.Always => LogLevel.None,
			_ => throw new ArgumentOutOfRangeException(nameof(level), level, null)
		};
	}
}
