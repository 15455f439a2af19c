/*
 * Runs ColladaExport on JSON models and checks the scene nodes, materials, lights, sun and cameras
 * it builds, then runs the property-name generator command and checks the file it writes. Each
 * test calls Open for a fresh document and exporter, so no state carries over between tests. Named
 * finds elements by name. Root children are keyed by a SceneNodeId built from an element's
 * UniqueId, while materials are keyed by a SceneMaterialId built from its Id.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.Revit.Commands;
using ElraLor.LiveSync.Revit.Export;
using ElraLor.LiveSync.Revit.Export.Materials;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ElraLor.LiveSync.Tests;

/// <summary>Rules of the Revit export and the asset property name generator.</summary>
public class ExportTests
{
    /// <summary>
    /// One ControlledApplication feeds both the Application that opens the model and the
    /// AdditionalRenderAppearancePaths handed to the exporter, and the loggers are null loggers.
    /// </summary>
    private static (Document, ColladaExport) Open(string model)
    {
        var controlled = new ControlledApplication();
        var document = new Application(controlled).OpenDocumentFile(LiveSyncTests.Model(model));
        return (document, new ColladaExport(NullLogger<ColladaExport>.Instance,
                                            new AdditionalRenderAppearancePaths(controlled, NullLogger<AdditionalRenderAppearancePaths>.Instance)));
    }

    /// <summary>
    /// Takes the first element whose Name matches; LINQ First throws if none does, so a renamed
    /// model element fails the test right here.
    /// </summary>
    private static Element Named(Document document, string name) => new FilteredElementCollector(document).First(e => e.Name == name);

    [Fact]
    public void ExportConvertsElementsMaterialsLightsAndSun()
    {
        var (document, export) = Open("pavilion.json");
        var scene = export.Export(document);

        var bench = scene.Root.Children[new SceneNodeId(Named(document, "Bench").UniqueId)];
        Assert.Equal(RelevantCategory.Interior, bench.Category);
        Assert.Equal(2, bench.Content.OfType<MeshInstance>().Count()); // oak seat, both steel legs merged
        var deck = scene.Root.Children[new SceneNodeId(Named(document, "Deck").UniqueId)].Content.OfType<MeshInstance>().Single().Geometry;
        // The deck top lies 0.5 ft up, which is 0.5 × 0.3048 = 0.1524 m, compared to 5 decimal
        // places.
        Assert.Equal(0.5f * 0.3048f, deck.Points.Max(p => p.Z), 5); // feet to metres
        Assert.Equal(36, deck.Indices.Length); // flat-shaded box: 12 triangles, 3 own corners each

        var oak = scene.Materials[new SceneMaterialId(Named(document, "Oak").Id)].Appearance;
        Assert.EndsWith("wood.png", oak.AlbedoMap!.Image.Path);
        Assert.True(oak.NormalMap!.Image.ConvertToNormalMap);
        Assert.Equal(0.75, oak.Roughness!.Value, 6);
        Assert.Equal(0.9, scene.Materials[new SceneMaterialId(Named(document, "Canvas").Id)].Appearance.Alpha!.Value, 6);

        var lights = scene.Root.Children.Values.SelectMany(n => n.Content).OfType<LightInstance>().ToList();
        Assert.IsType<LightDistribution.Hemisphere>(lights.Single(l => l.Light.Name == "Lantern").Light.Distribution);
        // The strip light is 14 ft long, so its line emitter must be 14 × 0.3048 = 4.2672 m.
        Assert.Equal(14 * 0.3048, ((LightEmitter.Line)lights.Single(l => l.Light.Name == "Deck Strip").Light.Emitter).Length, 6);
        // An altitude of 18° is expected in radians: 18 × π / 180 ≈ 0.31416.
        Assert.Equal(18 * Math.PI / 180, ((ExplicitSunPosition)scene.Sun!).Altitude, 6);
    }

    [Fact]
    public void UpdateReexportsOnlyChangedElementsAndDropsDeletedOnes()
    {
        var (document, export) = Open("house.json");
        var first = export.Export(document);
        var roof = first.Root.Children[new SceneNodeId(Named(document, "Roof").UniqueId)];
        var brick = first.Materials.Values.Single(m => m.Name == "Brick");
        var window = Named(document, "Window");

        // Wall East and Glass are passed as changed and Window as deleted, so only these three may
        // differ from the first export.
        var second = export.Update(document, [Named(document, "Wall East").Id, Named(document, "Glass").Id], [window.Id]);

        // Only one exported element is counted, and Assert.Same requires the unchanged roof node
        // and Brick material to be the same objects as in the first scene, not rebuilt copies.
        Assert.Equal(1, second.Stats["ElementsExported"]);
        Assert.Same(roof, second.Root.Children[roof.Id]);
        Assert.Same(brick, second.Materials.Values.Single(m => m.Name == "Brick"));
        Assert.False(second.Root.Children.ContainsKey(new SceneNodeId(window.UniqueId)));
        Assert.DoesNotContain(second.Materials.Values, m => m.Name == "Glass");
    }

    [Fact]
    public void CamerasFollowViewKind()
    {
        var (document, _) = Open("house.json");
        var views = new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>().ToList();
        var perspective = Assert.IsType<PerspectiveCamera>(ColladaExport.ExportCamera(views.Single(v => v.Name == "{3D}")));
        // The expected vertical field of view is 2·atan(0.4) in degrees, about 43.603°.
        Assert.Equal(2 * Math.Atan(0.4) * 180 / Math.PI, perspective.VerticalFieldOfViewDeg!.Value, 6);
        var ortho = Assert.IsType<OrthogonalCamera>(ColladaExport.ExportCamera(views.Single(v => v.Name == "Axonometric")));
        // An orthogonal width of 60 ft becomes 60 × 0.3048 = 18.288 m, computed in float and
        // checked to 3 decimals.
        Assert.Equal(60 * 0.3048f, ortho.OrthogonalSize!.Value.X, 3);
        // A plan view gives no camera at all.
        Assert.Null(ColladaExport.ExportCamera(views.Single(v => v.Name == "Level 1")));
    }

    [Theory]
    [InlineData("house.json", "GenericDiffuse = \"generic_diffuse\"", 9)]
    [InlineData("pavilion.json", "GenericSelfIllumColorTemperature = \"generic_self_illum_color_temperature\"", 11)]
    public void GeneratorCommandWritesEachPropertyNameOnce(string model, string expected, int count)
    {
        var (document, _) = Open(model);
        var app = new UIApplication(document.Application);
        app.ActiveUIDocument = new UIDocument(document, app);
        var generator = new AssetPropertyNameConstantsGenerator(app, NullLogger<AssetPropertyNameConstantsGenerator>.Instance);

        // Both theory cases write and read back one file,
        // AssetPropertyNameConstantsGenerator.FileName. The lock shuts out any other code that
        // locks the same type object until the file has been read.
        lock (typeof(AssetPropertyNameConstantsGenerator))
        {
            Assert.Equal(Result.Succeeded, new CommandGenerateAssetPropertyNameConstants(generator).Execute());
            // Path.GetFullPath resolves the file name against the current directory, and only the
            // lines that declare a const string are counted.
            var lines = File.ReadAllLines(Path.GetFullPath(AssetPropertyNameConstantsGenerator.FileName)).Where(l => l.Contains("const string")).ToList();
            Assert.Contains(lines, l => l.Contains(expected));
            Assert.Equal(count, lines.Count);
            // Split('"')[1] takes the text inside the first pair of quotes, so generic_diffuse
            // from the first case. The distinct count must equal the line count, which means no
            // property name is written twice.
            Assert.Equal(count, lines.Select(l => l.Split('"')[1]).Distinct().Count());
        }
    }
}
