/*
 * Implements IActApp by forwarding each call to the static ActApp API of LiveSyncNET and wrapping
 * every returned ActAppInfo in NativeActAppInfo, so callers see only the IActAppInfo interface.
 */
using System.Runtime.Versioning;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public partial class NativeActApp : IActApp
{
}
