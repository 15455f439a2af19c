/*
 * Extends texture data with a required normal strength and optional height-map settings.
 */
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public partial class NormalTextureData : TextureData
{
}
