/*
 * Describes light emitter shapes as nested record types with their dimensions. It also defines a
 * light placed in the scene with a transform, light data and a persistent id.
 */
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Model;

public abstract record LightEmitter
{
	public record Point : LightEmitter;

	public record Circle : LightEmitter
	{
		public double Radius { get; init; }
	}

	public record Rectangle : LightEmitter
	{
		public double Length { get; init; }
		public double Width { get; init; }
	}

	public record Line : LightEmitter
	{
		public double Length { get; init; }
	}
}

public class LightInstance : SceneContent
{
	public required Matrix4x4 Transform { get; init; }
	public required LightData Light { get; init; }

	public required string PersistentId { get; init; }
}
