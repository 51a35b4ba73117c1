/*
 * Maps each ActivityTimeSeries value to a column heading, or an empty string for any value not
 * listed. The texts match ActivityTimeSeriesWidgetNameConverter entry for entry, so edits may
 * belong in both.
 */
using System;
using System.Windows;
using Zenbera.Shared;

namespace Zenbera.Views {
    class ActivityTimeSeriesColumnNameConverter : OneWayConv<ActivityTimeSeries, string> {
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
