using System.Runtime.Versioning;

namespace ElraLor.Abstractions.Registry;

/// <summary>
/// A registry key that is disposed by its owner; see <see cref="NativeRegistryKey"/>.
/// </summary>
[SupportedOSPlatform("windows")]
public interface IRegistryKey : IDisposable
{
    /// <summary>
    /// Gives null when the subkey does not exist.
    /// </summary>
    IRegistryKey OpenSubKey(string name);

    object? GetValue(string name);
}
