namespace ElraLor.LiveSync.Revit;

/// <summary>
/// Where the add-in's options are kept; RegistryPath is relative to the hive its reader picks.
/// </summary>
public class OptionsConfiguration
{
    public string RegistryPath { get; init; } = "";
}
