/*
 * Maps a colour temperature to normalised RGB with piecewise fitted curves over kelvin/100,
 * clamping each channel to 0–255 before dividing by 255, and weighs RGB into luminance with the
 * Rec. 709 coefficients.
 */
using System.Numerics;
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.Export;

public static partial class ColorTools
{
}
