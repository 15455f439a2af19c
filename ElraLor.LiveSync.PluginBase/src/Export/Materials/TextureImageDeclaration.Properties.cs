using System.Diagnostics.CodeAnalysis;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// A complete texture object, in the new format.
/// </summary>
public partial record TextureImageDeclaration
{
    /// <summary>
    /// Explicit backing fields keep the record comparable by value, so equal declarations can be
    /// recognised as the same texture.
    /// </summary>
    private readonly string path;
    /// <summary>
    /// Defaults to an empty collection rather than null, and its wrapper compares element by
    /// element, so two declarations with the same processors in the same order are equal.
    /// </summary>
    private readonly ArrayWithValueEquality<ImageProcessor> processBeforeNormalMap = ArrayWithValueEquality.Create<ImageProcessor>();
    /// <summary>
    /// Defaults to false, meaning the image is used as read and the processor list is applied
    /// without a height-map conversion.
    /// </summary>
    private readonly bool convertToNormalMap;
    /// <summary>
    /// Null when no relative height is given.
    /// </summary>
    private readonly System.Numerics.Vector2? relativeHeight;

    /// <summary>
    /// Path to the image file (actual image data will be resolved from file).
    /// </summary>
    public string Path { get => path; init => path = value; }

    /// <summary>
    /// List of image processors to adjust the read image before it may be converted to a normal map or height map.
    /// </summary>
    public ArrayWithValueEquality<ImageProcessor> ProcessBeforeNormalMap { get => processBeforeNormalMap; init => processBeforeNormalMap = value; }

    /// <summary>
    /// If true then the input image data is assumed to be height map data and needs to be converted to normal map data
    /// that can serve as input for shader parameters.
    /// </summary>
    public bool ConvertToNormalMap { get => convertToNormalMap; init => convertToNormalMap = value; }

    /// <summary>
    /// If the image represents a texture of type normal-/height-map, this describes height as 2D vector.
    /// 
    /// x Value: A scaling factor or adjustment for height values, used to modify 
    ///          how the height map's values are translated into actual 3D displacement.
    /// 
    /// y Value: Same as x, but in the direction of the v axis: used to apply height map scaling,
    ///          rotation, and positioning properties accordingly.
    /// </summary>
    public System.Numerics.Vector2? RelativeHeight { get => relativeHeight; init => relativeHeight = value; }
}
