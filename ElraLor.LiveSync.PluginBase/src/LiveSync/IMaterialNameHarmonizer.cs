using System.Collections.Generic;
using System.Collections.Immutable;

using ElraLor.LiveSync.PluginBase.Export.Materials;
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.LiveSync;

/// <summary>
/// Allows customizing the way materials are grouped together in the RevitLive Add-in's material editor.
/// </summary>
/// <remarks>
/// Materials are primarily grouped by their short names (<see cref="MaterialData.Name"/>),
/// subsequently grouping the set of materials with the same name by their full qualified names
/// (<see cref="MaterialData.FullName"/>).
/// Both comparisons use case-sensitive ordinal string comparisons.
/// </remarks>
public interface IMaterialNameHarmonizer
{
    /// <summary>
    /// Arranges the given materials into groups that should be treated in the same way for certain
    /// synchronization operations.
    /// </summary>
    Dictionary<SceneMaterialId, MaterialGrouping> GetMaterialGroups(ImmutableDictionary<SceneMaterialId, MaterialData> materials);

    /// <summary>
    /// Describes two sets of materials that are handled in the same way by the <see cref="ILiveSyncTarget"/>,
    /// where one set is the subset of materials with the same reference material as this grouping.
    /// </summary>
    public readonly struct MaterialGrouping
    {
        /// <summary>
        /// Whether or not this grouping considers <see cref="MaterialData.FullName"/> or only
        /// <see cref="MaterialData.Name"/> when relating materials to the reference material.
        /// </summary>
        public required bool UseFullName { get; init; }

        /// <summary>
        /// The material that all materials in this grouping returned by
        /// <see cref="IMaterialNameHarmonizer.GetMaterialGroups"/> are related to.
        /// </summary>
        public required SceneMaterialId ReferenceMaterial { get; init; }
    }
}
