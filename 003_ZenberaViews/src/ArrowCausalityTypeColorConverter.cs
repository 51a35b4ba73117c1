/*
 * One-way converters turn arrow and path impact types into label text, brushes and Visibility
 * values, and one converter works on a plain string. Each converter is a separate OneWayConv
 * subclass, and a converter's output depends only on its input and, where it has one, its Invert
 * flag. The brush converters fetch their solid brushes from BrushCache once per instance, in field
 * initializers, so Convert only picks among ready brushes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenbera.Shared;

namespace Zenbera.Views {
    class ArrowImpactTypeTextConverter : OneWayConv<ArrowImpactType, string> {
        /// <summary>
        /// DelayBlankPossiblyImpactful and any unlisted value both give an empty label. The two
        /// PossiblyImpactful types get a leading "?".
        /// </summary>
        protected override string Convert(ArrowImpactType input) => input switch {
            ArrowImpactType.DelayBlankPossiblyImpactful => "",
            ArrowImpactType.DelayPossiblyImpactful => "? Delay",
            ArrowImpactType.DelayImpactful => "Impactful Delay",
            ArrowImpactType.DelayBfImpactful => "Impactful Delay But-For",
            ArrowImpactType.DelayNonImpactful => "Non-Impactful Delay",
            ArrowImpactType.RecoveryPossiblyImpactful => "? Recovery",
            ArrowImpactType.RecoveryImpactful => "Impactful Recovery",
            ArrowImpactType.RecoveryBfImpactful => "Impactful Recovery But-For",
            ArrowImpactType.RecoveryNonImpactful => "Non-Impactful Recovery",
            _ => ""
        };
    }
    class ArrowImpactTypeVisibilityConverter: OneWayConv<ArrowImpactType, Visibility> {
        public bool Invert { get; set; }
        protected override Visibility Convert(ArrowImpactType input) {
            // The flag is true only for the two PossiblyImpactful types.
            var visible = (input == ArrowImpactType.DelayPossiblyImpactful ||
                input == ArrowImpactType.RecoveryPossiblyImpactful);
            // When Invert is false, a true flag gives Collapsed and every other type gives
            // Visible. For example, DelayImpactful gives Visible. Setting Invert swaps the two
            // results.
            return visible
                ? Invert ? Visibility.Visible : Visibility.Collapsed
                : Invert ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    class UpdateStringVisibilityConverter : OneWayConv<string, Visibility> {
        public bool Invert { get; set; }
        protected override Visibility Convert(string input) {
            // The comparison is exact and case-sensitive, so "Update" or null counts as not
            // matching.
            var visible = (input == "update");
            // When Invert is false, "update" gives Collapsed and any other string gives Visible.
            // Invert swaps the two results.
            return visible
                ? Invert ? Visibility.Visible : Visibility.Collapsed
                : Invert ? Visibility.Collapsed : Visibility.Visible;
        }
    }
    class ArrowImpactTypeColorConverter : OneWayConv<ArrowImpactType, Brush> {
        Brush redBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xFF, 0x50, 0x50));
        Brush yellowBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xDA, 0xA5, 0x20));
        Brush blueBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x51, 0xBA, 0xED));
        Brush purpleBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x93, 0x70, 0xDB));
        Brush grayBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x77, 0x77, 0x77));
        /// <summary>
        /// Both NonImpactful and both PossiblyImpactful types share grayBrush. Any value not
        /// listed, including DelayBlankPossiblyImpactful, falls to Brushes.Black.
        /// </summary>
        protected override Brush Convert(ArrowImpactType input) => input switch {
            ArrowImpactType.DelayPossiblyImpactful => grayBrush,
            ArrowImpactType.DelayImpactful => redBrush,
            ArrowImpactType.DelayBfImpactful => yellowBrush,
            ArrowImpactType.DelayNonImpactful => grayBrush,
            ArrowImpactType.RecoveryPossiblyImpactful => grayBrush,
            ArrowImpactType.RecoveryImpactful => blueBrush,
            ArrowImpactType.RecoveryBfImpactful => purpleBrush,
            ArrowImpactType.RecoveryNonImpactful => grayBrush,
            _ => Brushes.Black
        };
    }
    /// <summary>
    /// These brushes use different RGB values from the arrow converter's fields of the same names.
    /// </summary>
    class PathImpactTypeColorConverter : OneWayConv<PathImpactType, Brush> {
        Brush redBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xFF, 0x83, 0x83));
        Brush yellowBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xDA, 0xB5, 0x59));
        Brush blueBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x64, 0xC0, 0xED));
        Brush purpleBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xA2, 0x86, 0xDB));
        /// <summary>
        /// The two non-impactful path types use the framework's Brushes.Gray rather than a
        /// BrushCache brush. Unlisted values give Black.
        /// </summary>
        protected override Brush Convert(PathImpactType input) => input switch {
            PathImpactType.NonImpactful => Brushes.Gray,
            PathImpactType.ImpactfulDelayCritPath => redBrush,
            PathImpactType.ImpactfulDelayBfCritPath => yellowBrush,
            PathImpactType.NonImpactfulDelayCritPath => Brushes.Gray,
            PathImpactType.ImpactfulRecoveryCritPath => blueBrush,
            PathImpactType.ImpactfulRecoveryBfCritPath => purpleBrush,
            _ => Brushes.Black
        };
    }
    /// <summary>
    /// Collapses exactly the two non-impactful path types and shows every other path type.
    /// </summary>
    class NonImpactfulCollapsedOtherwiseVisible : OneWayConv<PathImpactType, Visibility> {
        protected override Visibility Convert(PathImpactType input) 
            => input == PathImpactType.NonImpactful || input == PathImpactType.NonImpactfulDelayCritPath ?
                Visibility.Collapsed :
                Visibility.Visible;
    }
}
