namespace ElraLor.LiveSync.Revit.LiveSync;

/// <summary>
/// Kind of viewer a session syncs with.
/// </summary>
public enum LiveSyncConnectionType
{
    Axogram
}
