namespace ElraLor.LiveSync.Revit.Utilities;

/// <summary>
/// Gives the add-in's windows Revit's main window as owner.
/// </summary>
public class RevitWindowUtility
{
    private readonly RevitMainWindow _revitMainWindow;

    public RevitWindowUtility(RevitMainWindow revitMainWindow)
    {
        _revitMainWindow = revitMainWindow;
    }

    /// <summary>Handle to pass as owner window; zero when Revit has no window.</summary>
    public IntPtr OwnerHandle => _revitMainWindow.Handle;
}
