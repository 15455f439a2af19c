/*
 * Provides a 64-bit string hash through a Windows API, and reads a texture's pixel size from its
 * ARGB data call.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LiveSyncNET;
using Windows.Win32;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.PluginBase.Export;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.Abstractions.Files;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
    public partial class LiveSyncUtils
    {
        [SupportedOSPlatform("windows5.0")]
        public static ulong HashString(string str)
        {
            Span<ulong> hash = stackalloc ulong[1];
            // The bytes are the string's UTF-16 code units, so equal strings always give the same
            // input.
            var keyBytes = MemoryMarshal.AsBytes(str.AsSpan());
            var hashBytes = MemoryMarshal.AsBytes(hash);
            // The 8-byte span is the output buffer, so the hash fills exactly one ulong. A failing
            // result is thrown as an exception.
            PInvoke.HashData(keyBytes, hashBytes).ThrowOnFailure();
            return hash[0];
        }
    }

    public static partial class LiveSyncWriter
    {
        internal static unsafe Vector2 GetDimensions(TextureAsset tex)
        {
            var byteCount = 0ul;
            uint width = 0, height = 0;
            // Only the width and height outputs are used. The byte count is discarded.
            tex.GetArgbPtr(ref byteCount, ref width, ref height);
            return new Vector2(width, height);
        }
    }
}
