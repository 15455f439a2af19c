/*
 * Holds one material's appearance as optional scalar, colour and texture-map slots, with null
 * meaning a slot is not set. As a record, two appearances compare equal only when every slot
 * matches, and texture maps are compared through their own record equality.
 */
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

// ReSharper disable InconsistentNaming
public partial record MaterialAppearance
{
    public string? SurfaceType { get; set; }
    public Vector3? AlbedoColor { get; set; }
    public TextureDeclaration? AlbedoMap { get; set; }
    public double? Alpha { get; set; }
    public TextureDeclaration? AlphaMap { get; set; }
    /// <summary>
    /// Bump strength is paired with the normal map below rather than with a separate bump map.
    /// </summary>
    public double? Bump { get; set; }
    public TextureDeclaration? NormalMap { get; set; }
    public double? Emissiveness { get; set; }
    public Vector3? EmissiveColor { get; set; }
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
// ReSharper restore InconsistentNaming
