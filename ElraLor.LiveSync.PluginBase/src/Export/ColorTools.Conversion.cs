/*
 * Converts a colour temperature in kelvin to an RGB colour and measures a colour's luminance. The
 * temperature is divided by 100, and each channel comes from piecewise curves that meet at 66.
 * Each channel is clamped to 0..255, then scaled to 0..1 in a Vector3.
 */
using System;
using System.Numerics;

namespace ElraLor.LiveSync.PluginBase.Export
{
    public static partial class ColorTools
    {
        /// <summary>
        /// Converts Color temperature to actual RGB
        /// </summary>
        /// <param name="kelvin">Color temperature (Kelvin)</param>
        /// <returns>RGB color</returns>
        public static Vector3 ConvertColorTemperatureToRgb(double kelvin)
        {
            // Keeps every curve result inside the 0..255 byte range before the final division by
            // 255.
            double Clamp(double c) => c < 0 ? 0 : c > 255 ? 255 : c;

            var temp = kelvin / 100;
            double red;
            // At exactly 66 (6600 K) the red and green branches use the upper formula, and blue
            // uses its full value.
            if (temp <= 66)
            {
                red = 255;
            }
            else
            {
                red = temp - 60;
                red = 329.698727446*Math.Pow(red, -0.1332047592);
                red = Clamp(red);
            }

            double green;    
            if (temp <= 66)
            {
                green = temp;
                // Example: at 6600 K, temp is 66, and 99.47 * ln 66 - 161.12 ≈ 255.6, which clamps
                // to 255.
                green = 99.4708025861*Math.Log(green) - 161.1195681661;
                green = Clamp(green);
            }
            else
            {
                green = temp - 60;
                green = 288.1221695283*Math.Pow(green, -0.0755148492);
                green = Clamp(green);
            }

            double blue;
            if (temp >= 66)
            {
                blue = 255;
            }
            else if (temp <= 19)
            {
                blue = 0;
            }
            else
            {
                blue = temp - 10;
                blue = 138.5177312231*Math.Log(blue) - 305.0447927307;
                blue = Clamp(blue);
            }

            return new Vector3(
                (float)(red/255), (float) (green/255), (float) (blue/255)
            );
        }

        /// <summary>
        /// Returns Luminance of color
        /// </summary>
        /// <param name="rgb">RGB color</param>
        /// <returns>Color Luminance</returns>
        public static double GetColorLuminance(Vector3 rgb)
        {
            // The weights add up to 1, so white (1,1,1) gives a luminance of 1.
            return (rgb.X*0.2126 + rgb.Y*0.7152 + rgb.Z*0.0722);
        }
    }
}
