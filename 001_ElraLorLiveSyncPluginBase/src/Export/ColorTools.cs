/*
 * Maps a colour temperature to normalised RGB with piecewise fitted curves over kelvin/100,
 * clamping each channel to 0–255 before dividing by 255, and weighs RGB into luminance with the
 * Rec. 709 coefficients.
 */
using System.Numerics;
using ElraLor.LiveSync.PluginBase.Model;

namespace ElraLor.LiveSync.PluginBase.Export;

public static class ColorTools
{
  /// <summary>
  /// Returns normalized color for a temperature.
  /// </summary>
  public static Vector3 ConvertColorTemperatureToRgb(double kelvin)
  {
    double Clamp(double v) =>
      v < 0 ? 0 :
      v > 255 ? 255 : v;

    // At 6600 K temp is 66: red is 255, green is 99.47·ln 66 − 161.12 ≈ 255.6, clamped to 255, and
    // blue is 255, giving white (1, 1, 1).
    var temp = kelvin / 100;
    double r, g, b;
    if (temp <= 66)
      r = 255;
    else
    {
      r = (temp - 60);
      r = 329.698727446 * Math.Pow(r, -0.1332047592);
      r = Clamp(r);
    }

    if (temp <= 66)
    {
      g = temp;
      g = 99.4708025861 * Math.Log(g) - 161.1195681661;
      g = Clamp(g);
    }
    else
    {
      g = temp - 60;
      g = 288.1221695283 * Math.Pow(g, -0.0755148492);
      g = Clamp(g);
    }

    if (temp >= 66)
      b = 255;
    else
    {
      if (temp <= 19)
        b = 0;
      else
      {
        b = temp - 10;
        b = 138.5177312231 * Math.Log(b) - 305.0447927307;
        b = Clamp(b);
      }
    }
    return new Vector3((float)(r / 255.0), (float)(g / 255.0), (float)(b / 255.0));
  }

  public static double GetColorLuminance(Vector3 rgb)
  {
    return rgb.X * 0.2126 + rgb.Y * 0.7152 + rgb.Z * 0.0722;
  }
}
