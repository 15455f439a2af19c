namespace ElraLor.LiveSync.PluginBase.Threading;

public static class TaskExtensions
{
    /// <summary>
    /// Lets the task run on without awaiting it; if it fails, its exception goes to onException.
    /// </summary>
    public static void FireAndForget(this Task task, Action<Exception> onException)
    {
        task.ContinueWith(t => onException(t.Exception!.InnerExceptions.Count == 1 ? t.Exception.InnerException! : t.Exception),
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
    }
}
