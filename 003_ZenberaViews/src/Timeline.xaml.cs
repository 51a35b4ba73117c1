/*
 * Drives the timeline pane's details row (row 1 of MainGrid), whose height follows a bindable
 * ScreenPaneState, splitter drags and the details control's own collapse and expand events. Two
 * flags stop feedback loops: processDetailsStateChange ignores DetailsPaneState writes made here,
 * and processCollapseExpand ignores collapse and expand events raised by setting
 * DetailsControl.IsCollapsed here. The remembered expanded height lives in
 * uncollapsedDetailsHeight; it is loaded from the state and written back after drags. A toggle
 * button hides the whole pane and shows a sideways title.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Controls;
using Zenbera.Shared;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for TimelinePane.xaml
    /// </summary>
    public partial class TimelinePane : UserControl
    {
        /// <summary>
        /// The default state has no stored height and is not collapsed, so the row starts at
        /// DefaultDetailsHeight.
        /// </summary>
        public static readonly DependencyProperty detailsPaneStateProperty =
            DependencyProperty.Register(nameof(DetailsPaneState), typeof(ScreenPaneState), typeof(TimelinePane),
            new FrameworkPropertyMetadata(new ScreenPaneState(null, false), onDetailsPaneStateChanged));
        public ScreenPaneState DetailsPaneState
        {
            get => (ScreenPaneState)GetValue(detailsPaneStateProperty);
            set => SetValue(detailsPaneStateProperty, value);
        }
        private static void onDetailsPaneStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            => ((TimelinePane)sender).onDetailsPaneStateChanged();
        /// <summary>
        /// Cleared while this control writes DetailsPaneState, so onDetailsPaneStateChanged skips
        /// its own echo.
        /// </summary>
        private bool processDetailsStateChange = true;
        /// <summary>
        /// Cleared while this control sets DetailsControl.IsCollapsed, so the Collapsed and
        /// Expanded handlers do nothing.
        /// </summary>
        private bool processCollapseExpand = true;

        private const double DefaultDetailsHeight = 340.0;
        private const double MinDetailsHeight = 240.0;
        private const double CollapsedDetailsHeight = 36.0;
        /// <summary>
        /// Null means no height stored; readers then fall back to DefaultDetailsHeight.
        /// </summary>
        private double? uncollapsedDetailsHeight;

        public TimelinePane()
        : base()
        {
            InitializeComponent();
            DetailsControl.Collapsed += OnDetailsControlCollapsed;
            DetailsControl.Expanded += OnDetailsControlExpanded;
            // Applies the state on load, because the change callback only runs when the property
            // changes, not for its default value.
            Loaded += TimelinePane_Loaded;
        }

        private void TimelinePane_Loaded(Object sender, RoutedEventArgs e)
            => onDetailsPaneStateChanged();

        public bool IsCollapsed
        {
            // Reads the toggle button's check state; the setter only changes the layout and does
            // not set the button.
            get => TimelinePaneCollapseButton.IsChecked.GetValueOrDefault();
            set
            {
                if (value)
                {
                    GridSplitter.Visibility = Visibility.Collapsed;
                    TimelineTitlePanel.Visibility = Visibility.Collapsed;

                    TimelineContentGrid.Visibility = Visibility.Collapsed;
                    // Height 0 hides the details row entirely.
                    MainGrid.RowDefinitions[1].Height = new GridLength(0);
                    TimelineSidewaysTitlePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    GridSplitter.Visibility = Visibility.Visible;
                    TimelineTitlePanel.Visibility = Visibility.Visible;

                    TimelineContentGrid.Visibility = Visibility.Visible;
                    // Restores 36 if the details control is collapsed, otherwise the remembered
                    // height or 340.
                    MainGrid.RowDefinitions[1].Height = new GridLength(DetailsControl.IsCollapsed ? CollapsedDetailsHeight : uncollapsedDetailsHeight.GetValueOrDefault(DefaultDetailsHeight));
                    TimelineSidewaysTitlePanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void TimelinePaneCollapseButton_Click(Object sender, RoutedEventArgs e)
            => IsCollapsed = TimelinePaneCollapseButton.IsChecked.GetValueOrDefault();

        private void ExpandCollapseButtonClick(Object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            while (!(element is ISuperListBoxItem)) element = (FrameworkElement)(element.Parent ?? element.TemplatedParent);
            var item = (ISuperListBoxItem)element;

            // Alt picks all nodes, Shift related trees, neither only the item itself; Alt wins if
            // both are held.
            SuperListBoxExpandCollapseTargets targets = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)
            ? SuperListBoxExpandCollapseTargets.AllNodes
            : Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
            ? SuperListBoxExpandCollapseTargets.RelatedTrees
            : SuperListBoxExpandCollapseTargets.OnlySelf;
            // Ctrl makes the operation go to unlimited depth, otherwise depth 0.
            Int32 depth = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)
            ? Int32.MaxValue
            : 0;

            if (item.IsCollapsed) item.Expand(targets, depth);
            else item.Collapse(targets, depth);
        }

        private void onDetailsPaneStateChanged()
        {
            if (processDetailsStateChange)
            {
                ScreenPaneState state = DetailsPaneState;
                uncollapsedDetailsHeight = state.uncollapsedLength;

                // While the whole pane is collapsed the row stays at 0, though the stored height
                // is still kept.
                MainGrid.RowDefinitions[1].Height = new GridLength(
                    TimelinePaneCollapseButton.IsChecked.GetValueOrDefault()
                    ? 0
                    : state.isCollapsed
                    ? CollapsedDetailsHeight
                    : state.uncollapsedLength.GetValueOrDefault(DefaultDetailsHeight)
                );
                processCollapseExpand = false;
                DetailsControl.IsCollapsed = state.isCollapsed;
                processCollapseExpand = true;
            }
        }

        private void GridSplitter_DragDelta(Object sender, DragDeltaEventArgs e)
        {
            processCollapseExpand = false;
            RowDefinition row = MainGrid.RowDefinitions[1];

            // The row's new height is taken as ActualHeight minus the drag change; for example,
            // 280 with a change of 50 gives 230, below 240, so the row snaps to 36.
            if (row.ActualHeight - e.VerticalChange < MinDetailsHeight)
            {
                DetailsControl.IsCollapsed = true;
                row.Height = new GridLength(CollapsedDetailsHeight);
            }
            else DetailsControl.IsCollapsed = false;

            processCollapseExpand = true;
        }

        private void GridSplitter_DragCompleted(Object sender, DragCompletedEventArgs e)
        {
            // Only an expanded row updates the remembered height, so a drag that ends collapsed
            // keeps the earlier height for the next expand.
            if (!DetailsControl.IsCollapsed) uncollapsedDetailsHeight = MainGrid.RowDefinitions[1].ActualHeight;

            processDetailsStateChange = false;
            DetailsPaneState = new ScreenPaneState(uncollapsedDetailsHeight, DetailsControl.IsCollapsed);
            processDetailsStateChange = true;
        }

        private void OnDetailsControlCollapsed()
        {
            if (processCollapseExpand)
            {
                // The user collapsed the details control directly, so shrink the row and publish
                // the state.
                MainGrid.RowDefinitions[1].Height = new GridLength(CollapsedDetailsHeight);

                processDetailsStateChange = false;
                DetailsPaneState = new ScreenPaneState(uncollapsedDetailsHeight, true);
                processDetailsStateChange = true;
            }
        }

        private void OnDetailsControlExpanded()
        {
            if (processCollapseExpand)
            {
                // Expanding restores the remembered height, or 340 if none is stored.
                MainGrid.RowDefinitions[1].Height = new GridLength(uncollapsedDetailsHeight.GetValueOrDefault(DefaultDetailsHeight));

                processDetailsStateChange = false;
                DetailsPaneState = new ScreenPaneState(uncollapsedDetailsHeight, false);
                processDetailsStateChange = true;
            }
        }
    }
}
