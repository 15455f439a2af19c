/*
 * Exposes a held ActAppInfo through IActAppInfo, reading its version, window handle, executable
 * and type on each property access.
 */
using System.Runtime.Versioning;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public partial class NativeActAppInfo : IActAppInfo
{
  private readonly ActAppInfo info;

  public NativeActAppInfo(ActAppInfo info)
  {
    this.info = info;
  }

  public Version Version => info.Version;
  public ulong Hwnd => info.Hwnd;
  public string Executable => info.Executable;
  public ActAppType Type => info.Type;
}
