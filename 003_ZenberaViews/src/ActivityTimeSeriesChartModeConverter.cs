/*
 * Two converters decide how each ActivityTimeSeries value is drawn as a mini chart. One picks the
 * series color and the other picks line or bar mode, each by overriding Convert from OneWayConv.
 */
using Zenbera.Shared;
using System;
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views {
    class ActivityTimeSeriesChartColorConverter : OneWayConv<ActivityTimeSeries, Color> {
        /// <summary>
        /// ActivityCount and PendingFwdConflCount share one color. Any value not listed falls back
        /// to Colors.Black.
        /// </summary>
        protected override Color Convert(ActivityTimeSeries input) => input switch {
            ActivityTimeSeries.ActivityCount => Color.FromRgb(0x55, 0x55, 0x55),
            ActivityTimeSeries.PendingFwdConflCount => Color.FromRgb(0x55, 0x55, 0x55),
            ActivityTimeSeries.NewFwdConflCount => Color.FromRgb(0x5C, 0xCA, 0xFF),
            ActivityTimeSeries.RealizedFwdConflCount => Color.FromRgb(0x77, 0x77, 0x77),
            ActivityTimeSeries.FailedFwdConflCount => Color.FromRgb(0xFF, 0x50, 0x50),
            _ => Colors.Black
        };
    }

    class ActivityTimeSeriesChartModeConverter : OneWayConv<ActivityTimeSeries, MiniChartMode> {
        /// <summary>
        /// The two series drawn as lines are the same pair that share a color above. Any unlisted
        /// value also gets Line.
        /// </summary>
        protected override MiniChartMode Convert(ActivityTimeSeries input) => input switch {
            ActivityTimeSeries.ActivityCount => MiniChartMode.Line,
            ActivityTimeSeries.PendingFwdConflCount => MiniChartMode.Line,
            ActivityTimeSeries.NewFwdConflCount => MiniChartMode.Bar,
            ActivityTimeSeries.RealizedFwdConflCount => MiniChartMode.Bar,
            ActivityTimeSeries.FailedFwdConflCount => MiniChartMode.Bar,
            _ => MiniChartMode.Line
        };
    }
}
