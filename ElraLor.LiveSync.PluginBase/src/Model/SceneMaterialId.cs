/*
 * Wraps an opaque object as a material id with value equality.
 */
namespace ElraLor.LiveSync.PluginBase.Model;

public record struct SceneMaterialId(object Id);
