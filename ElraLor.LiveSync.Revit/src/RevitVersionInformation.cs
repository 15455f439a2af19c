/*
 * Holds the version number, name and build of the running Revit, copied once from the
 * ControlledApplication.
 */
using Autodesk.Revit.ApplicationServices;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Version of the Revit the add-in runs in.
/// </summary>
public class RevitVersionInformation
{
    private RevitVersionInformation(string versionNumber, string versionName, string versionBuild)
    {
        VersionNumber = versionNumber;
        VersionName = versionName;
        VersionBuild = versionBuild;
    }

    /// <summary>Release year, e.g. "2025".</summary>
    public string VersionNumber { get; }

    public string VersionName { get; }

    public string VersionBuild { get; }

    /// <summary>
    /// The only way to build one, as the constructor is private.
    /// </summary>
    public static RevitVersionInformation Create(ControlledApplication application)
    {
        return new RevitVersionInformation(application.VersionNumber, application.VersionName, application.VersionBuild);
    }
}
