/*
 * A node in the scene tree, with its own transform, category, content list, and children keyed by
 * id.
 */
using System.Collections.Generic;
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Model;

public class SceneNode
{
    /// <summary>
    /// Is used to identify node during updates
    /// </summary>
    public required SceneNodeId Id { get; init; }

    public required Matrix4x4 Transform { get; init; }

    public RelevantCategory Category { get; init; }

    /// <summary>
    /// The key is expected to equal the child's Id. Dictionary Add throws on a duplicate key, while
    /// the indexer overwrites the existing entry.
    /// </summary>
    public Dictionary<SceneNodeId, SceneNode> Children { get; } = new();
    public List<SceneContent> Content { get; } = new();
}
