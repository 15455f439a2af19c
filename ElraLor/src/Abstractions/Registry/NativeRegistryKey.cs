/*
 * Wraps a RegistryKey as IRegistryKey. Every subkey that is opened or created comes back in its
 * own wrapper, which owns and disposes that key.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace ElraLor.Abstractions.Registry;

[SupportedOSPlatform("windows")]
public class NativeRegistryKey(RegistryKey key) : IRegistryKey
{
    public void Dispose() => key.Dispose();

    public IRegistryKey CreateSubKey(string name) => Wrap(key.CreateSubKey(name));

    public IRegistryKey CreateSubKey(string name, bool writable) => Wrap(key.CreateSubKey(name, writable));

    /// <summary>
    /// OpenSubKey yields null for a missing subkey, and Wrap passes that null through instead of
    /// building a wrapper.
    /// </summary>
    public IRegistryKey OpenSubKey(string name) => Wrap(key.OpenSubKey(name));

    public IRegistryKey OpenSubKey(string name, bool writable) => Wrap(key.OpenSubKey(name, writable));

    public string[] GetSubKeyNames() => key.GetSubKeyNames();

    public object? GetValue(string name) => key.GetValue(name);

    public object? GetValue(string name, object defaultValue) => key.GetValue(name, defaultValue);

    public void SetValue(string name, object value) => key.SetValue(name, value);

    /// <summary>
    /// The attribute tells nullable analysis that a non-null key always gives a non-null result.
    /// </summary>
    [return: NotNullIfNotNull(nameof(registryKey))]
    private static IRegistryKey? Wrap(RegistryKey? registryKey)
    {
        if (registryKey is null)
        {
            return null;
        }

        return new NativeRegistryKey(registryKey);
    }
}
