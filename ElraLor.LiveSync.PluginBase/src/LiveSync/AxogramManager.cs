/*
 * Starts a companion viewer process and tells its windows about new documents. LaunchViewer first
 * checks a per-host registry flag; when the flag is set it returns null and starts nothing.
 * Otherwise it resolves the executable, preferring a registry override over an upward folder
 * search, and starts it with port and producer arguments. The returned PID, or null, is what
 * NotifyDocumentCreated later uses to find the target windows. Every start failure becomes an
 * AxogramStartException whose Failure value selects the text shown to users.
 */
using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using LiveSyncNET;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <summary>
/// Owns the full lifecycle of the Axogram Viewer process on behalf of a plugin:
/// validates graphics drivers, resolves the Viewer path (registry override → self-rooted candidate path),
/// launches the executable with the appropriate command-line flags, and notifies it when a CAD document
/// is created so the Viewer can react appropriately.
/// </summary>
public partial class AxogramManager
{
    /// <summary>
    /// All collaborators are injected once and never reassigned, so one instance can serve repeated
    /// launch and notify calls.
    /// </summary>
    private readonly ILogger<AxogramManager> _logger;
    private readonly IFileProvider _fileProvider;
    private readonly IProcessProvider _processProvider;
    private readonly IRegistryProvider _registryProvider;
    private readonly IActApp _actApp;
    private readonly IDriverUtility _driverUtility;
    private readonly PluginConfiguration _pluginConfiguration;

    /// <summary>Registry key (under HKCU) containing the developer's Viewer path override.</summary>
    public const string ViewerSettingsKey = @"Software\Act-3D\Axogram";

    /// <summary>Registry value name holding the executable path inside <see cref="ViewerSettingsKey"/>.</summary>
    public const string ViewerPathValue = "viewer_path";

    /// <summary>Per-plugin registry key (under HKCU) — AxogramPlugin/{CadHostName}.</summary>
    public const string PluginSettingsKey = @"Software\Act-3D\AxogramPlugin";

    /// <summary>REG_DWORD marker under the per-plugin key; value 1 means the plugin is being driven by an Unreal editor.</summary>
    public const string UnrealModeValue = "UnrealMode";

    public AxogramManager(
        ILogger<AxogramManager> logger,
        IFileProvider fileProvider,
        IProcessProvider processProvider,
        IRegistryProvider registryProvider,
        IActApp actApp,
        IDriverUtility driverUtility,
        PluginConfiguration pluginConfiguration)
    {
        _logger = logger;
        _fileProvider = fileProvider;
        _processProvider = processProvider;
        _registryProvider = registryProvider;
        _actApp = actApp;
        _driverUtility = driverUtility;
        _pluginConfiguration = pluginConfiguration;
    }

    /// <summary>
    /// Checks whether the installed graphics drivers are acceptable.
    /// </summary>
    /// <returns>True if graphics drivers are acceptable; otherwise false.</returns>
    public bool ValidateDrivers() => _driverUtility.ValidateGraphicsDrivers();

    /// <summary>
    /// Launches the Axogram Viewer process that will connect back to the plugin over LiveSync.
    /// </summary>
    /// <returns>PID of the launched process; null when the plugin is in Unreal editor mode (the
    /// Viewer is owned externally and per-document spawning must be skipped).</returns>
    /// <exception cref="AxogramStartException">Viewer path is invalid or the process could not be started.</exception>
    public int? LaunchViewer(int port, Guid producerId)
    {
        // This check comes before path resolution, so in this mode no viewer lookup happens and no
        // path exception can be thrown.
        if (IsDevModeEnabled())
        {
            _logger.LogInformation("UE editor mode enabled");
            return null;
        }

        // FindViewerPath throws when nothing usable is found, so LaunchViewerProcess only ever
        // receives an existing, non-directory path.
        return LaunchViewerProcess(FindViewerPath(), port, producerId);
    }

