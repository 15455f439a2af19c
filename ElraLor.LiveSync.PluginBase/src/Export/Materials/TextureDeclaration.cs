/*
 * Pairs a texture image with its placement transformation, compared by value as a record.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public partial record TextureDeclaration
{
	/// <summary>
	/// Marks both required members as set, so with-expressions can build copies through this
	/// constructor.
	/// </summary>
	[SetsRequiredMembers]
	protected TextureDeclaration(TextureDeclaration original)
	{
		Image           = original.Image;
		Transformation  = original.Transformation;
	}
}
