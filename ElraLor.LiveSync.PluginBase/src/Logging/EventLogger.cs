using System.Diagnostics.Tracing;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

/// <summary>
/// Logs warnings and errors that the runtime and libraries write to their event sources.
/// </summary>
public class EventLogger : EventListener
{
    private readonly List<EventSource> _sources = new();
    private readonly ILogger<EventLogger> _logger;
    private bool _started;

    public EventLogger(ILogger<EventLogger> logger)
    {
        _logger = logger;
    }

    public void StartLogging()
    {
        List<EventSource> sources;
        lock (_sources)
        {
            _started = true;
            sources = _sources.ToList();
        }
        // Enabling outside the lock: the runtime holds its own lock while it calls OnEventSourceCreated.
        sources.ForEach(Enable);
    }

    /// <summary>
    /// Called by the base constructor for sources that already exist, before this constructor runs.
    /// </summary>
    protected override void OnEventSourceCreated(EventSource eventSource)
    {
        lock (_sources)
        {
            _sources.Add(eventSource);
            if (_started)
            {
                Enable(eventSource);
            }
        }
    }

    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        var payload = eventData.Payload is null ? "" : string.Join(", ", eventData.Payload);
        _logger?.Log(ToLogLevel(eventData.Level), "{Source}/{Event}: {Payload}", eventData.EventSource.Name, eventData.EventName, payload);
    }

    private void Enable(EventSource eventSource) => EnableEvents(eventSource, EventLevel.Warning, EventKeywords.All);

    private static LogLevel ToLogLevel(EventLevel level) => level switch
    {
        EventLevel.Critical => LogLevel.Critical,
        EventLevel.Error => LogLevel.Error,
        EventLevel.Warning => LogLevel.Warning,
        EventLevel.Informational => LogLevel.Information,
        _ => LogLevel.Trace
    };
}
