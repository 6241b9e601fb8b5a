using System;
using System.Windows.Media;

namespace IXVEVO.TouchSmart.Library.SCHelpers
{
    public static class ColorUtilities
    {
        /// <summary>
        /// Blends the background colour toward the foreground colour by amount/255.
        /// </summary>
        public static Color Shade(Color background, Color foreground, int amount)
        {
            double share = Math.Max(0, Math.Min(255, amount)) / 255.0;
            return Color.FromArgb(
                Blend(background.A, foreground.A, share),
                Blend(background.R, foreground.R, share),
                Blend(background.G, foreground.G, share),
                Blend(background.B, foreground.B, share));
        }

        private static byte Blend(byte from, byte to, double share)
        {
            return (byte)Math.Round(from + (to - from) * share);
        }

        /// <summary>
        /// The colour's hue (degrees), saturation and lightness (0 to 1).
        /// </summary>
        public static double[] ToHSL(Color color)
        {
            double r = color.R / 255.0, g = color.G / 255.0, b = color.B / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double lightness = (max + min) / 2;
            double delta = max - min;
            if (delta == 0)
            {
                return new double[] { 0, 0, lightness };
            }
            double saturation = lightness > 0.5 ? delta / (2 - max - min) : delta / (max + min);
            double hue;
            if (max == r)
            {
                hue = (g - b) / delta + (g < b ? 6 : 0);
            }
            else if (max == g)
            {
                hue = (b - r) / delta + 2;
            }
            else
            {
                hue = (r - g) / delta + 4;
            }
            return new double[] { hue * 60, saturation, lightness };
        }
    }
}
