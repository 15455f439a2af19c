/*
 * Wraps an appearance with a material's names, description and keywords; the appearance must be
 * given at creation and cannot be replaced afterwards.
 */
namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public partial class MaterialData
{
}
