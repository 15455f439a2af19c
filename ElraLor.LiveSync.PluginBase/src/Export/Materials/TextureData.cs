/*
 * Describes one texture file with its placement, a brightness that defaults to 1.0 and optional
 * inversion.
 */
namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public partial class TextureData
{
}