    /// <summary>
    /// Notifies every top-level Axogram window of the Axogram process with the given PID that a new
    /// CAD document was created.
    /// </summary>
    public void NotifyDocumentCreated(int? viewerPid)
    {
        // A null here normally comes from LaunchViewer in the registry-flagged mode, so no viewer
        // of ours exists to notify.
        if (viewerPid is not { } pid)
        {
            _logger.LogInformation("Skipping DocumentCreated event");
            return;
        }

        var windows = WinUtils.FindTopWindows(pid, false);
        // An empty list is only logged, because the viewer may still be starting up; the caller
        // gets no error.
        if (windows.Count == 0)
        {
            _logger.LogWarning("Couldn't find any windows that belong to current Axogram process. It's possible that Axogram failed to initialize or didn't initialize yet.");
            return;
        }

        // Each window gets its own message, and a failure on one window does not stop delivery to
        // the others.
        foreach (var window in windows)
        {
            // Any nonzero return value is treated as non-delivery and only logged.
            if (_actApp.SendAppMessage(window, "document_created") != 0)
            {
                _logger.LogWarning("DocumentCreated message couldn't be delivered");
            }
        }
    }

    /// <summary>
    /// Resolves the Viewer path: the registry override (a developer-installed build) wins if set and valid;
    /// otherwise the candidate located from this plugin assembly's own disk location is used.
    /// </summary>
    private string FindViewerPath()
    {
        var overridePath = ReadViewerPathOverride();
        if (overridePath != null)
        {
            // An override that is set but points nowhere is an error rather than a reason to fall
            // back to the folder search, so a developer's broken setting is not hidden.
            if (!IsValidViewerPath(overridePath))
            {
                _logger.LogError("Developer registered Viewer path is not valid: " + overridePath);
                throw new AxogramStartException(AxogramStartFailure.ViewerPathInvalid,
                    "Developer registered Viewer path is not valid: " + overridePath, overridePath);
            }
            _logger.LogInformation("Using developer registered Axogram Viewer at: " + overridePath);
            return overridePath;
        }

        // This branch is reached only when the override is absent or empty, including on every
        // non-Windows system.
        var candidate = FindNextToPlugin();
        if (candidate != null)
        {
            _logger.LogInformation("Found Axogram Viewer at: " + candidate);
            return candidate;
        }

        _logger.LogError("Failed to locate Axogram Viewer executable");
        throw new AxogramStartException(AxogramStartFailure.ViewerLaunchFailed, "Failed to locate Axogram Viewer executable");
    }

    /// <summary>
    /// Starts the Viewer process with the LiveSync parameters and returns its PID.
    /// </summary>
    private int LaunchViewerProcess(string path, int port, Guid producerId)
    {
        IProcess? viewerProcess;
        try
        {
            // For example, port 5000 gives "-router_port=5000 -producer_id=" followed by the Guid
            // in its default hyphenated form.
            viewerProcess = _processProvider.Start(path, $"-router_port={port} -producer_id={producerId}");
        }
        catch (Exception ex)
        {
            // Any exception from Start is wrapped with the path and the original exception, so
            // callers deal only with AxogramStartException.
            _logger.LogError(ex, "Failed to launch Axogram Viewer at " + path);
            throw new AxogramStartException(AxogramStartFailure.ViewerLaunchFailed, "Failed to launch Axogram Viewer at " + path, path, ex);
        }

        // A null return without an exception is treated the same as a thrown launch failure.
        if (viewerProcess == null)
        {
            _logger.LogError("Failed to launch Axogram Viewer at " + path);
            throw new AxogramStartException(AxogramStartFailure.ViewerLaunchFailed, "Failed to launch Axogram Viewer at " + path, path);
        }

        // The process wrapper is disposed when the method returns, after Id has been read; the
        // viewer process itself keeps running.
        using var _ = viewerProcess;
        _logger.LogInformation("Successfully launched Axogram Viewer at: " + path);
        return viewerProcess.Id;
    }

