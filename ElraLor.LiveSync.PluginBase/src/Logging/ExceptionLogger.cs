/*
 * Hooks two process-wide events so that exceptions reaching them are logged:
 * StartLoggingExceptions adds both handlers and Dispose removes them. Calling
 * StartLoggingExceptions twice adds each handler twice, and one Dispose then removes only one of
 * each.
 */
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

/// <summary>
/// Logs exceptions nothing else catches: unhandled ones and faulted tasks nobody awaited.
/// </summary>
public class ExceptionLogger : IDisposable
{
    private readonly ILogger<ExceptionLogger> _logger;

    public ExceptionLogger(ILogger<ExceptionLogger> logger)
    {
        _logger = logger;
    }

    public void StartLoggingExceptions()
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    public void Dispose()
    {
        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
    }

    /// <summary>
    /// ExceptionObject need not be an Exception; in that case the cast yields null and only the
    /// message with the terminating flag is logged.
    /// </summary>
    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) =>
        _logger.LogCritical(e.ExceptionObject as Exception, "Unhandled exception, terminating: {IsTerminating}", e.IsTerminating);

    /// <summary>
    /// This event fires when a faulted task that nobody observed is finalized, so the entry can
    /// appear late and on the finalizer thread.
    /// </summary>
    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e) =>
        _logger.LogError(e.Exception, "Unobserved task exception");
}
