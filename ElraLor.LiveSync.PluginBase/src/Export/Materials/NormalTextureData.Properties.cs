namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// A complete texture object, in the OLD format that is still used by the plugin.
/// </summary>
public partial class NormalTextureData : TextureData
{
    /// <summary>
    /// Controls the intensity, how much the normals revert.
    /// </summary>
    public required double Amount { get; init; }

    /// <summary>
    /// True if the associated texture is a height map, rather than a normal map.
    /// </summary>
    public bool IsHeightMap { get; init; } = false;

    /// <summary>
    /// If the texture represents a height map, this describes height as 2D vector.
    /// 
    /// x Value: A scaling factor or adjustment for height values, used to modify 
    ///          how the height map's values are translated into actual 3D displacement.
    /// 
    /// y Value: Same as x, but in the direction of the v axis: used to apply height map scaling,
    ///          rotation, and positioning properties accordingly.
    /// </summary>
    public System.Numerics.Vector2? RelativeHeight { get; init; }
}
