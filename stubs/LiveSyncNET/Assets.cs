// Stand-in for the renderer SDK (LiveSyncNET): the assets producers fill and hand to element writers.
using System.Globalization;
using System.Numerics;
using System.Runtime.InteropServices;
using StbImageSharp;

namespace LiveSyncNET;

[Flags]
public enum VertexSemantic
{
    Position = 1,
    Normal = 2,
    UV = 4
}

public enum PolygonSize
{
    Line = 2,
    Triangle = 3
}

public enum CameraType
{
    Perspective,
    Perspective2,
    Orthogonal
}

internal static class Text
{
    internal static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
    internal static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
    internal static string V(Vector3 v) => $"({F(v.X)}, {F(v.Y)}, {F(v.Z)})";
}

/// <summary>An array the SDK owns; WriteArray copies elements into it.</summary>
public sealed class NativeBuffer
{
    private readonly int _length;

    internal NativeBuffer(int length) => _length = length;

    internal Array? Data { get; private set; }

    public void WriteArray<T>(long offset, T[] source, int sourceIndex, int count)
    {
        Data ??= new T[_length];
        Array.Copy(source, sourceIndex, Data, offset, count);
    }
}

public sealed class MeshAsset
{
    private readonly NativeBuffer _indices;
    private readonly Dictionary<VertexSemantic, NativeBuffer> _vertices = new();
    private readonly PolygonSize _polygonSize;

    private MeshAsset(ulong indexCount, ulong vertexCount, VertexSemantic semantics, PolygonSize polygonSize)
    {
        _indices = new NativeBuffer(checked((int)indexCount));
        foreach (var semantic in Enum.GetValues<VertexSemantic>().Where(s => semantics.HasFlag(s)))
        {
            _vertices[semantic] = new NativeBuffer(checked((int)vertexCount));
        }
        _polygonSize = polygonSize;
        VertexCount = vertexCount;
        IndexCount = indexCount;
    }

    public ulong IndexCount { get; }
    public ulong VertexCount { get; }
    public MaterialAsset? Material { get; private set; }

    public static MeshAsset Create(ulong indexCount, ulong vertexCount,
        VertexSemantic vertexSemantic = VertexSemantic.Position | VertexSemantic.Normal | VertexSemantic.UV,
        PolygonSize polygonSize = PolygonSize.Triangle) => new(indexCount, vertexCount, vertexSemantic, polygonSize);

    public NativeBuffer GetIndicesPtr() => _indices;

    public NativeBuffer GetVerticesPtr(VertexSemantic semantic) => _vertices[semantic];

    public void SetMaterial(MaterialAsset material) => Material = material;

    internal string Describe()
    {
        var primitives = _polygonSize == PolygonSize.Line ? "lines" : "triangles";
        var text = $"{VertexCount} vertices, {IndexCount / (ulong)_polygonSize} {primitives}";
        if (_vertices[VertexSemantic.Position].Data is Vector3[] { Length: > 0 } points)
        {
            var min = points.Aggregate(Vector3.Min);
            var max = points.Aggregate(Vector3.Max);
            text += $", bounds {Text.V(min)}-{Text.V(max)}";
            // A renderer takes counter-clockwise triangles as front faces; these face away from their normals.
            if (_indices.Data is int[] i && _vertices.GetValueOrDefault(VertexSemantic.Normal)?.Data is Vector3[] n)
            {
                var inward = Enumerable.Range(0, i.Length / 3).Select(t => 3 * t).Count(c =>
                    Vector3.Dot(Vector3.Cross(points[i[c + 1]] - points[i[c]], points[i[c + 2]] - points[i[c]]), n[i[c]]) < 0);
                text += inward > 0 ? $", {inward} wound against their normals" : "";
            }
        }
        return text;
    }
}

public sealed class MaterialAsset
{
    public const string Description = "description";
    public const string Keyword = "keyword";
    public const string Type = "type";
    public const string TypeUnknown = "unknown";
    public const string AlbedoColor = "albedo_color";
    public const string AlbedoMap = "albedo_map";
    public const string Alpha = "alpha";
    public const string AlphaMap = "alpha_map";
    public const string Bump = "bump";
    public const string NormalMap = "normal_map";
    public const string Emissivity = "emissivity";
    public const string EmissiveColor = "emissive_color";
    public const string EmissiveMap = "emissive_map";
    public const string Roughness = "roughness";
    public const string RoughnessMap = "roughness_map";
    public const string Reflectiveness = "reflectiveness";
    public const string ReflectivityMap = "reflectivity_map";
    public const string Metalness = "metalness";
    public const string MetalnessMap = "metalness_map";
    public const string Displacement = "displacement";
    public const string DisplacementMap = "displacement_map";

