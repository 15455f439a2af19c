using ElraLor.LiveSync.Revit.LiveSync;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// What the ribbon shows of the live sync: its state and whether camera sync can be and is used.
/// </summary>
public record DynamicRevitUiState
{
    public static DynamicRevitUiState Default { get; } = new();

    public LiveSyncState State { get; init; } = LiveSyncState.None;

    /// <summary>True only while the active view is a perspective 3D view.</summary>
    public bool CameraSyncAvailable { get; init; }

    public bool CameraSyncEnabled { get; init; }
}
