/*
 * Wraps an appearance with a material's names, description and keywords; the appearance must be
 * given at creation and cannot be replaced afterwards.
 */
namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public class MaterialData
{
    public string? Name { get; set; }
    public string? FullName { get; set; }
    public string? Description { get; set; }

    public List<string> Keywords { get; set; } = [];
    public void AddKeyword(string keyword) => Keywords.Add(keyword);

    public required MaterialAppearance Appearance { get; init; }
}
