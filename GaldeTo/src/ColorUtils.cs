/*
 * Converts and inspects colours given as hex strings, RGB triples or HSL values. The string
 * helpers only read the last six characters as RR, GG and BB hex pairs, so any longer prefix is
 * ignored. For example, an eight-digit "#AARRGGBB" value loses its alpha digits. They also require
 * more than six characters, so a bare "RRGGBB" is rejected. IsAvailableColor is the validity check
 * that NeedsContrastBorder runs before parsing. GetBlendColor composites two colours with their
 * alphas through CalculateBlend. The HSL and RGB converters work on components in the 0–1 range.
 */
using System;
using System.Windows.Media;

namespace GaldeTo
{
    public class ColorUtils
    {
        /// <summary>
        /// Returns the perceived brightness in 0–1 after mixing the colour over a background
        /// brightness, with opacity as a percentage. For example, "#FFFFFF" at opacity 100 gives
        /// 1.0, and at opacity 50 over 0 gives 0.5. Strings that are too short or not hex give 0.
        /// </summary>
        public static double GetColorGrayscale(string color, int opacity, int bottomGrayscale)
        {
            if (string.IsNullOrEmpty(color)) return 0;

            if (color.Length <= 6) return 0;

            try
            {
                var r = color.Substring(color.Length - 6, 2);
                var g = color.Substring(color.Length - 4, 2);
                var b = color.Substring(color.Length - 2, 2);
                int tr = Convert.ToInt32(r, 16);
                int tg = Convert.ToInt32(g, 16);
                int tb = Convert.ToInt32(b, 16);

                double op = (double)opacity / 100;
                // Uses the 0.299/0.587/0.114 luma weights, so green counts most and blue least.
                return op * (0.299 * tr + 0.587 * tg + 0.114 * tb) / 255 + (1 - op) * bottomGrayscale;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Composites color2 at alpha2 over color1 at alpha1, with both alphas in 0–1. For example,
        /// alpha1 = 1 and alpha2 = 0.5 give an opaque result whose channels are the average of the
        /// two colours. If either string fails to parse, the result is color1 converted by
        /// BrushConverter, and color2 is ignored.
        /// </summary>
        public static SolidColorBrush GetBlendColor(string color1, string color2, float alpha1, float alpha2)
        {
            try
            {
                var r = color1.Substring(color1.Length - 6, 2);
                var g = color1.Substring(color1.Length - 4, 2);
                var b = color1.Substring(color1.Length - 2, 2);
                int r1 = Convert.ToInt32(r, 16);
                int g1 = Convert.ToInt32(g, 16);
                int b1 = Convert.ToInt32(b, 16);

                var r2 = color2.Substring(color2.Length - 6, 2);
                var g2 = color2.Substring(color2.Length - 4, 2);
                var b2 = color2.Substring(color2.Length - 2, 2);
                int r3 = Convert.ToInt32(r2, 16);
                int g3 = Convert.ToInt32(g2, 16);
                int b3 = Convert.ToInt32(b2, 16);

                // Combined coverage of two layers: 1 minus the product of their transparencies.
                float alpha = alpha1 + alpha2 - alpha1 * alpha2;
                float red1 = r1 / 255f;
                float red2 = r3 / 255f;
                float red = CalculateBlend(alpha1, alpha2, red1, red2);

                float green1 = g1 / 255f;
                float green2 = g3 / 255f;
                float green = CalculateBlend(alpha1, alpha2, green1, green2);

                float blue1 = b1 / 255f;
                float blue2 = b3 / 255f;
                float blue = CalculateBlend(alpha1, alpha2, blue1, blue2);
                return new SolidColorBrush(new Color
                {
                    A = (byte)(alpha * 255),
                    R = (byte)(red * 255),
                    G = (byte)(green * 255),
                    B = (byte)(blue * 255)
                });
            }
            catch (Exception)
            {
                return new BrushConverter().ConvertFromString(color1) as SolidColorBrush;
            }

        }

        /// <summary>
        /// Weights each channel by how much of its layer shows through, then divides by the
        /// combined alpha so the result is not premultiplied.
        /// </summary>
        private static float CalculateBlend(float alpha1, float alpha2, float color1, float color2)
        {
            return (color1 * alpha1 * (1 - alpha2) + color2 * alpha2) / (alpha1 + alpha2 - alpha1 * alpha2);
        }

        /// <summary>
        /// 获取rgb颜色
        /// </summary>
        /// <returns>r g b</returns>
        public static (int, int, int) GetRgbColorByHslColor(float h, float s, float l)
        {


            // Wraps the hue offset once into 0–1, then picks one of four segments: a rising ramp
            // for the first sixth, full f2 up to one half, a falling ramp up to two thirds, and f1
            // after that.
            float GetRgb(float f1, float f2, float fh)
            {
                if (fh < 0)
                {
                    fh++;
                }

                if (fh > 1)
                {
                    fh--;
                }

                if (6 * fh < 1)
                {
                    return f1 + (f2 - f1) * 6 * fh;
                }

                if (2 * fh < 1)
                {
                    return f2;
                }

                if (3 * fh < 2)
                {
                    return f1 + (f2 - f1) * ((float)2 / 3 - fh) * 6;
                }
                return f1;
            }

            int r = 0;
            int g = 0;
            int b = 0;
            // With zero saturation all three channels equal the lightness, giving grey.
            if (s == 0)
            {
                r = (int)(l * 255);
                g = (int)(l * 255);
                b = (int)(l * 255);
            }
            else
            {
                float f2;
                if (l < 0.5)
                {
                    f2 = l * (1 + s);
                }
                else
                {
                    f2 = l + s - s * l;
                }
                var f1 = 2 * l - f2;


                // The red, green and blue channels sample the hue shifted by +1/3, 0 and −1/3. For
                // h = 0, s = 1 and l = 0.5, f2 is 1 and f1 is 0, which gives (255, 0, 0). The int
                // cast truncates rather than rounds.
                r = (int)(255 * GetRgb(f1, f2, h + (float)1 / 3));
                g = (int)(255 * GetRgb(f1, f2, h));
                b = (int)(255 * GetRgb(f1, f2, h - (float)1 / 3));
            }
            return (r, g, b);
        }
        /// <summary>
        /// Returns hue, saturation and lightness, each in 0–1. For example, (255, 0, 0) gives
        /// lightness 0.5, saturation 1 and hue 0.
        /// </summary>
        public static (float h, float s, float l) GetHslColorByRgbColor(int r, int g, int b)
        {
            var tmpR = (float)r / 255;
            var tmpG = (float)g / 255;
            var tmpB = (float)b / 255;

            var tmpMin = Math.Min(Math.Min(tmpR, tmpG), tmpB);
            var tmpMax = Math.Max(Math.Max(tmpR, tmpG), tmpB);

            var tmpD = tmpMax - tmpMin;
            var tmpL = (tmpMax + tmpMin) / 2;
            var tmpH = (float)0;
            var tmpS = (float)0;

            if (Math.Abs(tmpMax - tmpMin) < 0.0001)
            {
                tmpS = 0;
            }
            else
            {
                // Lightness at or below one half divides by max+min; above it divides by
                // 2−max−min, which keeps saturation within 0–1.
                if (tmpL <= 0.5f)
                {
                    tmpS = (tmpMax - tmpMin) / (tmpMax + tmpMin);
                }
                else
                {
                    tmpS = (tmpMax - tmpMin) / (2 - tmpMax - tmpMin);
                }
            }

            if (tmpD == 0)
            {
                tmpH = 0;
            }
            else
            {
                var tmpDr = ((tmpMax - tmpR) / 6f + tmpD / 2) / tmpD;
                var tmpDg = ((tmpMax - tmpG) / 6f + tmpD / 2) / tmpD;
                var tmpDb = ((tmpMax - tmpB) / 6f + tmpD / 2) / tmpD;

                // The checks run in order, so when two channels tie for the maximum, red wins over
                // green and green over blue.
                if (Math.Abs(tmpR - tmpMax) < 0.001)
                {
                    tmpH = tmpDb - tmpDg;
                }
                else if (Math.Abs(tmpG - tmpMax) < 0.001)
                {
                    tmpH = (float)1 / 3 + tmpDr - tmpDb;
                }
                else if (Math.Abs(tmpB - tmpMax) < 0.001)
                {
                    tmpH = (float)2 / 3 + tmpDg - tmpDr;
                }

                // Red-dominant hues can come out negative, so they wrap back into 0–1.
                if (tmpH < 0)
                {
                    tmpH += 1;
                }

                if (tmpH > 1)
                {
                    tmpH -= 1;
                }
            }

            return (tmpH, tmpS, tmpL);
        }

        /// <summary>
        /// Unlike IsAvailableColor, there is no try here, so non-hex digits raise the exception
        /// from Convert.ToInt32. Null or strings of six characters or fewer give (0, 0, 0).
        /// </summary>
        public static (int r, int g, int b) GetColorRgbByString(string color)
        {
            if (color?.Length > 6)
            {
                var r = color.Substring(color.Length - 6, 2);
                var g = color.Substring(color.Length - 4, 2);
                var b = color.Substring(color.Length - 2, 2);
                int tr = Convert.ToInt32(r, 16);
                int tg = Convert.ToInt32(g, 16);
                int tb = Convert.ToInt32(b, 16);
                return (tr, tg, tb);
            }
            return (0, 0, 0);
        }

        public static string GetColorByRgb(int r, int g, int b)
        {
            // Emits two lowercase hex digits and writes "00" for any value outside 0–255. For
            // example, (255, 8, 300) becomes "#ff0800".
            string IntTHex(int i)
            {
                if (i < 0 || i > 255) return "00";

                var s = i.ToString("x");

                if (s.Length == 1) s = "0" + s;

                return s;
            }

            return $"#{IntTHex(r)}{IntTHex(g)}{IntTHex(b)}";
        }

        /// <summary>
        /// 颜色值是否合法  通过是否转化报错判断
        /// </summary>
        public static bool IsAvailableColor(string color)
        {
            // Validity depends only on whether the last six characters parse as hex; a parse
            // failure falls through to false.
            if (color?.Length > 6)
            {
                var r = color.Substring(color.Length - 6, 2);
                var g = color.Substring(color.Length - 4, 2);
                var b = color.Substring(color.Length - 2, 2);
                try
                {
                    int tr = Convert.ToInt32(r, 16);
                    int tg = Convert.ToInt32(g, 16);
                    int tb = Convert.ToInt32(b, 16);

                    return tr < 256 && tg < 256 && tb < 256;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Computes luma on a 0–255 scale and reports true only for near-black colours (≤ 55) on a
        /// dark theme or near-white colours (≥ 245) on a light one. For example, "#FFFFFF" gives
        /// 255, which is true on a light theme.
        /// </summary>
        public static bool NeedsContrastBorder(string color, bool isDark)
        {
            if (!IsAvailableColor(color))
            {
                return false;
            }

            try
            {
                var (r, g, b) = GetColorRgbByString(color);
                var luminance = 0.299 * r + 0.587 * g + 0.114 * b;
                return isDark ? luminance <= 55 : luminance >= 245;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
