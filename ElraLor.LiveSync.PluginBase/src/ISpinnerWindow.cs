using System;

namespace ElraLor.LiveSync.PluginBase;

/// <summary>
/// The interface for spinner window is it is exposed to other plugin components.
/// </summary>
public interface ISpinnerWindow : IDisposable
{
    /// <summary>
    /// Sets a text message indication the current point of progress in the process.
    /// </summary>
    void SetMessage(string message);
}
