/*
 * Base type for items attached to a scene node; NodeMarker.Instance provides one shared marker.
 */
namespace ElraLor.LiveSync.PluginBase.Model;

public abstract class SceneContent
{
    protected SceneContent()
    {
    }
}

public class NodeMarker : SceneContent
{
    public static NodeMarker Instance { get; } = new();

    public NodeMarker()
    {
    }
}
