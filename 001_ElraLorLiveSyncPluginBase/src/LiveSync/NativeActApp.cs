/*
 * Implements IActApp by forwarding each call to the static ActApp API of LiveSyncNET and wrapping
 * every returned ActAppInfo in NativeActAppInfo, so callers see only the IActAppInfo interface.
 */
using System.Runtime.Versioning;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public class NativeActApp : IActApp
{
  public bool RegisterApp(ActAppType type, ActAppVariant variant, ActAppRole role, Version version)
  {
    return ActApp.RegisterApp(type, variant, role, version);
  }

  public int BroadcastAppNotify(Notification notification, ulong notificationData)
  {
    return ActApp.BroadcastAppNotify(notification, notificationData);
  }

  public long SendAppMessage(ulong appHwnd, string message)
  {
    return ActApp.SendAppMessage(appHwnd, message);
  }

  public List<IActAppInfo> GetActiveApps(Func<IActAppInfo, bool> predicate)
  {
    // A null predicate is passed on as null; otherwise it is adapted to the by-reference delegate,
    // wrapping each candidate before testing it.
    return ActApp.GetActiveApps(predicate == null ? null : new ActAppInfo.PredicateDelegate((ref ActAppInfo info) => predicate(Wrap(info))))
      .Select(Wrap).ToList();
  }

  public IActAppInfo GetNewestActiveLumion()
  {
    return Wrap(ActApp.GetNewestActiveLumion());
  }

  public IActAppInfo GetNewestInstalledLumion()
  {
    return Wrap(ActApp.GetNewestInstalledLumion());
  }

  private static IActAppInfo Wrap(ActAppInfo info) => new NativeActAppInfo(info);
}
