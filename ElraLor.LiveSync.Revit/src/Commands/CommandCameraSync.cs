/*
 * Toggles the live-sync manager's camera synchronization flag; it returns Cancelled and leaves the
 * flag unchanged when no document is active.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandCameraSync : IExternalCommandHandler
{
    private readonly UIApplication _uiApplication;
    private readonly LiveSync.LiveSyncManager _liveSyncManager;

    public CommandCameraSync(UIApplication app, LiveSync.LiveSyncManager liveSyncManager)
    {
        _uiApplication = app;
        _liveSyncManager = liveSyncManager;
    }
    public Result Execute()
    {
        if (_uiApplication.ActiveUIDocument == null)
        {
            return Result.Cancelled;
        }
        _liveSyncManager.CameraSync = !_liveSyncManager.CameraSync;
        return Result.Succeeded;
    }
}
