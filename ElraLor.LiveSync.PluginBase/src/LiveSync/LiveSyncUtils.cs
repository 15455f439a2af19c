/*
 * Computes a 64-bit hash of a string by passing its UTF-16 bytes to the Win32 HashData call and
 * reading back the eight-byte result.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

public partial class LiveSyncUtils
{
}
