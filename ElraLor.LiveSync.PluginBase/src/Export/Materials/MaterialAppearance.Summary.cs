namespace ElraLor.LiveSync.PluginBase.Export.Materials;

/// <summary>
/// Every member is nullable, so null marks a property the material does not set. Records compare by
/// value, so two appearances are equal only when every scalar, colour and texture declaration
/// matches.
/// </summary>
public partial record MaterialAppearance
{
}
