/*
 * Applies colour edits to a texture's pixel buffer in place, where each pixel takes four bytes
 * that the code reads with offset 2 as red, 1 as green, 0 as blue and 3 as alpha. Both by-pixel
 * base records copy the buffer into an array of 0–1 vectors, let the subclass's Process method
 * change that array, then clamp and write each value back. Subclasses only transform the array,
 * and the base record handles the pointer and byte conversion.
 */
using System;
using System.Numerics;
using LiveSyncNET;

namespace ElraLor.LiveSync.PluginBase.Export.Materials;

public abstract record ImageProcessor
{
    public abstract void ApplyTo(TextureAsset asset);

    /// <summary>
    /// Writes the buffer directly, with no float round trip, so only offset 3 changes and every
    /// pixel becomes fully opaque.
    /// </summary>
    public static unsafe void RemoveAlphaChannel(TextureAsset asset)
    {
        ulong count = 0;
        uint width = 0;
        uint height = 0;
        byte* pixels = asset.GetArgbPtr(ref count, ref width, ref height);
        // Count is divided by four, so it is taken as a byte count; the checked cast throws
        // OverflowException when the pixel count exceeds int.MaxValue.
        int numPixels = checked((int)(count / 4));
        for (int i = 0; i < numPixels; i++)
        {
            // Set alpha component of i-th pixel to 255 (ARGB)
            pixels[4 * i + 3] = 255;
        }
    }

    /// <summary>
    /// Clamps to 0–1 before scaling, so results outside that range saturate: 1.6 gives 255 and -0.2
    /// gives 0. Math.Round uses banker's rounding, so 0.5 gives 127.5, which becomes 128.
    /// </summary>
    private static byte ToByte(float x)
    {
        if (x <= 0)
        {
            return 0;
        }
        if (x >= 1)
        {
            return 255;
        }
        return (byte)Math.Round(x * 255);
    }
  

    public abstract record RgbByPixelImageProcessor : ImageProcessor
    {
        public abstract void ProcessRgb(Vector3[] rgb);
        /// <summary>
        /// Offset 3 is never read or written here, so alpha keeps its original bytes through any
        /// RGB edit.
        /// </summary>
        public override unsafe void ApplyTo(TextureAsset asset)
        {
            ulong count = 0;
            uint width = 0;
            uint height = 0;
            byte* pixels = asset.GetArgbPtr(ref count, ref width, ref height);
            int numPixels = checked((int)(count / 4));

            var vec = new Vector3[numPixels];
            for (int i = 0; i < numPixels; i++)
            {
                // Read i-th pixel into vector (ARGB)
                vec[i] = new Vector3(
                    pixels[4 * i + 2] / 255.0f,
                    pixels[4 * i + 1] / 255.0f,
                    pixels[4 * i + 0] / 255.0f);
            }

            // The subclass changes the array in place, and the write-back below reads the same
            // array.
            ProcessRgb(vec);

            for (int i = 0; i < numPixels; i++)
            {
                // Write i-th pixel back from vector (ARGB)
                var pix = vec[i];
                pixels[4 * i + 2] = ToByte(pix.X);
                pixels[4 * i + 1] = ToByte(pix.Y);
                pixels[4 * i + 0] = ToByte(pix.Z);
            }
        }
    }

    /// <summary>
    /// Works like the RGB path, except W carries offset 3, so alpha is both passed in and written
    /// back.
    /// </summary>
    public abstract record RgbaByPixelImageProcessor : ImageProcessor
    {
        public abstract void ProcessRgba(Vector4[] rgba);
        public override unsafe void ApplyTo(TextureAsset asset)
        {
            ulong count = 0;
            uint width = 0;
            uint height = 0;
            byte* pixels = asset.GetArgbPtr(ref count, ref width, ref height);
            int numPixels = checked((int)(count / 4));

            var vec = new Vector4[numPixels];
            for (int i = 0; i < numPixels; i++)
            {
                // Read i-th pixel into vector (ARGB)
                vec[i] = new Vector4(
                    pixels[4 * i + 2] / 255.0f,
                    pixels[4 * i + 1] / 255.0f,
                    pixels[4 * i + 0] / 255.0f,
                    pixels[4 * i + 3] / 255.0f);
            }

            ProcessRgba(vec);

            for (int i = 0; i < numPixels; i++)
            {
                // Write i-th pixel back from vector (ARGB)
                var pix = vec[i];
                pixels[4 * i + 2] = ToByte(pix.X);
                pixels[4 * i + 1] = ToByte(pix.Y);
                pixels[4 * i + 0] = ToByte(pix.Z);
                pixels[4 * i + 3] = ToByte(pix.W);
            }
        }
    }

