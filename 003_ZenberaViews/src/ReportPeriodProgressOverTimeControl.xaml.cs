/*
 * Handles left clicks on activity items in the progress-over-time report: the clicked item's
 * entryId either switches the scheduling mode or activates that activity through commands on the
 * root view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenbera.Shared;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;

namespace Zenbera.Views;
public partial class ReportPeriodProgressOverTimeControl : UserControl
{
    public ReportPeriodProgressOverTimeControl() => InitializeComponent();

    private void Activity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Both lookups use dynamic binding, so a data item or view model lacking these members
            // throws at run time and the catch below ignores the click.
            dynamic entryId = ((dynamic)((FrameworkElement)sender).DataContext).entryId;
            dynamic vm = RootControl.DataContext;
            ICommand forwardPassMode;
            // The values -2 and -1 select a forward-pass mode instead of naming an activity.
            if (entryId == -2)
            {
                forwardPassMode = (ICommand)vm.GoToSchedulingModeChange;
                forwardPassMode.Execute(ForwardPassMode.SDA);
            }
            else if (entryId == -1)
            {
                forwardPassMode = (ICommand)vm.GoToSchedulingModeChange;
                forwardPassMode.Execute(ForwardPassMode.P6);
            }
            else
            {
                ICommand activityVm = (ICommand)vm.ActivateActivityCommand;
                // Any other id is wrapped as a present optional value, and the view zooms to the
                // selected timeline interval.
                activityVm.Execute(new ActivateActivityCommandOptions(FSharpValueOption<int>.NewValueSome(entryId), ActivityFocusBehavior.ZoomToSelectedTimelineInterval));
            }
        }
        catch (Exception)
        {
        }
    }
}
