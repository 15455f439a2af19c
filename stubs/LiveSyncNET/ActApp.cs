// Stand-in for the renderer SDK (LiveSyncNET): app registration, notifications and messages between apps of this process.
namespace LiveSyncNET;

public enum ActAppType
{
    ElraLorRevitAxogramAPI,
    Axogram
}

public enum ActAppVariant
{
    None,
    Addon
}

public enum ActAppRole
{
    Source,
    ActServer
}

public enum Notification
{
    DocumentCreated,
    DocumentClosed
}

/// <summary>One registered app; Hwnd is the handle of its main window (0 when it has none).</summary>
public struct ActAppInfo
{
    public delegate bool PredicateDelegate(ref ActAppInfo info);

    public Version Version;
    public ulong Hwnd;
    public string Executable;
    public ActAppType Type;
    internal int ProcessId;
}

/// <summary>The apps registered in this process; viewers own a window and receive notifications and messages.</summary>
public static class ActApp
{
    private static readonly List<(ActAppInfo Info, StandInViewer? Viewer)> Apps = new();
    private static ulong _lastHwnd = 0x10000;

    public static bool RegisterApp(ActAppType type, ActAppVariant variant, ActAppRole role, Version version)
    {
        lock (Apps)
        {
            Apps.RemoveAll(a => a.Viewer == null && a.Info.Type == type);
            Apps.Add((new ActAppInfo { Version = version, Type = type, Executable = Environment.ProcessPath ?? "", ProcessId = Environment.ProcessId }, null));
        }
        Logger.Write(LoggerLevel.INFO, $"registered app {type} ({variant}, {role}) {version}");
        return true;
    }

    /// <summary>Sends the notification to every viewer; gives the number reached, 0 when this app never registered.</summary>
    public static int BroadcastAppNotify(Notification notification, ulong notificationData)
    {
        var viewers = Viewers(null);
        viewers.ForEach(v => v.Receive($"notification {notification} ({notificationData})"));
        return viewers.Count;
    }

    /// <summary>Gives 0 when the window got the message.</summary>
    public static long SendAppMessage(ulong appHwnd, string message)
    {
        var viewers = Viewers(appHwnd);
        viewers.ForEach(v => v.Receive($"message '{message}'"));
        return viewers.Count == 0 ? 1 : 0;
    }

    public static List<ActAppInfo> GetActiveApps(ActAppInfo.PredicateDelegate? predicate)
    {
        var result = new List<ActAppInfo>();
        lock (Apps)
        {
            foreach (var app in Apps)
            {
                var info = app.Info;
                if (predicate == null || predicate(ref info))
                {
                    result.Add(info);
                }
            }
        }
        return result;
    }

    /// <summary>The newest running viewer; default (no handle, no version) when none runs.</summary>
    public static ActAppInfo GetNewestActiveLumion() =>
        GetActiveApps((ref ActAppInfo i) => i.Type == ActAppType.Axogram).MaxBy(i => i.Version);

    /// <summary>Viewers are not installed here, only started in-process, so this is the newest running one.</summary>
    public static ActAppInfo GetNewestInstalledLumion() => GetNewestActiveLumion();

    internal static ActAppInfo Register(StandInViewer viewer, Version version)
    {
        lock (Apps)
        {
            var info = new ActAppInfo { Version = version, Type = ActAppType.Axogram, Hwnd = ++_lastHwnd, Executable = "Axogram (stand-in viewer)", ProcessId = Environment.ProcessId };
            Apps.Add((info, viewer));
            return info;
        }
    }

    internal static void Unregister(StandInViewer viewer)
    {
        lock (Apps)
        {
            Apps.RemoveAll(a => a.Viewer == viewer);
        }
    }

    internal static List<ulong> Windows(int processId)
    {
        lock (Apps)
        {
            return Apps.Where(a => a.Info.ProcessId == processId && a.Info.Hwnd != 0).Select(a => a.Info.Hwnd).ToList();
        }
    }

    /// <summary>Viewers reached from this process (all, or the one with that window); none when this process never registered.</summary>
    private static List<StandInViewer> Viewers(ulong? hwnd)
    {
        lock (Apps)
        {
            if (!Apps.Any(a => a.Viewer == null && a.Info.ProcessId == Environment.ProcessId))
            {
                return new();
            }
            return Apps.Where(a => a.Viewer != null && (hwnd == null || a.Info.Hwnd == hwnd)).Select(a => a.Viewer!).ToList();
        }
    }
}

public static class WinUtils
{
    /// <summary>Top-level windows of the process; every viewer window here is visible.</summary>
    public static List<ulong> FindTopWindows(int processId, bool visibleOnly) => ActApp.Windows(processId);
}
