/*
 * Counts vertices in a scene tree by recursing into every child node and adding the point count of
 * each mesh instance's geometry, so shared geometry counts once per instance.
 */
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.Export;

public class SceneStatistics
{
  public static int CountVertices(SceneNode node)
  {
    var count = 0;
    foreach (var child in node.Children.Values)
    {
      count += CountVertices(child);
    }
    foreach (var content in node.Content)
    {
      if (content is MeshInstance inst)
        count += inst.Geometry.Points.Length;
    }
    return count;
  }
}
