/*
 * Converts Revit elements into a scene node tree and collects the materials used by its meshes.
 * Export throws away the document's cache and then sends every element id through Update. Update
 * removes deleted ids, drops cached materials whose Material or appearance asset changed and
 * rebuilds the nodes of other changed elements through ExportElement. It then builds a new root
 * over all cached nodes and exports any used material that is missing from the cache. Lengths are
 * converted from feet to metres, and the sun is read again on each call.
 */
using System.Collections.Immutable;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Visual;
using ElraLor.LiveSync.PluginBase.Export;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.Revit.Export.Materials;
using Microsoft.Extensions.Logging;
using Material = Autodesk.Revit.DB.Material;
using Color = Autodesk.Revit.DB.Color;

namespace ElraLor.LiveSync.Revit.Export;

/// <summary>
/// One export of a document: element nodes under a root, the materials they use, the sun and statistics.
/// </summary>
public sealed record SceneExport(SceneNode Root,
                                 ImmutableDictionary<SceneMaterialId, MaterialData> Materials,
                                 SunPosition? Sun,
                                 Dictionary<string, object> Stats);

/// <summary>
/// Turns a Revit document into the scene model: one node per element (meshes merged per material,
/// flat normals, box-mapped UVs, metres), its lights, the materials from their appearance assets and
/// the sun. Results are kept per element, so an update re-exports only what changed.
/// </summary>
public class ColladaExport
{
    /// <summary>
    /// Revit stores every length in feet, so each position and size is multiplied by this factor:
    /// 10 ft gives 3.048 m. Direction vectors are not scaled.
    /// </summary>
    private const double FeetToMeters = 0.3048;

    /// <summary>
    /// These are property names of the generic appearance schema, looked up with FindByName on the
    /// rendering asset. A name that is not found leaves the value taken from the Material.
    /// </summary>
    private const string GenericDiffuse = "generic_diffuse";
    private const string GenericTransparency = "generic_transparency";
    private const string GenericGlossiness = "generic_glossiness";
    private const string GenericIsMetal = "generic_is_metal";
    private const string GenericReflectivity = "generic_reflectivity_at_0deg";
    private const string GenericSelfIllumLuminance = "generic_self_illum_luminance";
    private const string GenericSelfIllumFilterMap = "generic_self_illum_filter_map";
    private const string GenericBumpMap = "generic_bump_map";
    private const string GenericBumpAmount = "generic_bump_amount";
    /// <summary>
    /// These names are looked up on the bitmap asset connected to a property, not on the material's
    /// own asset.
    /// </summary>
    private const string UnifiedBitmap = "unifiedbitmap_Bitmap";
    private const string RealWorldScaleX = "texture_RealWorldScaleX";
    private const string RealWorldScaleY = "texture_RealWorldScaleY";

    /// <summary>
    /// Elements in these categories get RelevantCategory.Interior. All other elements get Default,
    /// including elements that have no category.
    /// </summary>
    private static readonly BuiltInCategory[] InteriorCategories =
        [BuiltInCategory.OST_Furniture, BuiltInCategory.OST_Casework, BuiltInCategory.OST_LightingFixtures];

    private readonly ILogger<ColladaExport> _logger;
    private readonly AdditionalRenderAppearancePaths _appearancePaths;
    /// <summary>
    /// There is one cache per document. Export creates it and Forget drops it, and it lasts between
    /// calls so that Update only has to merge in changes.
    /// </summary>
    private readonly Dictionary<Document, Cache> _caches = new();

    public ColladaExport(ILogger<ColladaExport> logger, AdditionalRenderAppearancePaths appearancePaths)
    {
        _logger = logger;
        _appearancePaths = appearancePaths;
    }

    /// <summary>Exports every element of the document, dropping what was kept from earlier exports.</summary>
    public SceneExport Export(Document document)
    {
        // A fresh cache means nothing from earlier exports survives, and every collected id is
        // passed in as changed. Views, materials and assets among those ids are then sorted out by
        // Update.
        _caches[document] = new Cache();
        return Update(document, new FilteredElementCollector(document).Select(e => e.Id).ToList(), []);
    }

