using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Model;

/// <summary>
/// A view camera: where it stands, where it looks and which way is up.
/// </summary>
public abstract record Camera
{
    public required Vector3 Position { get; init; }
    public required Vector3 Direction { get; init; }
    public required Vector3 Up { get; init; }
}
