/*
 * Holds a mesh's points, normals, UVs and indices, plus a double-sided flag.
 */
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Model;

public class MeshGeometry
{
	public required Vector3[] Points { get; init; }
	public required Vector3[] Normals { get; init; }
	public required Vector2[] UVs { get; init; }
	public required int[] Indices { get; init; }
	
	public bool IsDoubleSided { get; init; }
}
