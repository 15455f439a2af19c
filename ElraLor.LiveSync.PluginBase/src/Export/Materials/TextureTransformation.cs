namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// Describes how to transform texture coordinates for mapping a texture onto a surface.
/// </summary>
public record TextureTransformation
{
    /// <summary>
    /// Transformation that leaves the texture coordinates unchanged.
    /// </summary>
    public static TextureTransformation Identity = new();

    /// <summary>
    /// Scaling factors along U axis.
    /// </summary>
    /// <remarks>
    /// Default: 1.0
    /// Allowed range: [1.0, +∞]
    /// </remarks>
    public double ScaleU { get; init; } = 1.0;

    /// <summary>
    /// Scaling factors along V axis.
    /// </summary>
    /// <remarks>
    /// Default: 1.0
    /// Allowed range: [1.0, +∞]
    /// </remarks>
    public double ScaleV { get; init; } = 1.0;

    /// <summary>
    /// Offset texture on U direction.
    /// </summary>
    /// <remarks>
    /// Default: 0.0
    /// Allowed range: [0.0, 1.0]
    /// </remarks>
    public double OffsetU { get; init; } = 0.0;

    /// <summary>
    /// Offset texture on V direction.
    /// </summary>
    /// <remarks>
    /// Default: 0.0
    /// Allowed range: [0.0, 1.0]
    /// </remarks>
    public double OffsetV { get; init; } = 0.0;

    /// <summary>
    /// Rotation angle in radians.
    /// </summary>
    /// <remarks>
    /// Default: 0.0
    /// Allowed range: [0.0, 6.28] for [0°, 360°]
    /// </remarks>
    public double RotationAngle { get; init; } = 0.0;
}