    private readonly SortedDictionary<string, string> _properties = new();
    private readonly SortedDictionary<string, TextureAsset> _textures = new();

    public string Name { get; set; } = "";

    public static MaterialAsset Create() => new();

    public void SetProperty(string property, string value) => _properties[property] = value;
    public void SetProperty(string property, float value) => _properties[property] = Text.F(value);
    public void SetPropertyColor(string property, float r, float g, float b) => _properties[property] = Text.V(new Vector3(r, g, b));
    public void RemoveProperty(string property) => _properties.Remove(property);
    public void SetTexture(string texture, TextureAsset asset) => _textures[texture] = asset;
    public void ClearTexture(string texture) => _textures.Remove(texture);

    internal string Describe() => string.Join(", ",
        _properties.Where(p => p.Value != "").Select(p => $"{p.Key}={p.Value}")
            .Concat(_textures.Select(t => $"{t.Key}={t.Value.SourceName}")));
}

/// <summary>A texture image; its pixels, once generated, are held as ARGB (bytes B, G, R, A per pixel).</summary>
public sealed class TextureAsset : IDisposable
{
    private byte[]? _encoded;
    private byte[]? _argb;

    public uint Width { get; private set; }
    public uint Height { get; private set; }
    internal string SourceName { get; private set; } = "";

    public static TextureAsset Create() => new();

    public void Load(string path)
    {
        _encoded = File.ReadAllBytes(path);
        SourceName = Path.GetFileName(path);
    }

    public void Load(byte[] data)
    {
        _encoded = data;
        SourceName = $"memory image ({data.Length} bytes)";
    }

    /// <summary>Decodes the loaded image into ARGB pixels.</summary>
    public void GenerateArgbData()
    {
        var image = ImageResult.FromMemory(_encoded ?? throw new InvalidOperationException("no image loaded"), ColorComponents.RedGreenBlueAlpha);
        Width = (uint)image.Width;
        Height = (uint)image.Height;
        _argb = GC.AllocateArray<byte>(image.Data.Length, pinned: true);
        for (var i = 0; i < image.Data.Length; i += 4)
        {
            _argb[i] = image.Data[i + 2];
            _argb[i + 1] = image.Data[i + 1];
            _argb[i + 2] = image.Data[i];
            _argb[i + 3] = image.Data[i + 3];
        }
    }

    /// <summary>Gives the ARGB pixels and their byte count; null and 0 when none were generated.</summary>
    public unsafe byte* GetArgbPtr(ref ulong count, ref uint width, ref uint height)
    {
        count = (ulong)(_argb?.Length ?? 0);
        width = Width;
        height = Height;
        return _argb == null ? null : (byte*)Marshal.UnsafeAddrOfPinnedArrayElement(_argb, 0);
    }

    /// <summary>
    /// Reads the source's pixels as heights (their luminance) and writes the normal map into this asset
    /// (Overwrite) or leaves this asset unchanged; scaleX and scaleY scale the slopes.
    /// </summary>
    public void ConvertFromHeightMapToNormalMap(TextureAsset source, bool Overwrite, float scaleX, float scaleY)
    {
        if (source._argb == null || !Overwrite)
        {
            return;
        }
        int w = (int)source.Width, h = (int)source.Height;
        var height = new float[w * h];
        for (var i = 0; i < height.Length; i++)
        {
            height[i] = (0.2126f * source._argb[4 * i + 2] + 0.7152f * source._argb[4 * i + 1] + 0.0722f * source._argb[4 * i]) / 255f;
        }
        var result = GC.AllocateArray<byte>(w * h * 4, pinned: true);
        float H(int x, int y) => height[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
        for (var y = 0; y < h; y++)
        {
            for (var x = 0; x < w; x++)
            {
                var n = Vector3.Normalize(new Vector3((H(x - 1, y) - H(x + 1, y)) * scaleX / 2, (H(x, y - 1) - H(x, y + 1)) * scaleY / 2, 1));
                var i = 4 * (y * w + x);
                result[i + 2] = (byte)Math.Round((n.X + 1) * 127.5f);
                result[i + 1] = (byte)Math.Round((n.Y + 1) * 127.5f);
                result[i] = (byte)Math.Round((n.Z + 1) * 127.5f);
                result[i + 3] = 255;
            }
        }
        (_argb, Width, Height, SourceName) = (result, source.Width, source.Height, source.SourceName + " as normal map");
    }

    public void Dispose()
    {
        _argb = null;
        _encoded = null;
    }

    internal string Describe() => $"{SourceName} {Width}x{Height}";
}

public sealed class LightAsset
{
    public const string DistributionSpot = "spot";
    public const string DistributionSphere = "sphere";
    public const string EmitterPoint = "point";
    public const string EmitterLine = "line";
    public const string EmitterRect = "rectangle";

