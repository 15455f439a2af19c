using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Threading;

/// <summary>
/// Runs work in Revit's API context from any thread.
/// </summary>
public interface IApiDispatcher
{
    /// <summary>Queues the action; the task ends when it ran there, with its exception if it threw.</summary>
    Task InvokeAsync(Action<UIApplication> action);
}
