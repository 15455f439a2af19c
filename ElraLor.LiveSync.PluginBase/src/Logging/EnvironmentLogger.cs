/*
 * Writes two Information entries with the configured host name, this assembly's version, the
 * operating system, process architecture, runtime and current culture, then one Trace entry for
 * each assembly loaded in the current app domain.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.Logging;

/// <summary>
/// Writes what the plug-in runs in at startup: host, plug-in version, system and runtime; the loaded
/// assemblies go at Trace level.
/// </summary>
public class EnvironmentLogger
{
    private readonly ILogger<EnvironmentLogger> _logger;
    private readonly PluginConfiguration _pluginConfiguration;

    public EnvironmentLogger(ILogger<EnvironmentLogger> logger, PluginConfiguration pluginConfiguration)
    {
        _logger = logger;
        _pluginConfiguration = pluginConfiguration;
    }

    public void LogEnvironment()
    {
        // This is the version of the assembly that holds this class, not the version of the host
        // or of the calling add-in.
        var plugin = typeof(EnvironmentLogger).Assembly.GetName();
        _logger.LogInformation("Host: {Host}, plug-in base {Version}", _pluginConfiguration.CadHostName, plugin.Version);
        _logger.LogInformation("System: {OS} ({Architecture}), runtime {Runtime}, culture {Culture}",
            RuntimeInformation.OSDescription, RuntimeInformation.ProcessArchitecture, RuntimeInformation.FrameworkDescription, CultureInfo.CurrentCulture.Name);
        // Sorting by full name makes two logs line up entry for entry. These entries are written
        // only when the Trace level is enabled.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName))
        {
            _logger.LogTrace("Loaded assembly: {Assembly}", assembly.FullName);
        }
    }
}
