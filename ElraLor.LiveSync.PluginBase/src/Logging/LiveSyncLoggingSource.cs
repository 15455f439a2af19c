/*
 * Routes messages from the static LiveSyncNET Logger into an ILogger with the category "LSE".
 * StartLogging installs ConsoleHandler as the static callback and sets the level to DEBUG. Each
 * message that arrives is then mapped to a LogLevel and logged.
 */
using System;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

public class LiveSyncLoggingSource
{
    private readonly ILogger _logger;

    public LiveSyncLoggingSource(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("LSE");
    }

    public void StartLogging()
    {
        // Assigning this replaces any handler that was installed earlier.
        LiveSyncNET.Logger.ConsoleHandler = ConsoleHandler;
        LiveSyncNET.Logger.Level = LiveSyncNET.LoggerLevel.DEBUG;
    }

    private void ConsoleHandler(string message, LiveSyncNET.LoggerLevel level)
    {
        // Logging failures are caught here, so none escape back into the code that invoked the
        // callback.
        try
        {
            _logger.Log(GetLogLevel(level), message);
        }
        catch (AggregateException e) when (e.InnerExceptions is [ObjectDisposedException])
        {
            // LoggerFactory may be already disposed
        }
        catch (Exception e)
        {
            // Any failure other than the single wrapped ObjectDisposedException is reported on the
            // console instead.
            Console.WriteLine($"Exception during LSE logging: {e}");
        }
    }

    private static LogLevel GetLogLevel(LiveSyncNET.LoggerLevel level)
    {
        // An unrecognized level falls back to Information instead of throwing.
        return level switch
        {
            LiveSyncNET.LoggerLevel.ERROR => LogLevel.Error,
            LiveSyncNET.LoggerLevel.INFO => LogLevel.Information,
            LiveSyncNET.LoggerLevel.WARNING => LogLevel.Warning,
            LiveSyncNET.LoggerLevel.DEBUG => LogLevel.Debug,
            LiveSyncNET.LoggerLevel.VERBOSE => LogLevel.Trace,
            LiveSyncNET.LoggerLevel.ASSERT => LogLevel.Critical,
            _ => LogLevel.Information,
        };
    }
}
