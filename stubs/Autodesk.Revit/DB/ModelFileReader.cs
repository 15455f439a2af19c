// Stand-in for the Revit API: reads the JSON model files that play the part of .rvt files.
using System.Globalization;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB;

/// <summary>
/// Builds a Document from JSON: revitVersion, appearanceAssets, materials, elements (meshes as
/// "box" corners or vertices/triangles), lights, sun (degrees) and views. Missing sections are empty.
/// </summary>
internal static class ModelFileReader
{
    public static Document Read(Application application, string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        if (root["revitVersion"]?.GetValue<string>() is { } version)
        {
            // Revit's Application.VersionNumber, VersionName and VersionBuild are read-only and
            // describe the running program. In this stub they are set from the model file, and the
            // build falls back to the version without its first two characters plus ".0.0.0".
            application.VersionNumber = version;
            application.VersionName = "Autodesk Revit " + version;
            application.VersionBuild = root["revitBuild"]?.GetValue<string>() ?? version[2..] + ".0.0.0";
        }

        // Revit only lets elements be created or changed while a transaction is open. Here every
        // element is added and initialised with no transaction, and Init and InitName take the
        // place of the public setters, which call Modify.
        var document = new Document(application, path);
        var assets = new Dictionary<string, ElementId>();
        foreach (var node in Items(root, "appearanceAssets"))
        {
            var element = document.Add(new AppearanceAssetElement { Asset = ReadAsset(node!) });
            element.InitName(Str(node, "name"));
            assets[element.Name] = element.Id;
        }

        var materials = new Dictionary<string, ElementId>();
        foreach (var node in Items(root, "materials"))
        {
            var material = document.Add(new Material { MaterialClass = node!["class"]?.GetValue<string>() ?? "" });
            material.InitName(Str(node, "name"));
            material.Init(ParseColor(Str(node, "color")), node["transparency"]?.GetValue<int>() ?? 0,
                          node["appearance"] is { } a ? assets[a.GetValue<string>()] : ElementId.InvalidElementId);
            materials[material.Name] = material.Id;
        }

        foreach (var node in Items(root, "elements").Concat(Items(root, "lights")))
        {
            var isLight = node!["intensity"] != null;
            Element element = node["point"] != null ? new FamilyInstance() : new Element();
            document.Add(element);
            element.InitName(Str(node, "name"));
            element.Category = new Category(Enum.Parse<BuiltInCategory>(node["category"]?.GetValue<string>() ?? (isLight ? "OST_LightingFixtures" : "OST_GenericModel")));
            if (node["point"] is { } point)
            {
                element.Location = new LocationPoint(Xyz(point), Deg(node["rotation"]));
            }
            foreach (var mesh in Items(node, "meshes"))
            {
                element.Meshes.Add(ReadMesh(mesh!, materials));
            }
            if (isLight)
            {
                ((FamilyInstance)element).LightType = new LightType
                {
                    Intensity = node["intensity"]!.GetValue<double>(),
                    InitialColor = ParseColor(node["color"]?.GetValue<string>() ?? "#ffffff"),
                    Distribution = Enum.Parse<LightDistributionStyle>(node["distribution"]?.GetValue<string>() ?? "Spherical"),
                    Shape = Enum.Parse<LightShapeStyle>(node["shape"]?.GetValue<string>() ?? "Point"),
                    EmitLength = node["length"]?.GetValue<double>() ?? 0,
                    EmitWidth = node["width"]?.GetValue<double>() ?? 0,
                    SpotBeamAngle = Deg(node["beamAngle"]),
                    SpotFieldAngle = Deg(node["fieldAngle"]),
                    PhotometricWebFile = node["ies"]?.GetValue<string>() ?? "",
                };
            }
        }

        SunAndShadowSettings? sun = null;
        if (root["sun"] is { } sunNode)
        {
            sun = document.Add(new SunAndShadowSettings());
            sun.InitName("Sun Settings");
            sun.Init(Deg(sunNode["azimuth"]), Deg(sunNode["altitude"]));
        }

        foreach (var node in Items(root, "views"))
        {
            var type = Enum.Parse<ViewType>(node!["type"]?.GetValue<string>() ?? "ThreeD");
            View view = type == ViewType.ThreeD ? new View3D { IsPerspective = node["perspective"]?.GetValue<bool>() ?? false } : new View();
            document.Add(view);
            view.InitName(Str(node, "name"));
            view.ViewType = type;
            view.SunAndShadowSettings = sun;
            if (view is View3D view3D)
            {
                var forward = Xyz(node["forward"]!).Normalize();
                var up = Xyz(node["up"] ?? new JsonArray(0, 0, 1));
                up = (up - forward * up.DotProduct(forward)).Normalize();
                view3D.InitOrientation(new ViewOrientation3D(Xyz(node["eye"]!), up, forward));
                if (node["cropBox"] is { } crop)
                {
                    view3D.CropBox = new BoundingBoxXYZ { Min = Xyz(crop["min"]!), Max = Xyz(crop["max"]!) };
                }
            }
            if (node["active"]?.GetValue<bool>() == true || document.ActiveView == null)
            {
                document.ActiveView = view;
            }
        }

        return document;
    }

