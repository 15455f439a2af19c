using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Handle of Revit's main window, the owner of the add-in's windows.
/// </summary>
public class RevitMainWindow
{
    private RevitMainWindow(IntPtr handle)
    {
        Handle = handle;
    }

    public IntPtr Handle { get; }

    public static RevitMainWindow Create(UIControlledApplication application)
    {
        return new RevitMainWindow(application.MainWindowHandle);
    }
}
