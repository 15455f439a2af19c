using System.Collections.Concurrent;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Threading;

/// <summary>
/// Queues work and raises one ExternalEvent; Revit then runs the queue in its API context. It must be created
/// in an API context (OnStartup), as ExternalEvent.Create requires.
/// </summary>
public sealed class ApiDispatcher : IApiDispatcher, IExternalEventHandler, IDisposable
{
    private readonly ConcurrentQueue<(Action<UIApplication> Action, TaskCompletionSource Done)> _work = new();
    private readonly ExternalEvent _externalEvent;

    public ApiDispatcher()
    {
        _externalEvent = ExternalEvent.Create(this);
    }

    public Task InvokeAsync(Action<UIApplication> action)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _work.Enqueue((action, done));
        _externalEvent.Raise();
        return done.Task;
    }

    public void Execute(UIApplication app)
    {
        while (_work.TryDequeue(out var item))
        {
            try
            {
                item.Action(app);
                item.Done.SetResult();
            }
            catch (Exception ex)
            {
                item.Done.SetException(ex);
            }
        }
    }

    public string GetName() => "Axogram API dispatcher";

    public void Dispose()
    {
        _externalEvent.Dispose();
    }
}