    public record DefaultImageProcessor : ImageProcessor.RgbByPixelImageProcessor
    {
        /// <summary>
        /// Brightness starts at 1, so an instance with no initializers leaves pixels unchanged; an
        /// init value replaces this default.
        /// </summary>
        public DefaultImageProcessor()
        {
            this.Brightness = 1;
        }

        public bool Invert { get; init; }

        public double Brightness { get; init; }

        public override void ProcessRgb(Vector3[] rgb)
        {
            // Exact double comparison, so any value other than exactly 1, such as 0.9999, takes
            // the scaling path.
            bool useBrightness = !Brightness.Equals(1);
            if (Invert && useBrightness)
            {
                // Scales before inverting: with brightness 0.5, a channel of 0.4 becomes 1 − 0.2 =
                // 0.8.
                for (int i = 0; i < rgb.Length; i++)
                    rgb[i] = Vector3.One - (rgb[i] * (float)Brightness);
            }
            else if (Invert)
            {
                for (int i = 0; i < rgb.Length; i++)
                    rgb[i] = Vector3.One - rgb[i];
            }
            else if (useBrightness)
            {
                for (int i = 0; i < rgb.Length; i++)
                    rgb[i] = rgb[i] * (float)Brightness;
            }
        }
    }

    public record ImageFadeImageProcessor : ImageProcessor.RgbByPixelImageProcessor
    {
        public required Vector3 Color { get; init; }
        public required double ImageFade { get; init; }

        public override void ProcessRgb(Vector3[] rgb)
        {
            // Blends linearly from Color at fade 0 to the original at fade 1; a channel of 0.2
            // with a colour of 1 and fade 0.75 gives 0.15 + 0.25 = 0.4.
            for (int i = 0; i < rgb.Length; i++)
                rgb[i] = rgb[i] * (float)ImageFade + Color * (float)(1 - ImageFade);
        }
    }

    public record TintImageProcessor : ImageProcessor.RgbByPixelImageProcessor
    {
        public required Vector3 Color { get; init; }

        /// <summary>
        /// Multiplies channel by channel, so a colour of (1, 0, 0) keeps only the channel read from
        /// offset 2.
        /// </summary>
        public override void ProcessRgb(Vector3[] rgb)
        {
            for (int i = 0; i < rgb.Length; i++)
                rgb[i] = rgb[i] * Color;
        }
    }

    public record GrayscaleImageProcessor : ImageProcessor.RgbByPixelImageProcessor
    {
        public override void ProcessRgb(Vector3[] rgb)
        {
            for (int i = 0; i < rgb.Length; i++)
            {
                // All three channels get this single value, which gives a gray pixel.
                double luminance = ColorTools.GetColorLuminance(rgb[i]);
                rgb[i] = new Vector3((float)luminance);
            }
        }
    }

    public record FixNormalMapImageProcessor : ImageProcessor.RgbByPixelImageProcessor
    {
        public override void ProcessRgb(Vector3[] rgb)
        {
            for (int i = 0; i < rgb.Length; i++)
            {
                // Inverts only Y, the channel read from offset 1, so 0.25 becomes 0.75; the other
                // channels and alpha stay as they are.
                rgb[i].Y = 1 - rgb[i].Y;
            }
        }
    }

    public record ExtractAlphaChannelProcessor : ImageProcessor.RgbaByPixelImageProcessor
    {
        public override void ProcessRgba(Vector4[] rgba)
        {
            for (int i = 0; i < rgba.Length; i++)
            {
                // Copies alpha into all three colour channels and leaves W as it is, so the mask
                // shows as gray while alpha is written back unchanged.
                rgba[i].X = rgba[i].Y = rgba[i].Z = rgba[i].W;
            }
        }
    }
}
