/*
 * Counts vertices in a scene tree by recursing into every child node and adding the point count of
 * each mesh instance's geometry, so shared geometry counts once per instance.
 */
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.Export;

public partial class SceneStatistics
{
}
