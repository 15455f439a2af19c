namespace ElraLor.LiveSync.PluginBase.Model;

/// <summary>
/// Opaque scene node id
/// </summary>
public record struct SceneNodeId(object Id);
