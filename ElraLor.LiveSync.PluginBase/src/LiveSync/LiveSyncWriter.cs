/*
 * Turns the plugin's scene model into LiveSync assets: triangle and line meshes, lights, cameras,
 * the sun environment, materials and textures. Except WriteMaterial, which fills an asset the
 * caller passes in, each public Write method creates a new asset with the type's Create and copies
 * fields over, turning doubles into floats and radians into degrees. WriteMaterial sets or removes
 * each property through private Write overloads and hands every texture to a caller-supplied
 * function, which can be WriteTexture.
 */
using System.Numerics;
using ElraLor.Abstractions.Files;
using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Model;
using LiveSyncNET;
using Microsoft.Extensions.Logging;

namespace ElraLor.LiveSync.PluginBase.LiveSync
{
  public static partial class LiveSyncWriter
  {
    /// <summary>
    /// Sizes the asset by index count and point count, then copies indices and the position, normal
    /// and UV channels from element 0; each channel is written with its own array length.
    /// </summary>
    public static MeshAsset WriteTriangleMesh(MeshGeometry mesh)
    {
      var msh = MeshAsset.Create((uint)mesh.Indices.Length, (uint)mesh.Points.Length);
      msh.GetIndicesPtr().WriteArray(0, mesh.Indices, 0, mesh.Indices.Length);
      msh.GetVerticesPtr(VertexSemantic.Position).WriteArray(0, mesh.Points, 0, mesh.Points.Length);
      msh.GetVerticesPtr(VertexSemantic.Normal).WriteArray(0, mesh.Normals, 0, mesh.Normals.Length);
      msh.GetVerticesPtr(VertexSemantic.UV).WriteArray(0, mesh.UVs, 0, mesh.UVs.Length);
      return msh;
    }

    /// <summary>
    /// Only the first indexCount entries of edgeIndices are used, so the array may be longer than
    /// the data; the asset carries positions only and reads its indices as line primitives.
    /// </summary>
    public static MeshAsset WriteEdgeMesh(MeshGeometry mesh, int[] edgeIndices, int indexCount)
    {
      var msh = MeshAsset.Create((ulong)indexCount, (uint)mesh.Points.Length, vertexSemantic: VertexSemantic.Position, polygonSize: PolygonSize.Line);
      msh.GetIndicesPtr().WriteArray(0, edgeIndices, 0, indexCount);
      msh.GetVerticesPtr(VertexSemantic.Position).WriteArray(0, mesh.Points, 0, mesh.Points.Length);
      return msh;
    }

