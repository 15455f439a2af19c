/*
 * Describes one texture image: its pixel source, processor lists applied before and after an
 * optional normal-map conversion, and a relative height. As a record, equality covers all five
 * properties, so the processor lists are held in ArrayWithValueEquality wrappers rather than plain
 * arrays.
 */
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public partial record TextureImageDeclaration
{
	public required TextureSource                   Source                  { get; init; }
	public ArrayWithValueEquality<ImageProcessor>   ProcessAfterNormalMap   { get; init; } = ArrayWithValueEquality.Create<ImageProcessor>();

	/// <summary>
	/// Copies every property, so with-expressions keep the source and both processor lists.
	/// </summary>
	[SetsRequiredMembers]
	protected TextureImageDeclaration(TextureImageDeclaration original)
	{
		Source                  = original.Source;
		ProcessBeforeNormalMap  = original.ProcessBeforeNormalMap;
		ProcessAfterNormalMap   = original.ProcessAfterNormalMap;
		ConvertToNormalMap      = original.ConvertToNormalMap;
		RelativeHeight          = original.RelativeHeight;
	}
}
