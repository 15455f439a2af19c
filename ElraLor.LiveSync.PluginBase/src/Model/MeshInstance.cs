/*
 * Scene content that pairs a mesh geometry with its material id.
 */
namespace ElraLor.LiveSync.PluginBase.Model;

public class MeshInstance : SceneContent
{
	public required MeshGeometry Geometry { get; init; }
	public required SceneMaterialId MaterialId { get; init; }
}
