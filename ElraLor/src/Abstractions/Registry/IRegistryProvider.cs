/*
 * Entry points to the current-user and local-machine hives, and to any hive opened in a chosen
 * registry view.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace ElraLor.Abstractions.Registry;

[SupportedOSPlatform("windows")]
public interface IRegistryProvider
{
    IRegistryKey CurrentUser { get; }

    IRegistryKey LocalMachine { get; }

    IRegistryKey OpenBaseKey(RegistryHive hive, RegistryView view);
}
