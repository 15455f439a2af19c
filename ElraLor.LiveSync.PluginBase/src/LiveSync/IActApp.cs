using System.Collections.Generic;
using ActAppVariant = LiveSyncNET.ActAppVariant;
using ActAppType = LiveSyncNET.ActAppType;
using ActAppRole = LiveSyncNET.ActAppRole;
using System;
using Notification = LiveSyncNET.Notification;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <summary>
/// Registration must happen before any message is sent; the remaining members find running viewer
/// apps and exchange notifications and messages with them.
/// </summary>
public interface IActApp
{
    /// <summary>
    /// Registers the current process (instance of Revit/Twinmotion/Lumion) as an Act! app on the machine.
    /// We will use this to send messages to other processes (one of the ways LiveSync uses to search for applications to sync with).
    /// This method has to be called at least once before sending any messages.
    /// </summary>
    /// <param name="type">type of app/application attempting to register itself (Revit, SketchUp, Twinmotion, Lumion Pro)</param>
    /// <param name="variant">whether it is the Standalone or BIM360 version of the application, unless N/A then pass ActAppVariant.None</param>
    /// <param name="role">set to ActAppRole.ActServer for the app acting as a sync dialect</param>
    /// <param name="version">e.g. x and y from the "x.y.z" syntax of an application version</param>
    bool RegisterApp(ActAppType type, ActAppVariant variant, ActAppRole role, Version version);

    /// <summary>
    /// LiveSync will detect change notifications this way and then trigger a sync (i.e. make sure
    /// that both applications match each other: Revit should preview Twinmotion's changes and vice
    /// versa)
    /// </summary>
    int BroadcastAppNotify(Notification notification, ulong notificationData);

    /// <summary>
    /// Send back messages to the app (e.g. when LiveSync trigerrs a sync)
    /// </summary>
    long SendAppMessage(ulong appHwnd, string message);

    /// <summary>
    /// To avoid sending messages to all existing applications, we limit our range of recipients
    /// based on what is already active
    /// </summary>
    List<IActAppInfo> GetActiveApps(Func<IActAppInfo, bool> predicate);

    /// <summary>
    /// Used for Revit-Lumion sync, we prefer to sync with the latest version of the application
    /// (2025 > 2024)
    /// </summary>
    IActAppInfo? GetNewestActiveLumion();

    /// <summary>
    /// Used when initializing our pairing class to check if there is a Lumion session to sync
    /// with. If there is none, then we spin up a new Lumion process
    /// </summary>
    IActAppInfo? GetNewestInstalledLumion();
}

/// <summary>
/// Describes one running or installed viewer app found through IActApp.
/// </summary>
public interface IActAppInfo
{
    System.Version Version { get; }
    /// <summary>
    /// Native window handle stored as an unsigned 64-bit value, matching the appHwnd parameter of
    /// SendAppMessage.
    /// </summary>
    ulong Hwnd { get; }  // HWND
    string Executable { get; }
    ActAppType Type { get; }
}
