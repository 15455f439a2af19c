/*
 * Computes a 64-bit hash of a string by passing its UTF-16 bytes to the Win32 HashData call and
 * reading back the eight-byte result.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public class LiveSyncUtils
{
  [SupportedOSPlatform("windows5.0")]
  public static unsafe ulong HashString(string str)
  {
    ulong* pValue = stackalloc ulong[1];
    var data = MemoryMarshal.AsBytes(str.AsSpan());
    var result = MemoryMarshal.AsBytes(new Span<ulong>(pValue, 1));
    PInvoke.HashData(data, result).ThrowOnFailure();
    return *pValue;
  }
}
