using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LiveSyncNET;
using Windows.Win32;
using Windows.Win32.Graphics.Gdi;

namespace ElraLor.LiveSync.PluginBase;

/// <summary>
/// Checks that a graphics card driver drives the desktop: the viewer renders on the graphics card, and
/// with only a system fallback driver (no hardware device id) it cannot. The check reads the display
/// devices through Win32, so it runs on Windows only; elsewhere nothing is checked.
/// </summary>
public class DriverUtility : IDriverUtility
{
    private readonly string _cadHostName;
    private readonly IDriverIssueDisplayHandler _displayHandler;
    private readonly ILiveSyncLogger _logger;

    public DriverUtility(string cadHostName, IDriverIssueDisplayHandler displayHandler, ILiveSyncLogger logger)
    {
        _cadHostName = cadHostName;
        _displayHandler = displayHandler;
        _logger = logger;
    }

    public bool ValidateGraphicsDrivers()
    {
        if (!OperatingSystem.IsWindows())
        {
            _logger.Log(ILiveSyncLogger.LevelEnum.Info, "Graphics driver check skipped: display devices are read on Windows only");
            return true;
        }

        var adapters = GetDisplayAdapters();
        foreach (var adapter in adapters)
        {
            _logger.Log(ILiveSyncLogger.LevelEnum.Info, $"Display adapter: {adapter.Name} ({adapter.DeviceId})");
        }

        // Hardware adapters are enumerated on a bus (e.g. PCI\VEN_...); fallback drivers are ROOT\...
        if (adapters.Any(a => !a.DeviceId.StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase) && a.DeviceId.Length > 0))
        {
            return true;
        }

        var message = $"No graphics card driver is active, so Axogram can't show the live view of {_cadHostName}. Please install the latest driver for your graphics card.";
        _logger.Log(ILiveSyncLogger.LevelEnum.Error, message);
        _displayHandler.ShowDriverIssue(message);
        return false;
    }

    /// <summary>Display adapters that drive the desktop (DISPLAY_DEVICE_ATTACHED_TO_DESKTOP).</summary>
    [SupportedOSPlatform("windows5.0")]
    private static List<(string Name, string DeviceId)> GetDisplayAdapters()
    {
        var adapters = new List<(string, string)>();
        var device = new DISPLAY_DEVICEW { cb = (uint)Marshal.SizeOf<DISPLAY_DEVICEW>() };
        for (uint i = 0; PInvoke.EnumDisplayDevices(null, i, ref device, 0); i++)
        {
            if ((device.StateFlags & 0x1) != 0)
            {
                adapters.Add((device.DeviceString, device.DeviceID));
            }
        }
        return adapters;
    }
}