    public Vector3 Color { get; set; }
    public float Brightness { get; set; }
    public float Falloff { get; set; }
    public string Distribution { get; set; } = DistributionSphere;
    public float InnerAngleDeg { get; set; }
    public float OuterAngleDeg { get; set; }
    public string? IesData { get; set; }
    public string Emitter { get; set; } = EmitterPoint;
    public Vector3 EmitterDimensions { get; set; }
    public Matrix4x4 GlobalMatrix { get; set; } = Matrix4x4.Identity;
    public string Name { get; set; } = "Light";
    public string PersistentId { get; set; } = "";

    public static LightAsset Create() => new();

    internal string Describe()
    {
        var text = $"{Distribution} from {Emitter} emitter at {Text.V(GlobalMatrix.Translation)}, color {Text.V(Color)}, brightness {Text.F(Brightness)}, falloff {Text.F(Falloff)}";
        if (Distribution == DistributionSpot)
        {
            text += $", cone {Text.F(InnerAngleDeg)}/{Text.F(OuterAngleDeg)} deg";
        }
        if (Emitter != EmitterPoint)
        {
            text += $", size {Text.V(EmitterDimensions)}";
        }
        return text + (IesData != null ? ", IES profile" : "") + $", id {PersistentId}";
    }
}

public sealed class CameraAsset
{
    public string Name { get; set; } = "";
    public CameraType Type { get; set; }
    public Vector3 Position { get; set; }
    public Vector3 Direction { get; set; }
    public Vector3 Up { get; set; }
    public Vector3 LookAt { get; private set; }
    public float FovDeg { get; set; }
    public float NearZ { get; set; }
    public float FarZ { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
    public Vector3 Center2d { get; set; }
    public Vector3 Zoom2d { get; set; }

    public static CameraAsset Create() => new();

    /// <summary>The point one unit ahead of the camera along its direction.</summary>
    public void ComputeLookAt() => LookAt = Position + Vector3.Normalize(Direction);

    internal string Describe()
    {
        var lens = Type == CameraType.Orthogonal
            ? $"size {Text.F(Width)}x{Text.F(Height)}"
            : $"fov {Text.F(FovDeg)} deg, look at {Text.V(LookAt)}";
        return $"'{Name}' {Type} at {Text.V(Position)}, direction {Text.V(Direction)}, up {Text.V(Up)}, {lens}";
    }
}

public struct EnvironmentTimeInfo
{
    public DateTime time;
    public bool dst;
    public int timezone;
}

public sealed class EnvironmentAsset
{
    public float SunStrength { get; set; }
    public float ShadowStrength { get; set; }
    public Vector3? SunDirection { get; set; }
    public string? Location { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double NorthAngle { get; set; }
    public DateTime Date { get; set; }
    public EnvironmentTimeInfo Time { get; set; }

    public static EnvironmentAsset Create() => new();

    internal string Describe()
    {
        var sun = SunDirection is { } d
            ? $"sun direction {Text.V(d)} (azimuth {Text.F(Math.Atan2(d.X, d.Y) * 180 / Math.PI)} deg, altitude {Text.F(Math.Asin(Math.Clamp(d.Z, -1, 1)) * 180 / Math.PI)} deg)"
            : $"sun at {Location ?? "?"} lat {Text.F(Latitude)}, lon {Text.F(Longitude)}, north {Text.F(NorthAngle)} deg, {Time.time:yyyy-MM-dd HH:mm} (UTC{Time.timezone:+0;-0})";
        return $"{sun}, sun strength {Text.F(SunStrength)}, shadow strength {Text.F(ShadowStrength)}";
    }
}
