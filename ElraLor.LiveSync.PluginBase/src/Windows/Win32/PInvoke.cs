using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.System.Console;

namespace Windows.Win32
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
    internal static partial class PInvoke
    {
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool AllocConsole();

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        [DllImport("KERNEL32.dll", EntryPoint = "GetStdHandle", ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetStdHandle(STD_HANDLE nStdHandle);

        /// <summary>The standard handle belongs to the process, so the returned SafeHandle doesn't close it.</summary>
        [SupportedOSPlatform("windows5.1.2600")]
        internal static SafeFileHandle GetStdHandle_SafeHandle(STD_HANDLE nStdHandle) => new(GetStdHandle(nStdHandle), ownsHandle: false);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetConsoleMode(SafeHandle hConsoleHandle, out CONSOLE_MODE lpMode);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.1.2600")]
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetConsoleMode(SafeHandle hConsoleHandle, CONSOLE_MODE dwMode);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        [DllImport("SHLWAPI.dll", EntryPoint = "HashData", ExactSpelling = true)]
        private static extern unsafe HRESULT HashData(byte* pbData, uint cbData, byte* piet, uint outputLen);

        /// <summary>Fills all of piet with a hash of pbData.</summary>
        [SupportedOSPlatform("windows5.0")]
        internal static unsafe HRESULT HashData(ReadOnlySpan<byte> pbData, Span<byte> piet)
        {
            fixed (byte* pbDataLocal = pbData)
            fixed (byte* pietLocal = piet)
            {
                return HashData(pbDataLocal, (uint)pbData.Length, pietLocal, (uint)piet.Length);
            }
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [SupportedOSPlatform("windows5.0")]
        [DllImport("USER32.dll", EntryPoint = "EnumDisplayDevicesW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DISPLAY_DEVICEW lpDisplayDevice, uint dwFlags);
    }
}

namespace Windows.Win32.Foundation
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
    internal readonly struct HRESULT
    {
        internal readonly int Value;

        internal HRESULT(int value) => Value = value;

        internal bool Failed => Value < 0;

        /// <summary>Throws the exception that matches a failure code; success codes pass.</summary>
        internal HRESULT ThrowOnFailure()
        {
            Marshal.ThrowExceptionForHR(Value);
            return this;
        }
    }
}

namespace Windows.Win32.Graphics.Gdi
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DISPLAY_DEVICEW
    {
        internal uint cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        internal string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string DeviceString;
        internal uint StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string DeviceKey;
    }
}
