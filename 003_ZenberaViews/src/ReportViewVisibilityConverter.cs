/*
 * Shows an element only when the bound ReportSection equals VisibleView.
 */
using System;
using System.Windows;
using Zenbera.Shared;

namespace Zenbera.Views {
    class ReportViewVisibilityConverter : OneWayConv<ReportSection, Visibility> {
        public ReportSection VisibleView { get; set; }
        /// <summary>
        /// Setting this to Hidden keeps the element's layout space while it is off.
        /// </summary>
        public Visibility OffVisibility { get; set; } = Visibility.Collapsed;
        protected override Visibility Convert(ReportSection input)
            => input != VisibleView ? OffVisibility : Visibility.Visible;
    }
}
