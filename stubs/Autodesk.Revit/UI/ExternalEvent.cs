// Stand-in for the Revit API (Autodesk.Revit.UI.ExternalEvent): work queued to run in Revit's API context.
namespace Autodesk.Revit.UI;

public interface IExternalEventHandler
{
    void Execute(UIApplication app);

    string GetName();
}

public enum ExternalEventRequest
{
    Accepted,
    Pending,
    Denied,
    TimedOut
}

/// <summary>
/// A raised event waits in a queue until Revit is idle; here the host runs the queue with <see cref="RunPending"/>.
/// </summary>
public sealed class ExternalEvent : IDisposable
{
    private static readonly List<ExternalEvent> Pending = new();
    private readonly IExternalEventHandler _handler;
    private bool _disposed;

    private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

    public bool IsPending
    {
        get { lock (Pending) return Pending.Contains(this); }
    }

    public static ExternalEvent Create(IExternalEventHandler handler) => new(handler ?? throw new ArgumentNullException(nameof(handler)));

    /// <summary>Queues the event once; raising it again before it ran returns Pending.</summary>
    public ExternalEventRequest Raise()
    {
        lock (Pending)
        {
            if (_disposed) return ExternalEventRequest.Denied;
            if (Pending.Contains(this)) return ExternalEventRequest.Pending;
            Pending.Add(this);
            return ExternalEventRequest.Accepted;
        }
    }

    /// <summary>Runs queued events in order, also those raised while running; returns how many ran.</summary>
    public static int RunPending(UIApplication app)
    {
        var count = 0;
        while (true)
        {
            ExternalEvent next;
            lock (Pending)
            {
                if (Pending.Count == 0) return count;
                next = Pending[0];
                Pending.RemoveAt(0);
            }

            next._handler.Execute(app);
            count++;
        }
    }

    public void Dispose()
    {
        lock (Pending)
        {
            _disposed = true;
            Pending.Remove(this);
        }
    }
}
