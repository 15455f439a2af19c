/*
 * Extends texture data with a required normal strength and optional height-map settings.
 */
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public class NormalTextureData : TextureData
{
    public required double Amount { get; init; }
    public bool IsHeightMap { get; init; }
    public Vector2? RelativeHeight { get; init; }
}
