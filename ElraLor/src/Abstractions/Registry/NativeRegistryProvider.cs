/*
 * Hands out a new NativeRegistryKey on each access; OpenBaseKey opens the given hive afresh in the
 * requested registry view.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace ElraLor.Abstractions.Registry;

[SupportedOSPlatform("windows")]
public class NativeRegistryProvider : IRegistryProvider
{
    public IRegistryKey CurrentUser => new NativeRegistryKey(Microsoft.Win32.Registry.CurrentUser);

    public IRegistryKey LocalMachine => new NativeRegistryKey(Microsoft.Win32.Registry.LocalMachine);

    public IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view) => new NativeRegistryKey(RegistryKey.OpenBaseKey(hive, view));
}
