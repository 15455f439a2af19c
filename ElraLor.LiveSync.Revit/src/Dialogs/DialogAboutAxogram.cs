/*
 * Builds a Revit task dialog with the version texts and one command link for each web address,
 * then shows it and waits until it closes. The chosen link is mapped back to its address, which
 * the process provider opens.
 */
using Autodesk.Revit.UI;
using ElraLor.Abstractions.Processes;

namespace ElraLor.LiveSync.Revit.Dialogs;

/// <summary>
/// About dialog: add-in and Revit versions and the Axogram links; a chosen link opens in the browser.
/// </summary>
public class DialogAboutAxogram
{
    private readonly LumionVersionInformation _lumionVersion;
    private readonly RevitVersionInformation _revitVersion;
    private readonly EndPoints _endPoints;
    private readonly IProcessProvider _processProvider;

    public DialogAboutAxogram(LumionVersionInformation lumionVersion, RevitVersionInformation revitVersion, EndPoints endPoints,
                              IProcessProvider processProvider)
    {
        _lumionVersion = lumionVersion;
        _revitVersion = revitVersion;
        _endPoints = endPoints;
        _processProvider = processProvider;
    }

    public void InitializeAndShow()
    {
        // The order of this array decides the link ids: Website gets CommandLink1, Help gets the
        // next id and Support the third.
        var links = new[] { ("Website", _endPoints.Website), ("Help", _endPoints.Help), ("Support", _endPoints.Support) };
        var dialog = new TaskDialog("About Axogram")
        {
            MainInstruction = $"Axogram for Autodesk® Revit® v{_lumionVersion.AssemblyBuildVersion}",
            MainContent = $"Add-in version: {_lumionVersion.AssemblyVersion}\n" +
                          $"Revit: {_revitVersion.VersionName} ({_revitVersion.VersionNumber}, build {_revitVersion.VersionBuild})"
        };
        for (var i = 0; i < links.Length; i++)
        {
            // Enum arithmetic gives CommandLink1 + i, so the link id and the array index stay in
            // step.
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1 + i, $"{links[i].Item1}: {links[i].Item2}");
        }

        // Subtracting CommandLink1 turns the dialog result back into an array index: CommandLink2
        // gives 1 (Help). Closing or cancelling gives a result outside 0 to 2, so no address
        // opens.
        var index = dialog.Show() - TaskDialogResult.CommandLink1;
        if (index >= 0 && index < links.Length)
        {
            _processProvider.OpenUrl(links[index].Item2);
        }
    }
}
