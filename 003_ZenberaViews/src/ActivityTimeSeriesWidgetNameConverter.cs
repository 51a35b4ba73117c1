/*
 * Maps each ActivityTimeSeries value to a widget title, or an empty string for an unlisted value.
 * The texts match ActivityTimeSeriesColumnNameConverter entry for entry, so edits may belong in
 * both.
 */
using System;
using System.Windows;
using Zenbera.Shared;

namespace Zenbera.Views {
    class ActivityTimeSeriesWidgetNameConverter : OneWayConv<ActivityTimeSeries, string> {
        protected override string Convert(ActivityTimeSeries input) => input switch {
            ActivityTimeSeries.ActivityCount => "ACD",
            ActivityTimeSeries.PendingFwdConflCount => "Pending Accel.",
            ActivityTimeSeries.NewFwdConflCount => "New Accel.",
            ActivityTimeSeries.RealizedFwdConflCount => "Realized Accel.",
            ActivityTimeSeries.FailedFwdConflCount => "Failed Accel.",
            _ => ""
        };
    }
}
