/*
 * Describes one texture file with its placement, a brightness that defaults to 1.0 and optional
 * inversion.
 */
namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public class TextureData
{
    public required string Path { get; init; }
    public double Brightness { get; init; } = 1.0;
    public required TextureTransformation Transformation { get; init; }
    public bool Invert { get; init; }
}
