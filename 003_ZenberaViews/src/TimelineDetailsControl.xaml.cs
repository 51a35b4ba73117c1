/*
 * Code-behind for a WPF timeline-details control. It exposes an IsCollapsed dependency property
 * whose changes raise the Collapsed or Expanded event. Activity activations and export-link clicks
 * are forwarded to ICommand properties looked up at runtime on RootControl's data context. It also
 * expands or collapses the enclosing super-list item, with scope and depth chosen by modifier
 * keys. A network-revision tab control is moved off an empty tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenbera.Shared;
using Controls;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for TimelineDetailsControl.xaml
    /// </summary>
    public partial class TimelineDetailsControl : UserControl
    {
        /// <summary>
        /// The callback runs only when the value actually changes, so the default of false raises
        /// no Expanded event when the control is created.
        /// </summary>
        public static readonly DependencyProperty isCollapsedProperty =
            DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(TimelineDetailsControl), new FrameworkPropertyMetadata(false, onIsCollapsedChanged));

        public bool IsCollapsed
        {
            get { return (bool)GetValue(isCollapsedProperty); }
            set { SetValue(isCollapsedProperty, value); }
        }

        public event Action Collapsed;

        public event Action Expanded;

        private static void onIsCollapsedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // True raises Collapsed and false raises Expanded; each fires only if a handler is
            // attached.
            if ((bool)args.NewValue)
            {
                ((TimelineDetailsControl)sender).Collapsed?.Invoke();
            }
            else
            {
                ((TimelineDetailsControl)sender).Expanded?.Invoke();
            }
        }

        public TimelineDetailsControl()
        {
            InitializeComponent();
        }

        private void ActivityViewControl_Activate(object sender, EventArgs args)
        {
            try
            {
                // Execute the command to activate the selected Activity
                dynamic viewModel = ((ActivityViewControl)sender).DataContext;
                // The activityView and Id members are resolved by dynamic binding at call time. If
                // either is missing, the binder throws, the catch below absorbs it, and no command
                // runs.
                dynamic activityId = viewModel.activityView.Id;
                dynamic details = RootControl.DataContext;
                ICommand activateActivityCommand = (ICommand)details.ActivateActivityCommand;
                // The options carry the activity id and ask the view to pan to the selected
                // timeline interval.
                var options = new ActivateActivityCommandOptions(activityId, ActivityFocusBehavior.PanToSelectedTimelineInterval);
                activateActivityCommand.Execute(options);
            }
            catch (Exception)
            {
            }
        }

        private void ExpandCollapseButtonClick(object sender, RoutedEventArgs e)
        {
            // Get the ISuperListBoxItem for this
            FrameworkElement fe = (FrameworkElement)sender;
            // Climbs the logical parent, falling back to the templated parent when there is none,
            // until it reaches the ISuperListBoxItem that hosts this button.
            while (fe is not ISuperListBoxItem)
            {
                fe = (FrameworkElement)(fe.Parent ?? fe.TemplatedParent);
            }

            var slbi = (ISuperListBoxItem)fe;

            // Determine targets and depth based on the keyboard modifiers
            SuperListBoxExpandCollapseTargets targets;
            // Alt is checked before Shift, so pressing Alt+Shift targets all nodes.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                targets = SuperListBoxExpandCollapseTargets.AllNodes;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                targets = SuperListBoxExpandCollapseTargets.RelatedTrees;
            }
            else
            {
                targets = SuperListBoxExpandCollapseTargets.OnlySelf;
            }
            // Ctrl is independent of the target choice and makes the depth unbounded. For example,
            // Shift+Ctrl gives RelatedTrees at Int32.MaxValue depth, while no modifiers give
            // OnlySelf at depth 0.
            int depth = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                ? Int32.MaxValue
                : 0;

            // The button toggles: a collapsed item is expanded and any other item is collapsed,
            // with the same targets and depth either way.
            if (slbi.IsCollapsed == true)
            {
                slbi.Expand(targets, depth);
            }
            else
            {
                slbi.Collapse(targets, depth);
            }
        }

        private void NetworkRevision_TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            var tabControl = (TabControl)sender;
            // Loaded covers the data context that is present at first display, and other
            // data-context types are ignored.
            if (((FrameworkElement)sender).DataContext is NetworkRevisedDetails details)
            {
                switchNetworkRevisionTabIfNeeded(tabControl, details);
            }
        }

        private void NetworkRevision_TabControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (TabControl)sender;
            // This handler repeats the check whenever a new NetworkRevisedDetails object replaces
            // the old one.
            if (e.NewValue is NetworkRevisedDetails details)
            {
                switchNetworkRevisionTabIfNeeded(tabControl, details);
            }
        }

        /// <summary>
        /// Tab positions 0–3 map to the counts of added activities, removed activities, added
        /// relationships and removed relationships, in that order.
        /// </summary>
        private void switchNetworkRevisionTabIfNeeded(TabControl tabControl, NetworkRevisedDetails details)
        {
            // If there is something in the tab, we're good. But if the tab is empty, try to switch to
            // another tab from the current one, but wrapping around from the end to the front.
            if (count(details, tabControl.SelectedIndex) == 0)
            {
                // The candidates are the tabs after the current one, then the tabs before it. For
                // example, with index 1 selected, the order is 2, 3, 0; index 1 itself is skipped
                // because it is already known to be empty.
                int? newIndex = Enumerable.Range(tabControl.SelectedIndex + 1, 3 - tabControl.SelectedIndex)
                    .Concat(Enumerable.Range(0, tabControl.SelectedIndex))
                    .Where(n => count(details, n) > 0).Select(n => (int?)n).FirstOrDefault();
                // If every other count is zero, FirstOrDefault yields null and the current
                // selection stays.
                if (newIndex is var idx && idx.HasValue)
                    tabControl.SelectedIndex = idx.Value;
            }

            // Local
            static int count(NetworkRevisedDetails details, int idx) => idx switch {
                0 => details.numAddedActivities,
                1 => details.numRemovedActivities,
                2 => details.numAddedRelationships,
                3 => details.numRemovedRelationships,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        private void HalfStepExportLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                dynamic details = RootControl.DataContext;
                // The command is found by name on the root data context and executed with no
                // parameter.
                ICommand command = (ICommand)details.LaunchGanttExportForHalfStepCommand;
                command.Execute(null);
            }
            catch(Exception)
            {

            }
            
        }

        private void PeriodStartExportLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                dynamic details = RootControl.DataContext;
                // This handler follows the same pattern as the half-step link, but resolves the
                // period-start export command.
                ICommand command = (ICommand)details.LaunchGanttExportForPeriodStartCommand;
                command.Execute(null);
            }
            catch (Exception)
            {

            }
        }
    }
}