    private static Asset ReadAsset(JsonNode node)
    {
        var asset = new Asset(node["schema"]?.GetValue<string>() ?? "Generic");
        foreach (var (name, value) in node["properties"]?.AsObject() ?? new JsonObject())
        {
            asset.Add(ReadProperty(name, value!));
        }
        return asset;
    }

    private static AssetProperty ReadProperty(string name, JsonNode value)
    {
        if (value is JsonObject obj)
        {
            var property = ReadProperty(name, obj["value"]!);
            if (obj["bitmap"] is { } bitmap)
            {
                var scale = obj["scale"]?.AsArray();
                var connected = new Asset("UnifiedBitmapSchema");
                connected.Add(new AssetPropertyString("unifiedbitmap_Bitmap", bitmap.GetValue<string>()));
                connected.Add(new AssetPropertyDouble("texture_RealWorldScaleX", scale?[0]?.GetValue<double>() ?? 1));
                connected.Add(new AssetPropertyDouble("texture_RealWorldScaleY", scale?[1]?.GetValue<double>() ?? 1));
                property.AddConnectedAsset(connected);
            }
            return property;
        }
        if (value is JsonArray array)
        {
            return new AssetPropertyDoubleArray4d(name, array.Select(v => v!.GetValue<double>()).ToArray());
        }
        return value.GetValueKind() switch
        {
            System.Text.Json.JsonValueKind.String => new AssetPropertyString(name, value.GetValue<string>()),
            System.Text.Json.JsonValueKind.True or System.Text.Json.JsonValueKind.False => new AssetPropertyBoolean(name, value.GetValue<bool>()),
            _ when value.ToJsonString().Contains('.') => new AssetPropertyDouble(name, value.GetValue<double>()),
            _ => new AssetPropertyInteger(name, value.GetValue<int>()),
        };
    }

    private static Mesh ReadMesh(JsonNode node, Dictionary<string, ElementId> materials)
    {
        var material = node["material"] is { } m ? materials[m.GetValue<string>()] : ElementId.InvalidElementId;
        if (node["box"] is JsonArray box)
        {
            XYZ a = Xyz(box[0]!), b = Xyz(box[1]!);
            var vertices = new List<XYZ>();
            for (var i = 0; i < 8; i++)
            {
                vertices.Add(new XYZ((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z));
            }
            // two outward-facing triangles per side: -Z, +Z, -Y, +Y, -X, +X
            int[] indices = [0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5];
            return new Mesh(vertices, indices, material);
        }
        return new Mesh(node["vertices"]!.AsArray().Select(v => Xyz(v!)).ToList(),
                        node["triangles"]!.AsArray().SelectMany(t => t!.AsArray().Select(i => i!.GetValue<int>())).ToArray(), material);
    }

    private static IEnumerable<JsonNode?> Items(JsonNode node, string name) => node[name]?.AsArray() ?? new JsonArray();
    private static string Str(JsonNode node, string name) => node[name]?.GetValue<string>() ?? "";
    private static double Deg(JsonNode? node) => (node?.GetValue<double>() ?? 0) * Math.PI / 180;
    private static XYZ Xyz(JsonNode node) => new(node[0]!.GetValue<double>(), node[1]!.GetValue<double>(), node[2]!.GetValue<double>());

    /// <summary>Parses "#rrggbb".</summary>
    internal static Color ParseColor(string hex)
    {
        var rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
        return new Color((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    }
}
