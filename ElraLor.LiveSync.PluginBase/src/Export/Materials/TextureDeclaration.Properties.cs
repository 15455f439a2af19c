using System.Diagnostics.CodeAnalysis;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// A complete texture object, in the new format.
/// </summary>
public partial record TextureDeclaration
{
    /// <summary>
    /// Backing fields keep the record's generated value equality over image and transformation
    /// while the properties stay init-only.
    /// </summary>
    private readonly TextureImageDeclaration image;
    private readonly TextureTransformation transformation;

    /// <summary>
    /// Image data.
    /// </summary>
    public required TextureImageDeclaration Image { get => image; init => image = value; }

    /// <summary>
    /// Transformation for the texture.
    /// </summary>
    public required TextureTransformation Transformation { get => transformation; init => transformation = value; }
}
