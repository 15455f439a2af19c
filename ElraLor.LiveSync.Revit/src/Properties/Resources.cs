/*
 * Holds the ribbon tooltip texts as constants, in pairs per button state: the TTContent* text is
 * the tooltip and the matching *Ex text the longer description shown on a longer hover. The start,
 * pause, resume, stop and camera pairs describe the states the sync can be in.
 */
namespace ElraLor.LiveSync.Revit.Properties;

/// <summary>
/// Tooltip texts of the ribbon buttons: TTContent* is the tooltip, *Ex the extended text shown on a longer hover.
/// </summary>
internal static class Resources
{
    internal const string TTContentAboutAxogram = "Shows the versions of the add-in and of Revit, and links to the Axogram pages.";
    internal const string TTContentAboutAxogramEx = "Use the links for help and support.";
    internal const string TTContentStartAxogram = "Opens the active document in Axogram and keeps it in sync while you work.";
    /// <summary>
    /// Matches how a viewer is chosen at start: a running one is used, otherwise one is launched.
    /// </summary>
    internal const string TTContentStartEx = "An Axogram viewer that is already running is used; otherwise one is started.";
    internal const string TTContentPauseAxogram = "Stops sending changes to Axogram until you resume.";
    internal const string TTContentPauseEx = "Axogram keeps showing the model as it was when paused.";
    internal const string TTContentResumeAxogram = "Sends the changes made while paused and continues to sync.";
    /// <summary>
    /// Resume sends only the element ids collected while paused.
    /// </summary>
    internal const string TTContentResumeEx = "Only what changed is sent.";
    internal const string TTContentStopAxogram = "Ends the sync with Axogram and closes the document there.";
    internal const string TTContentStopEx = "Play starts a new sync.";
    internal const string TTContentCameraStartAxogram = "Makes the Axogram camera follow the camera of the active 3D view.";
    /// <summary>
    /// Camera sync is offered only for a perspective 3D view during a running sync.
    /// </summary>
    internal const string TTContentCameraStartEx = "Needs a running sync and a perspective 3D view.";
    internal const string TTContentCameraStopAxogram = "The Axogram camera no longer follows the Revit view.";
    internal const string TTContentCameraStopEx = "The camera in Axogram stays where it is.";
    /// <summary>
    /// Pair for when no perspective 3D view is active, so there is no camera to follow.
    /// </summary>
    internal const string TTContentCameraIddle = "Activate a perspective 3D view to sync the camera.";
    internal const string TTContentCameraIddleEx = "Plans, sections and orthographic 3D views have no camera to sync.";
}