    /// <summary>
    /// Reads <c>viewer_path</c> from HKCU\Software\Act-3D\Axogram (developer override); null when missing or empty.
    /// </summary>
    private string? ReadViewerPathOverride()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }
        using var key = _registryProvider.CurrentUser.OpenSubKey(ViewerSettingsKey);
        // Only a non-empty string counts, so a missing key, a missing value, an empty string or a
        // non-string value all give null.
        return key?.GetValue(ViewerPathValue) as string is { Length: > 0 } value ? value : null;
    }

    /// <summary>
    /// Walks up from the running assembly's directory looking for an <c>Axogram</c> sibling subfolder
    /// containing <c>Axogram.exe</c>. Returns null when the walk reaches the drive root with no match.
    /// </summary>
    private string? FindNextToPlugin()
    {
        var pluginAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        // Location is empty when the assembly was not loaded from a file, and in that case the
        // search is skipped.
        if (string.IsNullOrEmpty(pluginAssemblyPath))
        {
            return null;
        }

        var candidateDir = Path.GetDirectoryName(pluginAssemblyPath);
        // Starting from a plugin in C:\a\b, this checks C:\a\b\Axogram\Axogram.exe, then
        // C:\a\Axogram\Axogram.exe, then C:\Axogram\Axogram.exe; GetDirectoryName of the root
        // returns null, which ends the loop.
        while (candidateDir != null)
        {
            var candidate = Path.Combine(candidateDir, "Axogram", "Axogram.exe");
            if (IsValidViewerPath(candidate))
            {
                return candidate;
            }
            candidateDir = Path.GetDirectoryName(candidateDir);
        }

        return null;
    }

    /// <summary>Returns true if <paramref name="path"/> refers to an existing non-directory entry.</summary>
    private bool IsValidViewerPath(string path)
    {
        var pathInfo = _fileProvider.GetFileInfo(path);
        // Both tests are needed, because a directory named like the executable exists but cannot
        // be launched.
        return pathInfo.Exists && !pathInfo.IsDirectory;
    }

    /// <summary>True when HKCU AxogramPlugin\{CadHostName} has UnrealMode = 1; missing key, missing value, or any other value → false.</summary>
    private bool IsDevModeEnabled()
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }
        using var key = _registryProvider.CurrentUser.OpenSubKey(PluginSettingsKey + "\\" + _pluginConfiguration.CadHostName);
        // The key is per host, built from CadHostName; only a value read back as an int equal to 1
        // enables the mode, so a string "1" does not.
        return key?.GetValue(UnrealModeValue) is int value && value == 1;
    }
}

/// <summary>
/// Classifies why <see cref="AxogramManager"/> could not get an Axogram Viewer process running,
/// so consumers can match on it instead of matching on message text.
/// </summary>
public enum AxogramStartFailure
{
    /// <summary>A developer-registered Viewer path is set but did not resolve to an existing file.</summary>
    ViewerPathInvalid,

    /// <summary>The Viewer executable could not be located or launched.</summary>
    ViewerLaunchFailed,

    /// <summary>The LiveSync connection could not be established.</summary>
    ConnectionFailed
}

/// <summary>
/// Raised by <see cref="AxogramManager"/> when the Viewer cannot be started; carries a classifying
/// <see cref="Failure"/> so consumers can match on it rather than on message text.
/// </summary>
public class AxogramStartException : Exception
{
    /// <summary>
    /// The message is intended for logs; Path stays null for failures where no path applies, such
    /// as a viewer that could not be found.
    /// </summary>
    public AxogramStartException(AxogramStartFailure failure, string message, string? path = null, Exception? innerException = null)
        : base(message, innerException)
    {
        Failure = failure;
        Path = path;
    }

    /// <summary>How the attempt to start the Viewer failed.</summary>
    public AxogramStartFailure Failure { get; }

    /// <summary>
    /// The Viewer executable path associated with the failure, if any — the registry-overridden path
    /// for <see cref="AxogramStartFailure.ViewerPathInvalid"/>, or the attempted launch path for
    /// <see cref="AxogramStartFailure.ViewerLaunchFailed"/>; null when not applicable.
    /// </summary>
    public string? Path { get; }

    /// <summary>Plain-language prose for the end user; the detailed diagnostic message is for the log.</summary>
    public string UserMessage => Failure switch
    {
        AxogramStartFailure.ViewerPathInvalid => $"Failed to launch developer registered Viewer in {Path}. Path is not valid.",
        AxogramStartFailure.ViewerLaunchFailed => "Failed to launch Axogram Viewer. Please contact the support team.",
        _ => "LiveSync connection failed to be established. Please contact the support team."
    };
}
