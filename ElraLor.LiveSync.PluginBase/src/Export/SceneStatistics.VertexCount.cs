/*
 * Counts the points under a scene node by walking its child nodes recursively and adding the point
 * count of each mesh instance's geometry.
 */
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.Export
{
    public partial class SceneStatistics
    {
        public static int CountVertices(SceneNode node)
        {
            var sum = 0;
            foreach (var c in node.Children.Values)
            {
                sum += CountVertices(c);
            }
            foreach (var c in node.Content)
            {
                // Content that is not a MeshInstance adds nothing. A geometry used by several
                // instances is counted once per instance.
                if (c is MeshInstance m)
                {
                    sum += m.Geometry.Points.Length;
                }
            }
            return sum;
        }
    }
}
