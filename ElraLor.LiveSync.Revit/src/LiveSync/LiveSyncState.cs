namespace ElraLor.LiveSync.Revit.LiveSync;

/// <summary>
/// Stage of a live sync session.
/// </summary>
public enum LiveSyncState
{
    /// <summary>No session; the ribbon is idle.</summary>
    None,

    /// <summary>Connecting, finding the viewer and sending the first export.</summary>
    Prepare,

    /// <summary>Changes are pushed to the viewer.</summary>
    Play,

    /// <summary>The viewer is told sync is off; changes are collected for Resume.</summary>
    Pause,

    /// <summary>The viewer asked to close the document; the session is ended.</summary>
    Disconnected
}
