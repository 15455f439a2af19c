namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// A complete texture object, in the OLD format that is still used by the plugin.
/// </summary>
public partial class TextureData
{
    /// <summary>
    /// Path to the image file (actual image data will be resolved from file).
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Transformation for the texture.
    /// </summary>
    public required TextureTransformation Transformation { get; init; }

    /// <summary>
    /// Adjusts the saturation of the image:
    ///  - a value of 0.0 means the image is grayscale,
    ///  - a value of 1.0 means the original colors are preserved,
    ///  - a value larger than 1.0 increases saturation.
    /// </summary>
    /// <remarks>Default: 1.0</remarks>
    public double Brightness { get; init; } = 1.0;

    /// <summary>
    /// If true then the colors of the image are inverted.
    /// </summary>
    /// <remarks>Default: false</remarks>
    public bool Invert { get; init; } = false;
}
