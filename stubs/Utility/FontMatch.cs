// Stand-in for the outside Utility library's FontMatch: fits a font to a box.
using System;
using System.Drawing;

namespace Utility
{
    public static class FontMatch
    {
        private const float MIN_EM_SIZE = 1f;
        private const float PRECISION = 0.25f;

        /// <summary>
        /// Returns a new font of font's family and style, the largest (in points, to PRECISION)
        /// whose rendering of sample fits size; MIN_EM_SIZE when none fits.
        /// </summary>
        public static Font GetBestMatch(Graphics graphics, Font font, string sample, Size size)
        {
            // A font as tall in points as the box is in pixels is too tall, its line being higher
            // than its em.
            float low = MIN_EM_SIZE;
            float high = Math.Max(MIN_EM_SIZE, size.Height * 72f / graphics.DpiY);

            while (high - low > PRECISION)
            {
                float middle = (low + high) / 2;
                if (Fits(graphics, font, middle, sample, size))
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }

            return new Font(font.FontFamily, low, font.Style, GraphicsUnit.Point);
        }

        private static bool Fits(Graphics graphics, Font font, float emSize, string sample, Size size)
        {
            using (Font candidate = new Font(font.FontFamily, emSize, font.Style, GraphicsUnit.Point))
            {
                SizeF measured = graphics.MeasureString(sample, candidate);
                return measured.Width <= size.Width && measured.Height <= size.Height;
            }
        }
    }
}
