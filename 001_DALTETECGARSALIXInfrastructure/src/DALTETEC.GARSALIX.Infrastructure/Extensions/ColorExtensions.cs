/*
 * Blends two colours linearly, channel by channel, including alpha.
 */
using System;
using System.Windows.Media;

namespace DALTETEC.GARSALIX.Infrastructure.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// percentage 0 gives color1 and 1 gives color2. Example: red channels 0 and 200 at 0.5
        /// give 0 + 0.784×0.5×255 = 100. Convert.ToByte rounds to the nearest integer. A percentage
        /// outside 0 to 1 can push a channel below 0 or above 255, and then ToByte throws
        /// OverflowException.
        /// </summary>
        public static Color Interpolate(this Color color1, Color color2, double percentage)
        {
            // extract floating rgba values
            var baseA = color1.A / 255.0;
            var baseR = color1.R / 255.0;
            var baseG = color1.G / 255.0;
            var baseB = color1.B / 255.0;

            var overlayA = color2.A / 255.0;
            var overlayR = color2.R / 255.0;
            var overlayG = color2.G / 255.0;
            var overlayB = color2.B / 255.0;

            // the actual interpolation
            var outA = Convert.ToByte((baseA + (overlayA - baseA) * percentage) * 255);
            var outR = Convert.ToByte((baseR + (overlayR - baseR) * percentage) * 255);
            var outG = Convert.ToByte((baseG + (overlayG - baseG) * percentage) * 255);
            var outB = Convert.ToByte((baseB + (overlayB - baseB) * percentage) * 255);

            return Color.FromArgb(outA, outR, outG, outB);
        }
    }
}
