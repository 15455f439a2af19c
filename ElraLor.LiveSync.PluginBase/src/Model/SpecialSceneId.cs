/*
 * A named id that converts implicitly into a SceneNodeId. The explicit cast back throws if the
 * wrapped object is of another type.
 */
namespace ElraLor.LiveSync.PluginBase.Model;

public record SpecialSceneId
{
    public required string Name { get; init; }

    public static implicit operator SceneNodeId(SpecialSceneId id) => new(id);
    public static explicit operator SpecialSceneId(SceneNodeId id) => (SpecialSceneId)id.Id;
}
