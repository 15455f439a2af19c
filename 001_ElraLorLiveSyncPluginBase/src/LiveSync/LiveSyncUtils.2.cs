using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LiveSyncNET;
using Windows.Win32;
using ElraLor.LiveSync.PluginBase.Model;
using ElraLor.LiveSync.PluginBase.Export;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.Abstractions.Files;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
    public class LiveSyncUtils
    {
        [SupportedOSPlatform("windows5.0")]
        public static ulong HashString(string str)
        {
            // stackalloc keeps the hash buffer off the heap; its length of one sets the output
            // size to 8 bytes.
            Span<ulong> hash = stackalloc ulong[1];
            // The key is the string's UTF-16 code units reinterpreted as bytes, not UTF-8, so
            // equal text in another encoding hashes differently.
            var keyUtf8 = MemoryMarshal.AsBytes(str.AsSpan());
            // The 8-byte span tells HashData how many output bytes to fill, so the result fits
            // exactly one ulong.
            var hashBytes = MemoryMarshal.AsBytes(hash);
            PInvoke.HashData(keyUtf8, hashBytes).ThrowOnFailure();
            return hash[0];
        }
    }

    public static class LiveSyncWriter
    {
        public static MeshAsset WriteTriangleMesh(MeshGeometry mesh)
        {
            // Counts are cast to uint; the arrays are copied whole, so Normals and UVs must hold
            // one entry per point or the writes overrun or fall short.
            var asset = MeshAsset.Create((uint)mesh.Indices.Length, (uint)mesh.Points.Length);
            asset.GetIndicesPtr().WriteArray(0, mesh.Indices, 0, mesh.Indices.Length);
            asset.GetVerticesPtr(VertexSemantic.Vertex).WriteArray(0, mesh.Points, 0, mesh.Points.Length);
            asset.GetVerticesPtr(VertexSemantic.Normal).WriteArray(0, mesh.Normals, 0, mesh.Normals.Length);
            asset.GetVerticesPtr(VertexSemantic.Texture).WriteArray(0, mesh.UVs, 0, mesh.UVs.Length);
            return asset;
        }

        public static MeshAsset WriteEdgeMesh(MeshGeometry mesh, int[] edgeIndices, int indexCount)
        {
            // Only vertex positions are written, and each edge takes two indices (P2), so
            // indexCount should be even and at most edgeIndices.Length.
            var asset = MeshAsset.Create((ulong)indexCount, (uint)mesh.Points.Length, VertexSemantic.Vertex, PolygonSize.P2);
            asset.GetIndicesPtr().WriteArray(0, edgeIndices, 0, indexCount);
            asset.GetVerticesPtr(VertexSemantic.Vertex).WriteArray(0, mesh.Points, 0, mesh.Points.Length);
            return asset;
        }

        public static LightAsset WriteLight(LightData light, Matrix4x4 transform, string persistentId)
        {
            var asset = LightAsset.Create();
            asset.Color = light.Color;
            asset.Brightness = (float)light.Brightness;
            asset.Falloff = (float)light.Falloff;
            
            // Hemisphere and IES lights have no cone of their own, so fixed spot angles are used:
            // 170 degrees for a near half-space, 30/45 degrees for IES.
            switch (light.Distribution)
            {
                case LightDistribution.Hemisphere:
                    asset.Distribution = LightAsset.DistributionSpot;
                    asset.InnerAngleDeg = 170;
                    asset.OuterAngleDeg = 170;
                    break;
                case LightDistribution.IesProfile ies:
                    asset.Distribution = LightAsset.DistributionSpot;
                    asset.InnerAngleDeg = 30;
                    asset.OuterAngleDeg = 45;
                    asset.IesData = ies.IesData;
                    break;
                case LightDistribution.Sphere:
                    asset.Distribution = LightAsset.DistributionSphere;
                    break;
                case LightDistribution.Spot spot:
                    asset.Distribution = LightAsset.DistributionSpot;
                    // Spot angles arrive in radians; for example PI/4 becomes 45 degrees.
                    asset.InnerAngleDeg = (float)(spot.InnerAngle / Math.PI * 180);
                    asset.OuterAngleDeg = (float)(spot.OuterAngle / Math.PI * 180);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // This switch runs after the distribution switch, so line and rectangle emitters
            // always end as sphere distribution, overriding any spot set above.
            switch (light.Emitter)
            {
                case LightEmitter.Circle:
                    asset.Emitter = LightAsset.EmitterPoint;
                    break;
                case LightEmitter.Line l:
                    asset.Emitter = LightAsset.EmitterLine;
                    asset.EmitterDimensions = new Vector3((float)l.Length, 0, 0);
                    asset.Distribution = LightAsset.DistributionSphere;
                    break;
                case LightEmitter.Point:
                    asset.Emitter = LightAsset.EmitterPoint;
                    break;
                case LightEmitter.Rectangle r:
                    asset.Emitter = LightAsset.EmitterRect;
                    asset.EmitterDimensions = new Vector3((float)r.Length, (float)r.Width, 0);
                    asset.Distribution = LightAsset.DistributionSphere;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            asset.GlobalMatrix = transform;
            // An empty or null name leaves the asset's own default name in place.
            if (!string.IsNullOrEmpty(light.Name))
                asset.Name = light.Name;

            asset.PersistentId = persistentId;
            
            return asset;
        }

        public static CameraAsset WriteCamera(Camera camera)
        {
            var asset = CameraAsset.Create();
            asset.Position = camera.Position;
            asset.Direction = camera.Direction;
            asset.Up = camera.Up;

            // Camera types other than these two keep only position, direction and up.
            switch (camera)
            {
                case PerspectiveCamera p:
                    asset.Type = CameraType.PERSPECTIVE;
                    // Missing values fall back to a 45 degree vertical field of view and zero clip
                    // distances.
                    asset.FovDeg = (float)(p.VerticalFieldOfViewDeg ?? 45);
                    asset.NearZ = (float)(p.NearClippingDistance ?? 0);
                    asset.FarZ = (float)(p.FarClippingDistance ?? 0);
                    // ComputeLookAt runs after position, direction and up are set, since it
                    // derives from them.
                    asset.ComputeLookAt();
                    break;
                case OrthogonalCamera o:
                    asset.Type = CameraType.ORTHOGRAPHIC;
                    // Without a stored size the view is 400 by 600 with a fixed 0 to 1500 depth
                    // range.
                    var view = o.OrthogonalSize ?? new Vector2(400, 600);
                    asset.Width = view.X;
                    asset.Height = view.Y;
                    asset.NearZ = 0;
                    asset.FarZ = 1500;
                    break;
            }
            
            return asset;
        }

        public static EnvironmentAsset WriteSun(SunPosition sun)
        {
            var asset = EnvironmentAsset.Create();
            asset.SunStrength = 80;
            asset.ShadowStrength = 45;
            switch (sun)
            {
                case ExplicitSunPosition e:
                {
                    // Altitude and azimuth are in radians; azimuth 0 points along +Y, PI/2 along
                    // +X, and Z is up. Altitude PI/2 gives (0, 0, 1).
                    var elevation = Math.Sin(e.Altitude);
                    var horizontal = Math.Cos(e.Altitude);
                    var x = Math.Sin(e.Azimuth);
                    var y = Math.Cos(e.Azimuth);
                    asset.SunDirection = new Vector3(
                        (float) (x * horizontal),
                        (float) (y * horizontal),
                        (float) elevation);
                    break;
                }
                case DateTimeSunPosition d:
                {
                    if (!string.IsNullOrEmpty(d.LocationName))
                        asset.Location = d.LocationName;
                    asset.Latitude = d.Latitude / Math.PI * 180;
                    asset.Longitude = d.Longitude / Math.PI * 180;
                    asset.NorthAngle = d.NorthAngle / Math.PI * 180;

                    // Only whole offset hours are kept, so a +5:30 offset becomes timezone 5 and
                    // local time is shifted by 5 hours.
                    var timezone = d.Time.Offset.Hours;
                    // The UTC instant plus the whole-hour offset gives local wall-clock time;
                    // daylight saving is never flagged.
                    var time = d.Time.UtcDateTime + TimeSpan.FromHours(timezone);
                    asset.Date = time;
                    asset.Time = new EnvironmentTimeInfo
                    {
                        time = time,
                        dst = false,
                        timezone = timezone
                    };
                    break;
                }
            }
            return asset;
        }

        public static void WriteMaterial(
            MaterialAsset asset, 
            MaterialData data, 
            bool useFullName, 
            Func<TextureImageDeclaration, TextureAsset> textureWriter, 
            IFileProvider fileProvider,
            ILogger logger)
        {
            // The full name is used only when requested and present; otherwise the short name, and
            // with neither the material cannot be written.
            asset.Name = (useFullName ? data.FullName : null)
                ?? data.Name
                ?? throw new ArgumentException("Cannot write material without a name", nameof(data));

            Write(asset, MaterialAsset.Description, data.Description);
            // Keywords must be non-null; an empty list writes an empty string rather than removing
            // the property.
            Write(asset, MaterialAsset.Keyword, string.Join(", ", data.Keywords));

            var mat = data.Appearance;
            Write(asset, MaterialAsset.Type, mat.SurfaceType ?? MaterialAsset.TypeUnknown);

            var color = mat.AlbedoColor;
            var map = mat.AlbedoMap;
            // An albedo map whose file is missing, has no path, or cannot be checked is dropped,
            // and a missing colour becomes white so the surface does not turn out uncoloured.
            if (map != null)
            {
                var path = map.Image.Path;
                try
                {
                    if (string.IsNullOrEmpty(path) || !fileProvider.GetFileInfo(path).Exists)
                    {
                        map = null;
                        color ??= Vector3.One;
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "invalid albedo path: " + path);
                    map = null;
                    color ??= Vector3.One;
                }
            }
            Write(asset, MaterialAsset.AlbedoColor, color);
            // Uses the possibly cleared map; only the albedo map is checked for existence, the
            // other maps go to the texture writer as they are.
            Write(asset, MaterialAsset.AlbedoMap, map, textureWriter);
            Write(asset, MaterialAsset.Alpha, mat.Alpha);
            Write(asset, MaterialAsset.AlphaMap, mat.AlphaMap, textureWriter);
            Write(asset, MaterialAsset.Bump, mat.Bump);
            Write(asset, MaterialAsset.NormalMap, mat.NormalMap, textureWriter);
            Write(asset, MaterialAsset.Emissivity, mat.Emissiveness);
            Write(asset, MaterialAsset.EmissiveColor, mat.EmissiveColor);
            Write(asset, MaterialAsset.EmissiveMap, mat.EmissiveMap, textureWriter);
            Write(asset, MaterialAsset.Roughness, mat.Roughness);
            Write(asset, MaterialAsset.RoughnessMap, mat.RoughnessMap, textureWriter);
            Write(asset, MaterialAsset.Reflectiveness, mat.Reflectiveness);
            Write(asset, MaterialAsset.ReflectivityMap, mat.ReflectivityMap, textureWriter);
            Write(asset, MaterialAsset.Metalness, mat.Metalness);
            Write(asset, MaterialAsset.MetalnessMap, mat.MetalnessMap, textureWriter);
            Write(asset, MaterialAsset.Displacement, mat.Displacement);
            Write(asset, MaterialAsset.DisplacementMap, mat.DisplacementMap, textureWriter);
        }

        /// <summary>
        /// Null values remove the property so stale values from an earlier write of the same asset
        /// do not remain.
        /// </summary>
        private static void Write(MaterialAsset asset, string property, string value)
        {
            if (value == null)
                asset.RemoveProperty(property);
            else
                asset.SetProperty(property, value);
        }

        private static void Write(MaterialAsset asset, string property, double? value)
        {
            if (value == null)
                asset.RemoveProperty(property);
            else
                asset.SetProperty(property, (float)value.Value);
        }
        
        private static void Write(MaterialAsset asset, string property, Vector3? value)
        {
            if (value == null)
                asset.RemoveProperty(property);
            else 
                asset.SetPropertyColor(property, value.Value.X, value.Value.Y, value.Value.Z);
        }

        private static void Write(
            MaterialAsset asset, 
            string texture, 
            TextureDeclaration value,
            Func<TextureImageDeclaration, TextureAsset> textureWriter)
        {
            if (value == null)
                asset.ClearTexture(texture);
            else
            {
                var texAsset = textureWriter(value.Image);
                asset.SetTexture(texture, texAsset);
            }
        }

        public static TextureAsset WriteTexture(TextureImageDeclaration request)
        {
            var asset = TextureAsset.Create();
            asset.Load(request.Path);
            // ARGB data must exist before the processors, alpha removal and normal-map conversion,
            // which work on it.
            asset.GenerateArgbData();
            foreach (var proc in request.ProcessBeforeNormalMap)
                proc.ApplyTo(asset);

            ImageProcessor.RemoveAlphaChannel(asset);

            if (request.ConvertToNormalMap)
            {
                if (request.RelativeHeight != null)
                {
                    // Conversion strength scales with image size: a 1024 by 512 map at relative
                    // height 1 gives 128 by 64.
                    var size = GetDimensions(asset) * request.RelativeHeight.Value * 0.125f;
                    asset.ConvertFromHeightMapToNormalMap(asset, true, size.X, size.Y);
                }
                else
                {
                    // With no relative height, a unit strength is used on both axes.
                    asset.ConvertFromHeightMapToNormalMap(asset, true, 1, 1);
                }
            }

            return asset;
        }

        /// <summary>
        /// Only width and height from GetArgbPtr are used; the data pointer is discarded.
        /// </summary>
        internal static unsafe Vector2 GetDimensions(TextureAsset tex)
        {
            var argbData = 0ul;
            uint width = 0, height = 0;
            tex.GetArgbPtr(ref argbData, ref width, ref height);
            return new Vector2(width, height);
        }
    }
}
