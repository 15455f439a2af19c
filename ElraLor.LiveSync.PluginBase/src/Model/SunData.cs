/*
 * Offers two ways to place the sun: a geographic location plus a moment in time, or azimuth and
 * altitude angles given directly.
 */
using System;

namespace ElraLor.LiveSync.PluginBase.Model
{
    public record DateTimeSunPosition : SunPosition
    {
        // strings like "Boston, MA", "(Europe) London, UK", "Saint Augustine, FL"
        public string? LocationName { get; init; }

        public required double Latitude { get; init; }
        public required double Longitude { get; init; }

        public double NorthAngle { get; init; } // In degrees, 0 is up, while 90 is on the left

        /// <summary>
        /// DateTimeOffset carries the UTC offset along with the clock time.
        /// </summary>
        public required DateTimeOffset Time { get; init; }
    }

    public record ExplicitSunPosition : SunPosition
    {
        public required double Azimuth { get; init; }
        public required double Altitude { get; init; }
    }
}