    /// <summary>Re-exports the changed or added elements and materials, forgets deleted ones.</summary>
    public SceneExport Update(Document document, ICollection<ElementId> changed, ICollection<ElementId> deleted)
    {
        // When there is no cache, Export runs instead. Export stores a cache before it calls back
        // into Update, so this recursion stops after one step.
        if (!_caches.TryGetValue(document, out var cache))
        {
            return Export(document);
        }

        // A deleted id can name an element or a material, so it is removed from both maps. Ids
        // found in neither map are ignored.
        foreach (var id in deleted)
        {
            cache.Nodes.Remove(id);
            cache.Materials.Remove(id);
        }

        var exported = 0;
        // Ids that no longer resolve to an element give null, and OfType drops them.
        foreach (var element in changed.Select(document.GetElement).OfType<Element>())
        {
            switch (element)
            {
                // The cached material is only dropped here, not rebuilt. It is exported again
                // below only if some mesh still uses it.
                case Material material:
                    cache.Materials.Remove(material.Id);
                    break;
                case AppearanceAssetElement asset:
                    // This finds every cached material whose appearance asset is this one. ToList
                    // copies the keys first, so the dictionary is not changed while it is being
                    // enumerated.
                    foreach (var id in cache.Materials.Keys.Where(id => (document.GetElement(id) as Material)?.AppearanceAssetId == asset.Id).ToList())
                    {
                        cache.Materials.Remove(id);
                    }
                    break;
                // Views and sun settings produce no node. The sun is read again by ExportSun on
                // every call.
                case View or SunAndShadowSettings:
                    break;
                default:
                    // This counts every element that was attempted, including elements that end up
                    // without a node.
                    exported++;
                    if (ExportElement(document, element) is { } node)
                    {
                        cache.Nodes[element.Id] = node;
                    }
                    else
                    {
                        // An element that now has neither meshes nor a light loses the node it had
                        // before.
                        cache.Nodes.Remove(element.Id);
                    }
                    break;
            }
        }

        // The root is built new on each call, so the returned tree holds exactly the cached nodes.
        // Its id is the document title.
        var root = new SceneNode { Id = new SceneNodeId(document.Title), Transform = Matrix4x4.Identity };
        foreach (var node in cache.Nodes.Values)
        {
            // Children are keyed by node id, which is the element's unique id, so each element
            // appears once.
            root.Children[node.Id] = node;
        }

        var materials = ImmutableDictionary.CreateBuilder<SceneMaterialId, MaterialData>();
        // Only materials referenced by some mesh are returned. A material that is cached but no
        // longer used stays in the cache but is left out. Distinct makes sure each material is
        // looked up once per call.
        foreach (var materialId in cache.Nodes.Values.SelectMany(n => n.Content).OfType<MeshInstance>().Select(m => (ElementId)m.MaterialId.Id).Distinct())
        {
            if (!cache.Materials.TryGetValue(materialId, out var data))
            {
                // Materials are exported on first use. An id that does not resolve to a Material
                // gets the default grey material.
                cache.Materials[materialId] = data = ExportMaterial(document, document.GetElement(materialId) as Material);
            }
            materials[new SceneMaterialId(materialId)] = data;
        }

        // "Elements" counts the nodes held after the update and "ElementsExported" counts only
        // those rebuilt in this call: changing one wall among 500 elements gives 500 and 1.
        var stats = new Dictionary<string, object>
        {
            ["Elements"] = cache.Nodes.Count,
            ["ElementsExported"] = exported,
            ["Vertices"] = SceneStatistics.CountVertices(root),
            ["Materials"] = materials.Count,
            ["Lights"] = cache.Nodes.Values.Sum(n => n.Content.OfType<LightInstance>().Count()),
            ["RevitVersion"] = document.Application.VersionName,
        };
        _logger.LogInformation("Exported {Count} of {Total} elements of {Title}", exported, cache.Nodes.Count, document.Title);
        return new SceneExport(root, materials.ToImmutable(), ExportSun(document), stats);
    }

    /// <summary>Drops what was kept for the document.</summary>
    public void Forget(Document document) => _caches.Remove(document);

