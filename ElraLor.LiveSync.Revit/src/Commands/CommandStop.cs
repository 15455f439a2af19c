/*
 * Stop handler that calls StopAllConnections(true) on the live-sync manager; with no active
 * document it returns Cancelled and leaves connections untouched.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandStop : IExternalCommandHandler
{
    private readonly UIApplication _uiApplication;
    private readonly LiveSync.LiveSyncManager _liveSyncManager;

    public CommandStop(UIApplication app, LiveSync.LiveSyncManager liveSyncManager)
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

        _liveSyncManager.StopAllConnections(true);
        return Result.Succeeded;
    }
}
