namespace ElraLor.LiveSync.PluginBase;

/// <summary>
/// Settings of the plug-in for one CAD host.
/// </summary>
public class PluginConfiguration
{
    /// <summary>
    /// Name of the CAD host, e.g. "Revit"; it names the host's registry key and log entries.
    /// </summary>
    public required string CadHostName { get; init; }
}