    /// <summary>
    /// Camera of a 3D view in metres: perspective with vertical field of view and clipping from the
    /// crop box, or orthogonal with the crop box width and depth; null for other views.
    /// </summary>
    public static Camera? ExportCamera(View view)
    {
        if (view is not View3D view3D)
        {
            return null;
        }
        // The eye position is in feet in model coordinates and is scaled to metres. The forward
        // and up directions are used unscaled.
        var orientation = view3D.GetOrientation();
        var crop = view3D.CropBox;
        var position = ToVector(orientation.EyePosition) * (float)FeetToMeters;
        var direction = ToVector(orientation.ForwardDirection);
        var up = ToVector(orientation.UpDirection);
        if (view3D.IsPerspective)
        {
            // Near and far are the negated Z bounds of the crop box, converted from feet to
            // metres: a Max.Z of -1 ft gives a near distance of 0.3048 m.
            var near = -crop.Max.Z;
            // The field of view is twice the angle to half the crop height at the near distance: a
            // height of 2 ft at a near distance of 1 ft gives 2·atan(1) = 90°. A near distance of
            // 0 or less leaves the field of view null.
            return new PerspectiveCamera
            {
                Position = position,
                Direction = direction,
                Up = up,
                NearClippingDistance = near * FeetToMeters,
                FarClippingDistance = -crop.Min.Z * FeetToMeters,
                VerticalFieldOfViewDeg = near > 0 ? 2 * Math.Atan((crop.Max.Y - crop.Min.Y) / 2 / near) * 180 / Math.PI : null,
            };
        }
        // A crop box 20 ft wide in X and 10 ft deep in Z gives an orthogonal size of 6.096 by
        // 3.048 m.
        return new OrthogonalCamera
        {
            Position = position,
            Direction = direction,
            Up = up,
            OrthogonalSize = new Vector2((float)((crop.Max.X - crop.Min.X) * FeetToMeters), (float)((crop.Max.Z - crop.Min.Z) * FeetToMeters)),
        };
    }

    private static SceneNode? ExportElement(Document document, Element element)
    {
        // The node id is the element's unique id, so the id stays the same across updates and the
        // new node replaces the old one in the cache.
        var node = new SceneNode
        {
            Id = new SceneNodeId(element.UniqueId),
            Transform = Matrix4x4.Identity,
            Category = InteriorCategories.Contains(element.Category?.BuiltInCategory ?? BuiltInCategory.INVALID) ? RelevantCategory.Interior : RelevantCategory.Default,
        };
        // Only geometry objects that are themselves Mesh are taken. An element without geometry
        // gives an empty sequence.
        var meshes = element.get_Geometry(new Options())?.OfType<Mesh>() ?? [];
        // There is one mesh instance per material. All meshes that share a material are merged
        // into one geometry, using that material's texture repeat size.
        foreach (var group in meshes.GroupBy(m => m.MaterialElementId))
        {
            node.Content.Add(new MeshInstance { Geometry = ExportMesh(group, GetTextureScale(document, group.Key)), MaterialId = new SceneMaterialId(group.Key) });
        }
        // A light needs both a light type and a point location. It is rotated about Z by the
        // location's rotation and then moved to the point in metres, because System.Numerics
        // applies the left matrix first.
        if (LightType.GetLightTypeFromInstance(document, element.Id) is { } light && element.Location is LocationPoint point)
        {
            node.Content.Add(new LightInstance
            {
                Transform = Matrix4x4.CreateRotationZ((float)point.Rotation) * Matrix4x4.CreateTranslation(ToVector(point.Point) * (float)FeetToMeters),
                Light = ExportLight(element.Name, light),
                PersistentId = element.UniqueId,
            });
        }
        // Returning null tells Update to drop the element's node.
        return node.Content.Count == 0 ? null : node;
    }

