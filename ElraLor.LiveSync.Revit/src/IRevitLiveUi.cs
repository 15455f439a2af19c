using Autodesk.Revit.UI;
using ElraLor.LiveSync.PluginBase;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// The add-in's ribbon UI as the sync manager sees it: it follows the sync state, shows driver issues and is
/// shut down with the add-in.
/// </summary>
public interface IRevitLiveUi : IDriverIssueDisplayHandler
{
    void Update(DynamicRevitUiState state);

    void OnShutdown(UIControlledApplication revitApp);
}
