/*
 * Handler for the combined start, pause and resume button. Without an active document it returns
 * Cancelled. Otherwise it passes that document to the manager's StartPauseResume with the Axogram
 * connection type.
 */
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands;

public class CommandStartAxogram : IExternalCommandHandler
{
    private readonly UIApplication _uiApplication;
    private readonly LiveSync.LiveSyncManager _liveSyncManager;

    public CommandStartAxogram(UIApplication app, LiveSync.LiveSyncManager liveSyncManager)
    {
        _uiApplication = app;
        _liveSyncManager = liveSyncManager;
    }

    public Result Execute()
    {
        var uiDocument = _uiApplication.ActiveUIDocument;
        if (uiDocument == null)
        {
            return Result.Cancelled;
        }

        _liveSyncManager.StartPauseResume(uiDocument, LiveSync.LiveSyncConnectionType.Axogram);

        return Result.Succeeded;
    }
}
