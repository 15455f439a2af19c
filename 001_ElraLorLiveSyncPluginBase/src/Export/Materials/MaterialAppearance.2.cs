namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// Every member is nullable, so null marks a property the material does not set. Records compare by
/// value, so two appearances are equal only when every scalar, colour and texture declaration
/// matches.
/// </summary>
public record MaterialAppearance
{
    public string? SurfaceType { get; set; }
    public System.Numerics.Vector3? AlbedoColor { get; set; }
    public TextureDeclaration? AlbedoMap { get; set; }
    public double? Alpha { get; set; }
    public TextureDeclaration? AlphaMap { get; set; }
    public double? Bump { get; set; }
    public TextureDeclaration? NormalMap { get; set; }
    public double? Emissiveness { get; set; }
    public System.Numerics.Vector3? EmissiveColor { get; set; }
    public TextureDeclaration? EmissiveMap { get; set; }
    public double? Roughness { get; set; }
    public TextureDeclaration? RoughnessMap { get; set; }
    public double? Reflectiveness { get; set; }
    public TextureDeclaration? ReflectivityMap { get; set; }
    public double? Metalness { get; set; }
    public TextureDeclaration? MetalnessMap { get; set; }
    public double? Displacement { get; set; }
    public TextureDeclaration? DisplacementMap { get; set; }
}
