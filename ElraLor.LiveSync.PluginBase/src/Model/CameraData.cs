/*
 * Describes perspective and orthogonal cameras with nullable init-only settings, so unset values
 * stay null instead of zero; a perspective camera can shed its two-point and image-framing data.
 */
using System.Numerics;
using System.Text.Json.Serialization;

namespace ElraLor.LiveSync.PluginBase.Model
{
    public record PerspectiveCamera : Camera
    {
        public double? NearClippingDistance { get; init; }
        public double? FarClippingDistance { get; init; }
        public double? VerticalFieldOfViewDeg { get; init; }

        public bool IsTwoPoint { get; init; }
        public Vector2? ImageOffset { get; init; }
        public double? ImageZoom { get; init; }

        // This property is a part of pre-Issue #158362 camera implementation
        // which is used as a backup for cases with misconfigured camera FOV
        // in Revit.
        public Vector2? ViewportSize { get; init; }

        /// <summary>
        /// The with-expression copies the record and clears only the two-point flag, image offset,
        /// zoom and viewport size; clipping, field of view and inherited members carry over.
        /// </summary>
        public PerspectiveCamera WithoutAxogramData()
        {
            return this with
            {
                IsTwoPoint = false,
                ImageOffset = null,
                ImageZoom = null,
                ViewportSize = null
            };
        }
    }

    public record OrthogonalCamera : Camera
    {
        // Vector.X - width, Vector.Y - depth (Z distance)
        public Vector2? OrthogonalSize { get; init; }
    }
}
