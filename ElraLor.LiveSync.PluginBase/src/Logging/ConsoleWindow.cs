/*
 * Opens a Win32 console for the host process and turns on ANSI color handling for it. OpenConsole
 * acts only when the current executable's file name is listed in AllowedProcesses. After
 * allocating the console, it clears the cached writers inside Console so that later writes go to
 * the new console. EnableColors and HasColorsEnabled both read the mode of whatever standard
 * output handle the process has at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Windows.Win32;
using Windows.Win32.System.Console;

namespace ElraLor.LiveSync.PluginBase.Logging;

public static class ConsoleWindow
{
    /// <summary>
    /// Matching is case-insensitive on the file name alone, so a module path ending in "App.EXE"
    /// would match an entry "app.exe".
    /// </summary>
    public static readonly HashSet<string> AllowedProcesses = new(StringComparer.OrdinalIgnoreCase)
    {
        "revit.exe",
        "rhino.exe"
    };

    public static void OpenConsole()
    {
        // The directory is stripped off so that only the executable name is compared; MainModule
        // is assumed to be non-null here.
        var processName = Path.GetFileName(Process.GetCurrentProcess().MainModule!.FileName);

        if (!AllowedProcesses.Contains(processName))
        {
            return;
        }

        PInvoke.AllocConsole();

        // force Console.Out and Console.Error to be reinitialized, otherwise they use old streams
        typeof(Console).GetField("s_out", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
        // The null-conditional call means that if the runtime has no field with this name, the
        // reset is skipped silently instead of throwing.
        typeof(Console).GetField("s_error", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
    }

    public static void EnableColors()
    {
        using var consoleOut = PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE);
        if (PInvoke.GetConsoleMode(consoleOut, out var outMode))
        {
            // The existing mode bits are kept and only the virtual terminal flag is added, so
            // escape sequences in output are shown as colors. If the mode cannot be read, the
            // handle is left unchanged.
            PInvoke.SetConsoleMode(consoleOut, outMode | CONSOLE_MODE.ENABLE_VIRTUAL_TERMINAL_PROCESSING);
        }
    }

    public static bool HasColorsEnabled()
    {
        using var consoleOut = PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE);
        
        if (!PInvoke.GetConsoleMode(consoleOut, out var outMode))
        {
            return false;
        }

        return (outMode & CONSOLE_MODE.ENABLE_VIRTUAL_TERMINAL_PROCESSING) != 0;
    }
}
