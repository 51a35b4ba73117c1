/*
 * Caches WPF drawing resources (solid brushes, pens, typefaces and formatted text) in static
 * dictionaries, so repeated requests with equal parameters return one shared instance. Colors from
 * every overload are packed into a single ARGB integer key, so WPF colors, System.Drawing colors
 * and raw integers for the same color resolve to the same brush. Pens take their brush from
 * BrushCache, and brushes and pens are frozen before being stored. Entries are only ever added,
 * never removed.
 */
using Zenbera.Shared;

namespace Zenbera.Views {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    public static class BrushCache {
        public static Brush GetSolidColorBrush(int color) {
            if (cache.TryGetValue(color, out var brush)) {
                return brush;
            }

            // Unpacks an ARGB integer with alpha in the top byte; for 0xFF336699 this gives a=255,
            // r=0x33, g=0x66, b=0x99. The mask with 255 also strips the sign bits that the shift
            // copies in when alpha is 128 or more.
            var a = color >> 24 & 255;
            var r = color >> 16 & 255;
            var g = color >> 8 & 255;
            var b = color >> 0 & 255;
            var newBrush = new SolidColorBrush(Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b));
            // Freezing makes the shared brush read-only, so one caller cannot change the color
            // seen by every other caller, and WPF allows frozen objects to be used from any
            // thread.
            newBrush.Freeze();

            cache.Add(color, newBrush);

            return newBrush;
        }

        public static Brush GetSolidColorBrush(System.Windows.Media.Color color) {
            // Packs the color in the same layout the integer overload decodes. When alpha is 128
            // or more the result is negative, matching the key that the same integer would produce
            // there.
            var colorKey = (color.A << 24) + (color.R << 16) + (color.G << 8) + color.B;

            if (cache.TryGetValue(colorKey, out var brush)) {
                return brush;
            }

            var newBrush = new SolidColorBrush(color);
            newBrush.Freeze();

            cache.Add(colorKey, newBrush);

            return newBrush;
        }

        public static Brush GetSolidColorBrush(System.Drawing.Color color) {
            // Uses the same packing as the WPF overload, so equal System.Drawing and WPF colors
            // share one cache entry.
            var colorKey = (color.A << 24) + (color.R << 16) + (color.G << 8) + color.B;

            if (cache.TryGetValue(colorKey, out var brush)) {
                return brush;
            }

            var newBrush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            newBrush.Freeze();

            cache.Add(colorKey, newBrush);

            return newBrush;
        }

        /// <summary>
        /// Shared by all three overloads and keyed by the packed ARGB value.
        /// </summary>
        static Dictionary<int, Brush> cache = new();
    }

    static class PenCache {
        public static Pen GetPen(int color, double thickness, DashStyle style = null) {
            // A null style is replaced by DashStyles.Solid, so omitting the style and passing
            // Solid find the same entry. Thickness is compared exactly, so 1.0 and 1.0001 are
            // stored as separate pens.
            if (cache.TryGetValue((color, thickness, style ?? DashStyles.Solid), out var pen)) {
                return pen;
            }

            var brush = BrushCache.GetSolidColorBrush(color);
            var newPen = new Pen(brush, thickness) { DashStyle = style ?? DashStyles.Solid };
            newPen.Freeze();

            cache.Add((color, thickness, style ?? DashStyles.Solid), newPen);

            return newPen;
        }

        public static Pen GetPen(System.Windows.Media.Color color, double thickness = 1, DashStyle dashStyle = null) {
            var colorKey = (color.A << 24) + (color.R << 16) + (color.G << 8) + color.B;

            if (cache.TryGetValue((colorKey, thickness, dashStyle ?? DashStyles.Solid), out var pen)) {
                return pen;
            }

            // Passing the packed key reuses the cached brush that the integer overload builds for
            // the same color.
            var brush = BrushCache.GetSolidColorBrush(colorKey);
            System.Windows.Media.Pen newPen = new(brush, thickness) { DashStyle = dashStyle ?? DashStyles.Solid };
            newPen.Freeze();

            cache.Add((colorKey, thickness, dashStyle ?? DashStyles.Solid), newPen);

            return newPen;
        }

        public static Pen GetCustomDashPen(System.Windows.Media.Color color, double thickness, double dashFactor, double spaceFactor) {
            var colorKey = (color.A << 24) + (color.R << 16) + (color.G << 8) + color.B;

            if (customDashCache.TryGetValue((colorKey, thickness, dashFactor, spaceFactor), out var pen)) {
                return pen;
            }

            var brush = BrushCache.GetSolidColorBrush(colorKey);
            // WPF measures dash lengths in multiples of pen thickness, so thickness 2 with factors
            // 3 and 1 draws dashes 6 units long with gaps of 2. Flat caps stop the dashes from
            // growing past those lengths.
            var newPen = new System.Windows.Media.Pen(brush, thickness) {
                DashStyle = new System.Windows.Media.DashStyle(new List<double> { dashFactor, spaceFactor }, 0),
                DashCap = System.Windows.Media.PenLineCap.Flat
            };
            newPen.Freeze();

            customDashCache.Add((colorKey, thickness, dashFactor, spaceFactor), newPen);

            return newPen;
        }

        /// <summary>
        /// Only the brush's color is used, so the returned pen holds the cached brush and not b
        /// itself.
        /// </summary>
        public static Pen GetPen(SolidColorBrush b, double thickness, DashStyle style = null) {
            return GetPen(b.Color, thickness, style);
        }

        static Dictionary<(int, double, DashStyle), Pen> cache = new();
        static Dictionary<(int, double, double, double), Pen> customDashCache = new();
    }

    static class TypefaceCache {
        public static Typeface GetTypeface(string family, FontStyle style, FontWeight weight) {
            if (cache.TryGetValue((family, style, weight), out var face)) {
                return face;
            }

            // Stretch is always Normal, which is why it is not part of the key.
            var typeface = new Typeface(new System.Windows.Media.FontFamily(family), style, weight, FontStretches.Normal);
            
            cache.Add((family, style, weight), typeface);

            return typeface;
        }

        static Dictionary<(string, FontStyle, FontWeight), Typeface> cache = new();
    }

    static class FormattedTextCache {
        public static FormattedText GetFormattedText(string text, Typeface typeface, double size, Brush brush) {
            // The returned instance is shared by every caller that uses the same key, so it must
            // be treated as read-only.
            if (cache.TryGetValue((text, typeface, size, brush), out var ft)) {
                return ft;
            }

            // Culture and flow direction are not part of the key, so a later change of the current
            // culture does not affect entries already cached.
            var replacement = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                size,
                brush, pixelsPerDip);

            cache.Add((text, typeface, size, brush), replacement);

            return replacement;
        }

        /// <summary>
        /// Read once, when the type is first used, from a new element that is not in any window,
        /// and applied to every cached text.
        /// </summary>
        static readonly double pixelsPerDip = VisualTreeHelper.GetDpi(new FrameworkElement()).PixelsPerDip;
        static Dictionary<(string, Typeface, double, Brush), FormattedText> cache = new();
    }
}
