/*
 * WPF value converters that turn view-model values into what controls bind to: Visibility from
 * whether a collection is empty, tab indices from a screen or sub-view and back, a background
 * brush from a selection state, a blur effect from a flag, and a sort label from a sort field. Two
 * derive from OneWayConv, which does the type check and rejects ConvertBack, while the rest
 * implement IValueConverter directly.
 */
using Controls;
using Zenbera.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Zenbera.Views
{
    /// <summary>
    /// Shows the bound element only when the collection has no items; a null or non-enumerable
    /// value yields null, and a string counts as a sequence of characters, so an empty string gives
    /// Visible.
    /// </summary>
    internal class EmptyVisibleNonemptyCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ICollection gives its size directly; other sequences are probed by reading at most
            // one item, so a lazy or endless sequence is never walked in full.
            if (value is ICollection col) return col.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            else if (value is IEnumerable enm)
            {
                var enmtr = enm.GetEnumerator();
                try { return enmtr.MoveNext() ? Visibility.Collapsed : Visibility.Visible; }
                finally { (enmtr as IDisposable)?.Dispose(); }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same tests as the converter above with the outcomes swapped: an empty collection collapses,
    /// any item makes it visible, and non-enumerable input still gives null.
    /// </summary>
    internal class EmptyCollapsedNonemptyVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ICollection col) return col.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            else if (value is IEnumerable enm)
            {
                var enmtr = enm.GetEnumerator();
                try { return enmtr.MoveNext() ? Visibility.Visible : Visibility.Collapsed; }
                finally { (enmtr as IDisposable)?.Dispose(); }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Flags are tested in the order Report, Gantt, Network, Blank, so the first true one picks the
    /// index.
    /// </summary>
    internal class SelectedScreenIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Screen vm)
            {
                if (vm.IsReport) return 0;
                if (vm.IsGantt) return 1;
                if (vm.IsNetwork) return 2;
                // Blank also selects index 0, so converting that index back gives Screen.Report
                // rather than a blank screen.
                if (vm.IsBlank) return 0;
                return null;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any index other than 0, 1 or 2, such as -1 when nothing is selected, converts back
            // to null.
            if (value is int index)
            {
                if (index == 0) return Screen.Report;
                if (index == 1) return Screen.Gantt;
                if (index == 2) return Screen.Network;
                return null;
            }
            return null;
        }
    }

    internal class TimelinePeriodEntryBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SuperListBoxItemSelectionState vm)
            {
                // Only PrimarySelected gets the highlight brush; every other selection state
                // shares the gray one.
                return vm == SuperListBoxItemSelectionState.PrimarySelected ? selectedBrush : grayBrush;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both brushes are made once, when the type is first used, and are shared by every
        /// binding.
        /// </summary>
        static readonly Brush grayBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(238, 238, 238));
        static readonly Brush selectedBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(248, 230, 160));
    }

    internal class TrueBlurFalseNoBlur : OneWayConv<bool, Effect>
    {
        private static readonly Effect blurEffect;

        static TrueBlurFalseNoBlur()
        {
            blurEffect = new BlurEffect
            {
                Radius = 4,
                KernelType = KernelType.Gaussian,
            };
            // Freezing makes the effect immutable, so the one instance can be shared by all bound
            // elements and across threads.
            blurEffect.Freeze();
        }

        protected override Effect Convert(bool input)
        {
            if (input == false)
            {
                return null;
            }
            return blurEffect;
        }
    }

    internal class GanttSortFieldsLabelConverter : OneWayConv<ActivitySortField, string>
    {
        protected override string Convert(ActivitySortField input)
        {
            return Helpers.getSortFieldsLabel(input);
        }
    }

    /// <summary>
    /// Unknown sub-views fall back to index 0 and unknown or non-integer indices to DetailsEditing,
    /// so unlike the screen converter this one never returns null.
    /// </summary>
    internal class GanttSelectedActivityCurrentSubViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SelectedActivityDetailsSubView vm)
            {
                return vm switch
                {
                    SelectedActivityDetailsSubView.DetailsEditing => 0,
                    SelectedActivityDetailsSubView.DetailsRO => 1,
                    SelectedActivityDetailsSubView.Dependencies => 2,
                    _ => 0,
                };
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int index)
            {
                return index switch
                {
                    0 => SelectedActivityDetailsSubView.DetailsEditing,
                    1 => SelectedActivityDetailsSubView.DetailsRO,
                    2 => SelectedActivityDetailsSubView.Dependencies,
                    _ => SelectedActivityDetailsSubView.DetailsEditing,
                };
            }
            return SelectedActivityDetailsSubView.DetailsEditing;
        }
    }
}
