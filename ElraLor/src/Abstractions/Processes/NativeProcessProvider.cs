/*
 * Opens URLs through the shell and starts programs with CreateProcessW as detached processes. For
 * the new process id it returns a Process wrapper if the process can still be found, otherwise a
 * fixed object that reports it as exited. The process and thread handles returned by creation are
 * closed when valid, before the result is returned.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Threading;

namespace ElraLor.Abstractions.Processes;

public class NativeProcessProvider : IProcessProvider
{
    public void OpenUrl(string url) => Process.Start(new ProcessStartInfo
    {
        FileName = url,
        UseShellExecute = true
    });

    [SupportedOSPlatform("windows5.1.2600")]
    public unsafe IProcess Start(string fileName, string? arguments)
    {
        var startupInfo = new STARTUPINFOW
        {
            cb = (uint)sizeof(STARTUPINFOW)
        };
        // The path is quoted so that spaces inside it stay one token, and the trailing null is
        // required by the PInvoke wrapper: "app.exe" with -x becomes "app.exe" -x plus the
        // terminator.
        var commandLine = $"\"{fileName}\"{(arguments is not null ? " " + arguments : "")}\0".ToCharArray().AsSpan();
        if (!PInvoke.CreateProcess(null, ref commandLine, null, null, false, PROCESS_CREATION_FLAGS.DETACHED_PROCESS, null, null, in startupInfo, out var processInfo))
        {
            // The import sets the last error, so this reports the Windows failure code.
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        IProcess process;
        try
        {
            // GetProcessById throws ArgumentException when no process has that id, which happens
            // if the child has already exited.
            process = Wrap(System.Diagnostics.Process.GetProcessById((int)processInfo.dwProcessId));
        }
        catch (ArgumentException)
        {
            // process is already exited
            process = new ExitedProcess((int)processInfo.dwProcessId);
        }

        if (IsValidHandle(processInfo.hProcess))
        {
            PInvoke.CloseHandle(processInfo.hProcess);
        }

        if (IsValidHandle(processInfo.hThread))
        {
            PInvoke.CloseHandle(processInfo.hThread);
        }

        return process;
    }

    /// <summary>
    /// Both the zero handle and -1 count as invalid here.
    /// </summary>
    private static bool IsValidHandle(HANDLE handle) => !handle.IsNull && (IntPtr)handle != new IntPtr(-1);

    private class ExitedProcess(int id) : IProcess
    {
        public void Dispose() { }

        public bool HasExited => true;

        public int Id => id;
    }

    [return: NotNullIfNotNull(nameof(process))]
    private IProcess? Wrap(System.Diagnostics.Process? process)
    {
        if (process == null)
        {
            return null;
        }

        return new NativeProcess(process);
    }
}
