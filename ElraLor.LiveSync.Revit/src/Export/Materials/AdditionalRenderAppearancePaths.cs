using Autodesk.Revit.ApplicationServices;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.Revit.Export.Materials;

/// <summary>
/// Finds the image files appearance assets name. Revit stores bitmap paths as written by the user:
/// absolute, relative to the project, or relative to one of the "AdditionalRenderAppearancePaths"
/// folders the user set in Revit.ini ([Directories], separated by '|').
/// </summary>
public class AdditionalRenderAppearancePaths
{
    private const string Key = "AdditionalRenderAppearancePaths=";

    private readonly ILogger<AdditionalRenderAppearancePaths> _logger;

    public AdditionalRenderAppearancePaths(ControlledApplication application, ILogger<AdditionalRenderAppearancePaths> logger)
    {
        _logger = logger;
        var ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                               "Autodesk", "Revit", "Autodesk Revit " + application.VersionNumber, "Revit.ini");
        Paths = File.Exists(ini)
            ? File.ReadLines(ini).Where(l => l.StartsWith(Key, StringComparison.OrdinalIgnoreCase))
                  .SelectMany(l => l[Key.Length..].Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                  .ToList()
            : new List<string>();
    }

    /// <summary>Folders from Revit.ini, in their order there.</summary>
    public IReadOnlyList<string> Paths { get; }

    /// <summary>
    /// Full path of an existing file for <paramref name="texturePath"/>: as given, then beside the
    /// project file, then in each additional folder (with its relative path, then by file name); null if none exists.
    /// </summary>
    public string? Resolve(string texturePath, string? projectPath)
    {
        if (string.IsNullOrEmpty(texturePath))
        {
            return null;
        }
        var folders = new List<string>();
        if (!string.IsNullOrEmpty(projectPath))
        {
            folders.Add(Path.GetDirectoryName(projectPath)!);
        }
        folders.AddRange(Paths);
        var candidates = new[] { texturePath }
            .Concat(folders.Select(f => Path.Combine(f, texturePath)))
            .Concat(Paths.Select(f => Path.Combine(f, Path.GetFileName(texturePath))));
        var found = candidates.FirstOrDefault(c => Path.IsPathRooted(c) && File.Exists(c));
        if (found == null)
        {
            _logger.LogWarning("Texture not found: {Path}", texturePath);
        }
        return found == null ? null : Path.GetFullPath(found);
    }
}
