using System.Reflection;

namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Version of this add-in, read from its assembly.
/// </summary>
public class LumionVersionInformation
{
    public LumionVersionInformation()
    {
        var assembly = typeof(LumionVersionInformation).Assembly;
        AssemblyVersion = assembly.GetName().Version?.ToString() ?? "0.0.0.0";
        AssemblyBuildVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? AssemblyVersion;
    }

    /// <summary>Assembly version, parseable by <see cref="Version.Parse(string)"/>.</summary>
    public string AssemblyVersion { get; }

    /// <summary>File (build) version shown to the user.</summary>
    public string AssemblyBuildVersion { get; }
}