    /// <summary>Flat-shaded triangles; UVs project each face on its main plane, in texture repeats.</summary>
    private static MeshGeometry ExportMesh(IEnumerable<Mesh> meshes, Vector2 textureScale)
    {
        // Triangles share no vertices: each triangle adds three vertices of its own, so every
        // vertex carries that triangle's normal and the index list is simply 0 to n−1.
        var points = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();
        foreach (var mesh in meshes)
        {
            for (var i = 0; i < mesh.NumTriangles; i++)
            {
                var triangle = mesh.get_Triangle(i);
                var corners = Enumerable.Range(0, 3).Select(c => ToVector(triangle.get_Vertex(c))).ToArray();
                // The face normal comes from the cross product of two edges, so its direction
                // follows the triangle's winding order.
                var normal = Vector3.Normalize(Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]));
                var n = Vector3.Abs(normal);
                foreach (var p in corners)
                {
                    points.Add(p * (float)FeetToMeters);
                    normals.Add(normal);
                    // Each face is projected onto the plane of the normal's largest component, and
                    // ties go to Z and then X. A normal of (0,0,1) uses (x,y), (1,0,0) uses (y,z)
                    // and (0,1,0) uses (x,z).
                    var uv = n.Z >= n.X && n.Z >= n.Y ? new Vector2(p.X, p.Y) : n.X >= n.Y ? new Vector2(p.Y, p.Z) : new Vector2(p.X, p.Z);
                    // UVs use the unscaled coordinates in feet divided by the repeat size in feet:
                    // x = 5 ft with a 10 ft repeat gives u = 0.5. The default scale of 1 gives one
                    // repeat per foot.
                    uvs.Add(uv / textureScale);
                }
            }
        }
        return new MeshGeometry
        {
            Points = points.ToArray(),
            Normals = normals.ToArray(),
            UVs = uvs.ToArray(),
            Indices = Enumerable.Range(0, points.Count).ToArray(),
        };
    }

    /// <summary>
    /// Intensity and spot angles are copied unchanged; only emitter sizes are converted to metres.
    /// A photometric web file missing on disk falls back to a sphere distribution, and the circle
    /// radius is half the emit width.
    /// </summary>
    private static LightData ExportLight(string name, LightType light) => new()
    {
        Name = name,
        Color = ToVector(light.InitialColor),
        Brightness = light.Intensity,
        Falloff = 0,
        Distribution = light.Distribution switch
        {
            LightDistributionStyle.Hemispherical => new LightDistribution.Hemisphere(),
            LightDistributionStyle.Spot => new LightDistribution.Spot { InnerAngle = light.SpotBeamAngle, OuterAngle = light.SpotFieldAngle },
            LightDistributionStyle.PhotometricWeb when File.Exists(light.PhotometricWebFile) => new LightDistribution.IesProfile { IesData = File.ReadAllText(light.PhotometricWebFile) },
            _ => new LightDistribution.Sphere(),
        },
        Emitter = light.Shape switch
        {
            LightShapeStyle.Circle => new LightEmitter.Circle { Radius = light.EmitWidth / 2 * FeetToMeters },
            LightShapeStyle.Line => new LightEmitter.Line { Length = light.EmitLength * FeetToMeters },
            LightShapeStyle.Rectangle => new LightEmitter.Rectangle { Length = light.EmitLength * FeetToMeters, Width = light.EmitWidth * FeetToMeters },
            _ => new LightEmitter.Point(),
        },
    };

    /// <summary>
    /// Shading colour and transparency of the material, overridden by its appearance asset where the
    /// asset sets diffuse colour / bitmap, transparency, glossiness, metal, reflectivity, self illumination or bump.
    /// </summary>
    private MaterialData ExportMaterial(Document document, Material? material)
    {
        // Revit material transparency runs from 0 to 100, so 40 gives an alpha of 0.6. A missing
        // material gives mid grey and full opacity.
        var appearance = new MaterialAppearance
        {
            AlbedoColor = material == null ? new Vector3(0.5f) : ToVector(material.Color),
            Alpha = 1 - (material?.Transparency ?? 0) / 100.0,
        };
        // With no material, both names are "Default".
        var data = new MaterialData { Name = material?.Name ?? "Default", FullName = material?.Name ?? "Default", Appearance = appearance };
        if (!string.IsNullOrEmpty(material?.MaterialClass))
        {
            data.AddKeyword(material.MaterialClass);
        }
        // Without an appearance asset, the result is the material's own shading colour and
        // transparency.
        if (material == null || GetAsset(document, material.Id) is not { } asset)
        {
            return data;
        }

        if (asset.FindByName(GenericDiffuse) is { } diffuse)
        {
            // The colour from the material is kept when the property is not a colour array. The
            // bitmap is read in either case.
            appearance.AlbedoColor = (diffuse as AssetPropertyDoubleArray4d)?.GetValueAsColor() is { } color ? ToVector(color) : appearance.AlbedoColor;
            appearance.AlbedoMap = ExportTexture(document, diffuse, false);
        }
        if (asset.FindByName(GenericTransparency) is AssetPropertyDouble transparency)
        {
            // Asset transparency runs from 0 to 1: 0.25 gives an alpha of 0.75, which replaces the
            // value taken from the material.
            appearance.Alpha = 1 - transparency.Value;
        }
        if (asset.FindByName(GenericGlossiness) is AssetPropertyDouble glossiness)
        {
            // Roughness is the complement of glossiness: a glossiness of 0.8 gives a roughness of
            // 0.2.
            appearance.Roughness = 1 - glossiness.Value;
        }
        if (asset.FindByName(GenericIsMetal) is AssetPropertyBoolean metal)
        {
            appearance.Metalness = metal.Value ? 1 : 0;
        }
        if (asset.FindByName(GenericReflectivity) is AssetPropertyDouble reflectivity)
        {
            appearance.Reflectiveness = reflectivity.Value;
        }
        // Self illumination is set only when luminance is above 0, and the emissive colour
        // defaults to white when the asset has no filter colour.
        if (asset.FindByName(GenericSelfIllumLuminance) is AssetPropertyDouble luminance && luminance.Value > 0)
        {
            appearance.Emissiveness = luminance.Value;
            appearance.EmissiveColor = (asset.FindByName(GenericSelfIllumFilterMap) as AssetPropertyDoubleArray4d)?.GetValueAsColor() is { } filter ? ToVector(filter) : Vector3.One;
        }
        if (asset.FindByName(GenericBumpMap) is { } bump)
        {
            appearance.NormalMap = ExportTexture(document, bump, true);
            // The bump amount stays null when the asset does not set it.
            appearance.Bump = (asset.FindByName(GenericBumpAmount) as AssetPropertyDouble)?.Value;
        }
        return data;
    }

    /// <summary>The bitmap connected to a property, with its path resolved; null without one or when the file is missing.</summary>
    private TextureDeclaration? ExportTexture(Document document, AssetProperty property, bool heightMap)
    {
        // The bitmap path is stored on the asset connected to the property, not on the property
        // itself.
        if (property.GetSingleConnectedAsset()?.FindByName(UnifiedBitmap) is not AssetPropertyString bitmap)
        {
            return null;
        }
        // The stored path is resolved together with the document's path. A null result means no
        // texture is exported.
        var path = _appearancePaths.Resolve(bitmap.Value, document.PathName);
        if (path == null)
        {
            return null;
        }
        // For a bump map, heightMap asks for the bitmap to be converted into a normal map.
        return new TextureDeclaration
        {
            Image = new TextureImageDeclaration { Source = new FileTextureSource { Path = path }, Path = path, ConvertToNormalMap = heightMap },
            Transformation = TextureTransformation.Identity,
        };
    }

    /// <summary>Real-world size (feet) of one repeat of the material's diffuse bitmap; 1 without one.</summary>
    private static Vector2 GetTextureScale(Document document, ElementId materialId)
    {
        // The repeat size is read from the bitmap connected to the diffuse property. If any step
        // along the way is missing, that axis falls back to 1.
        var bitmap = GetAsset(document, materialId)?.FindByName(GenericDiffuse)?.GetSingleConnectedAsset();
        var x = (bitmap?.FindByName(RealWorldScaleX) as AssetPropertyDouble)?.Value ?? 1;
        var y = (bitmap?.FindByName(RealWorldScaleY) as AssetPropertyDouble)?.Value ?? 1;
        return new Vector2((float)x, (float)y);
    }

    /// <summary>
    /// Returns null when the id is not a Material or when its appearance asset element does not
    /// exist.
    /// </summary>
    private static Asset? GetAsset(Document document, ElementId materialId) =>
        document.GetElement(materialId) is Material material
            ? (document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement)?.GetRenderingAsset()
            : null;

    /// <summary>Sun of the active view, else the document's first sun settings.</summary>
    private static SunPosition? ExportSun(Document document)
    {
        // The active view's settings come first. Without an active view, the first sun settings
        // element found in the document is used.
        var sun = document.ActiveView?.SunAndShadowSettings
                  ?? new FilteredElementCollector(document).OfClass(typeof(SunAndShadowSettings)).OfType<SunAndShadowSettings>().FirstOrDefault();
        // Azimuth and altitude are copied exactly as Revit reports them.
        return sun == null ? null : new ExplicitSunPosition { Azimuth = sun.Azimuth, Altitude = sun.Altitude };
    }

    private static Vector3 ToVector(XYZ xyz) => new((float)xyz.X, (float)xyz.Y, (float)xyz.Z);

    /// <summary>
    /// Colour channels stored as bytes become values from 0 to 1: 255 gives 1 and 128 gives about
    /// 0.502.
    /// </summary>
    private static Vector3 ToVector(Color color) => new(color.Red / 255f, color.Green / 255f, color.Blue / 255f);

    /// <summary>
    /// Nodes are keyed by element id and materials by material element id. Both maps last as long
    /// as the document's cache.
    /// </summary>
    private sealed class Cache
    {
        public Dictionary<ElementId, SceneNode> Nodes { get; } = new();
        public Dictionary<ElementId, MaterialData> Materials { get; } = new();
    }
}
