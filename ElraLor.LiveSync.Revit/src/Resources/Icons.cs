using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Resources;

/// <summary>
/// Ribbon icons as PNG data. The artwork is not in this repository: every icon is a blank (transparent)
/// placeholder of the right size, for either theme.
/// </summary>
internal static class Icons
{
    private static readonly byte[] Blank16 = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAEklEQVR42mNgGAWjYBSMAggAAAQQAAGvRYgsAAAAAElFTkSuQmCC");

    private static readonly byte[] Blank32 = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAGklEQVR42u3BAQEAAACCIP+vbkhAAQAAAO8GECAAAcm1w7EAAAAASUVORK5CYII=");

    /// <summary>The icon of this type for this theme, 16 or 32 pixels square.</summary>
    public static byte[] Get(RevitLiveUi.IconType iconType, UITheme theme, bool large) => large ? Blank32 : Blank16;
}
