/*
 * Describes a light by color vector, brightness, falloff, emitter and distribution; distributions
 * are nested record variants, where the IES and spot variants carry profile text or cone angles
 * and the others only a type.
 */
using System.Numerics;
using System.Text.Json.Serialization;

namespace ElraLor.LiveSync.PluginBase.Model
{
    public record LightData
    {
        public string? Name { get; init; }

        public required LightDistribution Distribution { get; init; }

        public required LightEmitter Emitter { get; init; }

        public required double Falloff { get; init; }

        public required Vector3 Color { get; init; }

        public required double Brightness { get; init; }
    }

    public abstract record LightDistribution
    {
        /// <summary>
        /// With no members, two instances of the same variant compare equal under record equality.
        /// </summary>
        public record Hemisphere : LightDistribution;

        public record Sphere : LightDistribution;

        public record IesProfile : LightDistribution
        {
            public required string IesData { get; init; }
        }

        public record Spot : LightDistribution
        {
            public required double InnerAngle { get; init; }

            public required double OuterAngle { get; init; }
        }
    }
}