    public static LightAsset WriteLight(LightData light, Matrix4x4 transform, string persistentId)
    {
      var element = LightAsset.Create();
      element.Color = light.Color;
      element.Brightness = (float)light.Brightness;
      element.Falloff = (float)light.Falloff;

      // Hemisphere becomes a 170° spot, an IES profile a fixed 30°/45° spot that carries the IES
      // data, and a spot converts its radian angles, so π/6 gives 30°; any other distribution
      // throws.
      switch (light.Distribution)
      {
        case LightDistribution.Hemisphere:
          element.Distribution = LightAsset.DistributionSpot;
          element.InnerAngleDeg = 170;
          element.OuterAngleDeg = 170;
          break;
        case LightDistribution.IesProfile ies:
          element.Distribution = LightAsset.DistributionSpot;
          element.InnerAngleDeg = 30;
          element.OuterAngleDeg = 45;
          element.IesData = ies.IesData;
          break;
        case LightDistribution.Sphere:
          element.Distribution = LightAsset.DistributionSphere;
          break;
        case LightDistribution.Spot spot:
          element.Distribution = LightAsset.DistributionSpot;
          element.InnerAngleDeg = (float)(spot.InnerAngle / Math.PI * 180);
          element.OuterAngleDeg = (float)(spot.OuterAngle / Math.PI * 180);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      // Must follow the distribution switch: line and rectangle emitters replace the distribution
      // with a sphere, leaving any spot angles set above in place. A circle is sent as a point,
      // and a line emitter's length goes in X only.
      switch (light.Emitter)
      {
        case LightEmitter.Circle:
          element.Emitter = LightAsset.EmitterPoint;
          break;
        case LightEmitter.Line emitter:
          element.Emitter = LightAsset.EmitterLine;
          element.EmitterDimensions = new Vector3((float)emitter.Length, 0, 0);
          element.Distribution = LightAsset.DistributionSphere;
          break;
        case LightEmitter.Point:
          element.Emitter = LightAsset.EmitterPoint;
          break;
        case LightEmitter.Rectangle emitter:
          element.Emitter = LightAsset.EmitterRect;
          element.EmitterDimensions = new Vector3((float)emitter.Length, (float)emitter.Width, 0);
          element.Distribution = LightAsset.DistributionSphere;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      element.GlobalMatrix = transform;
      // do not overwrite existing item names
      if (!string.IsNullOrEmpty(light.Name))
        element.Name = light.Name;

      element.PersistentId = persistentId;

      return element;
    }

    /// <summary>
    /// Position, direction and up are copied for every camera, but only perspective and orthogonal
    /// cameras get a type and lens values; any other camera keeps the asset's defaults for those.
    /// </summary>
    public static CameraAsset WriteCamera(Camera camera)
    {
      var element = CameraAsset.Create();
      element.Position = camera.Position;
      element.Direction = camera.Direction;
      element.Up = camera.Up;

      if (camera is PerspectiveCamera perspective)
      {
        element.Type = perspective.IsTwoPoint ? CameraType.Perspective2 : CameraType.Perspective;
        // Missing values fall back to a 45° field of view and zero near and far distances.
        element.FovDeg = (float)(perspective.VerticalFieldOfViewDeg ?? 45);
        element.NearZ = (float)(perspective.NearClippingDistance ?? 0);
        element.FarZ = (float)(perspective.FarClippingDistance ?? 0);
        if (perspective.ViewportSize is { } viewportSize)
        {
          element.Width = viewportSize.X;
          element.Height = viewportSize.Y;
        }

        if (perspective.ImageOffset is { } imageOffset)
          element.Center2d = new Vector3(imageOffset, 0);

        if (perspective.ImageZoom is { } imageZoom)
          element.Zoom2d = new Vector3((float)imageZoom, 0, 0);

        element.ComputeLookAt();
      }
      else
      {
        if (camera is OrthogonalCamera orthogonal)
        {
          element.Type = CameraType.Orthogonal;
          // Without an explicit size the view is 400 by 600, and the clipping range is fixed at 0
          // to 1500.
          var size = orthogonal.OrthogonalSize ?? new Vector2(400, 600);
          element.Width = size.X;
          element.Height = size.Y;
          element.NearZ = 0;
          element.FarZ = 1500;
        }
      }
      return element;
    }

    public static EnvironmentAsset WriteSun(SunPosition sun)
    {
      var env = EnvironmentAsset.Create();
      // Strengths are fixed for every sun; a sun of any other type returns an environment with
      // only these two set.
      env.SunStrength = 80;
      env.ShadowStrength = 45;
      if (sun is ExplicitSunPosition explicitSun)
      {
        var sinAltitude = Math.Sin(explicitSun.Altitude);
        var cosAltitude = Math.Cos(explicitSun.Altitude);
        var sinAzimuth = Math.Sin(explicitSun.Azimuth);
        var cosAzimuth = Math.Cos(explicitSun.Azimuth);
        // Spherical to Cartesian with Z up: x = sin(azimuth)·cos(altitude), y =
        // cos(azimuth)·cos(altitude), z = sin(altitude). Altitude π/2 gives (0, 0, 1); altitude 0
        // with azimuth 0 gives (0, 1, 0).
        env.SunDirection = new Vector3((float)(sinAzimuth * cosAltitude), (float)(cosAzimuth * cosAltitude), (float)sinAltitude);
      }
      else if (sun is DateTimeSunPosition dateTimeSun)
      {
        if (!string.IsNullOrEmpty(dateTimeSun.LocationName))
          env.Location = dateTimeSun.LocationName;

        env.Latitude = dateTimeSun.Latitude / Math.PI * 180.0;
        env.Longitude = dateTimeSun.Longitude / Math.PI * 180.0;
        env.NorthAngle = dateTimeSun.NorthAngle / Math.PI * 180.0;
        // Offset.Hours keeps whole hours only, so a +05:30 offset yields 5; the stored time is
        // then UTC plus 5 hours, the time zone is 5, and daylight saving is always off.
        var offsetHours = dateTimeSun.Time.Offset.Hours;
        var dateTime = (dateTimeSun.Time.UtcDateTime + TimeSpan.FromHours(offsetHours));
        env.Date = dateTime;
        env.Time = new EnvironmentTimeInfo
        {
          time = dateTime,
          dst = false,
          timezone = offsetHours
        };
      }

      return env;
    }

    public static void WriteMaterial(MaterialAsset asset, MaterialData data, bool useFullName, Func<TextureImageDeclaration, TextureAsset> textureWriter, IFileProvider fileProvider, ILogger logger)
    {
      // FullName is used only when useFullName is set and it is non-null, otherwise Name; with
      // neither, the method throws before any property is written.
      asset.Name = (useFullName ? data.FullName : null) ?? data.Name ?? throw new ArgumentException("Cannot write material without a name", nameof(data));
      Write(asset, MaterialAsset.Description, data.Description);
      // Keywords are joined with a comma and space; an empty list gives an empty string, which is
      // set rather than removed.
      Write(asset, MaterialAsset.Keyword, string.Join(", ", data.Keywords));

      var appearance = data.Appearance;
      Write(asset, MaterialAsset.Type, appearance.SurfaceType ?? MaterialAsset.TypeUnknown);
      var color = appearance.AlbedoColor;
      var albedo = appearance.AlbedoMap;
      // An albedo map whose source fails validation is dropped; if no albedo colour was given it
      // becomes white, so the colour property is set rather than removed.
      if (albedo != null && !IsTextureSourceValid(albedo.Image.Source, fileProvider, logger))
      {
        albedo = null;
        color ??= Vector3.One;
      }
      Write(asset, MaterialAsset.AlbedoColor, color);
      Write(asset, MaterialAsset.AlbedoMap, albedo, textureWriter);
      Write(asset, MaterialAsset.Alpha, appearance.Alpha);
      Write(asset, MaterialAsset.AlphaMap, appearance.AlphaMap, textureWriter);
      Write(asset, MaterialAsset.Bump, appearance.Bump);
      Write(asset, MaterialAsset.NormalMap, appearance.NormalMap, textureWriter);
      Write(asset, MaterialAsset.Emissivity, appearance.Emissiveness);
      Write(asset, MaterialAsset.EmissiveColor, appearance.EmissiveColor);
      Write(asset, MaterialAsset.EmissiveMap, appearance.EmissiveMap, textureWriter);
      Write(asset, MaterialAsset.Roughness, appearance.Roughness);
      Write(asset, MaterialAsset.RoughnessMap, appearance.RoughnessMap, textureWriter);
      Write(asset, MaterialAsset.Reflectiveness, appearance.Reflectiveness);
      Write(asset, MaterialAsset.ReflectivityMap, appearance.ReflectivityMap, textureWriter);
      Write(asset, MaterialAsset.Metalness, appearance.Metalness);
      Write(asset, MaterialAsset.MetalnessMap, appearance.MetalnessMap, textureWriter);
      Write(asset, MaterialAsset.Displacement, appearance.Displacement);
      Write(asset, MaterialAsset.DisplacementMap, appearance.DisplacementMap, textureWriter);
    }

    /// <summary>
    /// Any exception from the validity check is logged and treated as invalid, so a broken texture
    /// source does not stop the material from being written.
    /// </summary>
    private static bool IsTextureSourceValid(TextureSource source, IFileProvider fileProvider, ILogger logger)
    {
      try
      {
        return source.IsValid(fileProvider);
      }
      catch (Exception ex)
      {
        logger.LogError(ex, $"invalid albedo texture source: {source}");
        return false;
      }
    }

    /// <summary>
    /// Each overload removes the property when the value is null, so a value left on the asset by
    /// an earlier write is cleared instead of kept.
    /// </summary>
    private static void Write(MaterialAsset asset, string property, string? value)
    {
      if (value == null)
      {
        asset.RemoveProperty(property);
      }
      else
      {
        asset.SetProperty(property, value);
      }
    }

    private static void Write(MaterialAsset asset, string property, double? value)
    {
      if (value == null)
      {
        asset.RemoveProperty(property);
      }
      else
      {
        asset.SetProperty(property, (float)value.Value);
      }
    }

    private static void Write(MaterialAsset asset, string property, Vector3? value)
    {
      if (value == null)
      {
        asset.RemoveProperty(property);
      }
      else
      {
        asset.SetPropertyColor(property, value.Value.X, value.Value.Y, value.Value.Z);
      }
    }

    /// <summary>
    /// A null declaration clears the slot; otherwise textureWriter is called once for this slot, so
    /// an image shared by several slots is passed to it once per slot.
    /// </summary>
    private static void Write(MaterialAsset asset, string texture, TextureDeclaration? value, Func<TextureImageDeclaration, TextureAsset> textureWriter)
    {
      if (value == null)
      {
        asset.ClearTexture(texture);
      }
      else
      {
        var tex = textureWriter(value.Image);
        asset.SetTexture(texture, tex);
      }
    }

    /// <summary>
    /// Order matters: pre-normal-map processors see the uploaded image with its alpha channel,
    /// while normal conversion and post-processors see the opaque result.
    /// </summary>
    public static TextureAsset WriteTexture(TextureImageDeclaration request)
    {
      var asset = TextureAsset.Create();
      request.Source.UploadToAsset(asset);

      foreach (var proc in request.ProcessBeforeNormalMap)
        proc.ApplyTo(asset);

      // force opaque after uploading/loading
      ImageProcessor.RemoveAlphaChannel(asset);

      if (request.ConvertToNormalMap)
        ConvertToNormalMap(request, asset);

      foreach (var proc in request.ProcessAfterNormalMap)
        proc.ApplyTo(asset);

      return asset;
    }

    private static void ConvertToNormalMap(TextureImageDeclaration request, TextureAsset asset)
    {
      // Scale is texture size times relative height divided by 8; a 1024 by 512 texture with
      // RelativeHeight 0.5 gives 64 and 32. Without a relative height both scales are 1, and
      // either way the asset is converted in place.
      if (request.RelativeHeight != null)
      {
        var size = GetTextureSize(asset);
        var scale = size * request.RelativeHeight.Value * 0.125f;
        asset.ConvertFromHeightMapToNormalMap(asset, Overwrite: true, scale.X, scale.Y);
      }
      else
      {
        asset.ConvertFromHeightMapToNormalMap(asset, Overwrite: true, 1, 1);
      }


      static unsafe Vector2 GetTextureSize(TextureAsset tex)
      {
        ulong byteCount = 0;
        uint sizeX = 0;
        uint sizeY = 0;
        tex.GetArgbPtr(ref byteCount, ref sizeX, ref sizeY);
        return new Vector2(sizeX, sizeY);
      }
    }
  }
}
