using System.Diagnostics.CodeAnalysis;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// This datatype defines the way a material must be transferred to Lumion or Twinmotion.
/// It holds properties that are available (or support a concept) in both Act! and Lumion (or Twinmotion).
/// Everything that falls in the category of "custom properties" will go into a special method for 
/// delegating parameters to the Lumion Style Editor.
/// </summary>
public partial class MaterialData
{
    /// <summary>
    /// Not required and not initialised, so it may be null after construction despite its
    /// non-nullable type.
    /// </summary>
    public string Name { get; set; }
    public string? FullName { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Required and init-only, so every material is created with an appearance that cannot be
    /// swapped later.
    /// </summary>
    public required MaterialAppearance Appearance { get; init; }
    /// <summary>
    /// Starts as an empty list; AddKeyword appends without checking for duplicates.
    /// </summary>
    public System.Collections.Generic.List<string> Keywords { get; set; } = [];

    public void AddKeyword(string keyword) => Keywords.Add(keyword);
}
