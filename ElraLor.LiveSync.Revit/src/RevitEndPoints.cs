namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Builds the Axogram links; each carries the Revit and add-in versions so the pages can answer for them.
/// </summary>
public static class RevitEndPoints
{
    private const string BaseUrl = "https://axogram.example";

    public static EndPoints CreateAxogramEndpoints(RevitVersionInformation revitVersion, LumionVersionInformation lumionVersion)
    {
        var query = $"?host=revit&hostVersion={Uri.EscapeDataString(revitVersion.VersionNumber)}&version={Uri.EscapeDataString(lumionVersion.AssemblyVersion)}";
        return new EndPoints
        {
            Website = BaseUrl + "/" + query,
            Help = BaseUrl + "/help" + query,
            Support = BaseUrl + "/support" + query
        };
    }
}
