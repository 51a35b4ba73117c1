/*
 * Attached property that, when set on a TextBlock, replaces the block's inline text with a short
 * English label chosen by the runtime type of the assigned details object. Assigning a value makes
 * WPF run DescriptionPropertyChanged, which clears the existing inlines and then appends one or
 * more text pieces. Targets other than TextBlock are ignored. A null value, or a type with no
 * matching case, leaves the block empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zenbera.Shared;


namespace Zenbera.Views;

internal class TimelineNodeDetailsDescriptionGenerator
{


    #region Exposed Properties

    /// <summary>
    /// Registered as attached so XAML can set it on any element. The default is null, and the
    /// callback runs only when the effective value changes, so assigning the same object again does
    /// not rebuild the text.
    /// </summary>
    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.RegisterAttached(
            "Description",
            typeof(ITimelineNodeDetails),
            typeof(TimelineNodeDetailsDescriptionGenerator), 
            new FrameworkPropertyMetadata(
                null,
                DescriptionPropertyChanged));

    /// <summary>
    /// SetX/GetX static pair following the WPF attached-property convention, which XAML needs for
    /// the attribute syntax. It accepts any DependencyObject, but only a TextBlock ends up showing
    /// text.
    /// </summary>
    public static void SetDescription(DependencyObject textBlock, ITimelineNodeDetails value)
    {
        textBlock.SetValue(DescriptionProperty, value);
    }

    public static ITimelineNodeDetails GetDescription(DependencyObject textBlock)
    {
        // The cast holds because the registered property type limits stored values to
        // ITimelineNodeDetails or null.
        return (ITimelineNodeDetails)textBlock.GetValue(DescriptionProperty);
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// Setting FontWeight explicitly on the Run makes it draw at normal weight even if the
    /// containing TextBlock is bold.
    /// </summary>
    private static Run getRun(string text)
    {
        var run = new Run 
        { 
            Text = text,
            FontWeight = FontWeights.Normal
        };
        return run;
    }


    private static void DescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Values set on non-TextBlock elements are still stored, but nothing is rendered for them.
        if (d is not TextBlock textBlock)
        {
            return;
        }

        var textBlockInlines = textBlock.Inlines;  
        // Clearing first makes each change a replacement rather than an append. Because of this, a
        // null or unmatched new value leaves the block blank.
        textBlockInlines.Clear();

        // Cases are tested top to bottom and the first type match wins. Group and single variants
        // are separate types, with plural labels for groups and singular labels for single items.
        switch (e.NewValue)
        {
            case TimelinePeriodDetails periodDetails:
                // Example: periodNumber 3 yields "Period 3".
                textBlockInlines.Add($"Period {periodDetails.periodNumber}");
                break;
            
            case PeriodBeginInstantDetails beginInstantDetails:
                textBlockInlines.Add($"Start of Period {beginInstantDetails.periodNumber}");
                break;

            case ProgressIntervalEventDetails progressIntervalDetails:
                // Each fragment becomes its own Run in order, with no separator added. Fragments
                // "A" and "B" therefore render as "AB", so any spacing must come from the
                // fragments themselves.
                foreach (var textFragment in progressIntervalDetails.title)
                {
                    textBlockInlines.Add(textFragment.text);
                }
                break;

            case ScheduleRevisedEventDetails:
                textBlock.Inlines.Add("Schedule Revisions");
                break;

            case ForwardPassModeChangedDetails forwardPassModeDetails:
                // When changedToP6 is true the text is "Scheduling Mode Changed To P6"; when false
                // it is "Scheduling Mode Changed To SDA".
                var mode = forwardPassModeDetails.changedToP6 ? "P6" : "SDA";
                textBlock.Inlines.Add($"Scheduling Mode Changed To {mode}");
                break;
            
            case NetworkRevisedGroupDetails:
                textBlock.Inlines.Add("Network Revised");
                break;

            case NetworkRevisedWithInversionGroupDetails:
                textBlock.Inlines.Add("Network Revised with Inversion");
                break;

            case NetworkRevisedDetails networkRevisedDetails:
                // When hasInversion is false the result is "Network Revision Batch"; when true it
                // is "Network Revision with Inversion".
                var revisionMode = networkRevisedDetails.hasInversion ? "with Inversion" : "Batch";
                textBlock.Inlines.Add($"Network Revision {revisionMode}");
                break;

            case CalendarDefinitionRevisedGroupDetails _:
                textBlock.Inlines.Add("Calendar Definitions Revised");
                break;

            case CalendarDefinitionRevisedDetails _:
                textBlock.Inlines.Add("Calendar Definition Revised");
                break;

            case CalendarAssignmentRevisedGroupDetails _:
                textBlock.Inlines.Add("Calendar Assignments Revised");
                break;

            case CalendarAssignmentRevisedDetails _:
                textBlock.Inlines.Add("Calendar Assignment Revised");
                break;

            case ActivityTypeRevisedGroupDetails _:
                textBlock.Inlines.Add("Activity Types Revised");
                break;

            case ActivityTypeRevisedDetails _:
                textBlock.Inlines.Add("Activity Type Revised");
                break;

            case ConstraintRevisedGroupDetails _:
                textBlock.Inlines.Add("Constraints Revised");
                break;

            case ConstraintRevisedDetails _:
                textBlock.Inlines.Add("Constraint Revised");
                break;

            case ActualStartRevisedGroupDetails _:
                textBlock.Inlines.Add("Actual Starts Revised Inappropriately");
                break;

            case ActualStartRevisedDetails _:
                textBlock.Inlines.Add("Actual Start Revised Inappropriately");
                break;

            case ActualFinishRevisedGroupDetails _:
                textBlock.Inlines.Add("Actual Finishes Revised Inappropriately");
                break;

            case ActualFinishRevisedDetails _:
                textBlock.Inlines.Add("Actual Finish Revised Inappropriately");
                break;

            case RemainingDurationRevisedGroupDetails _:
                textBlock.Inlines.Add("Remaining Durations Revised");
                break;

            case RemainingDurationRevisedDetails _:
                textBlock.Inlines.Add("Remaining Duration Revised");
                break;

            case SuspendResumeRevisedGroupDetails _:
                textBlock.Inlines.Add("Suspend/Resume Dates Revised");
                break;

            case SuspendResumeRevisedDetails _:
                textBlock.Inlines.Add("Suspend/Resume Dates Revised");
                break;

            case WbsAssignmentRevisedGroupDetails _:
                textBlock.Inlines.Add("WBS Assignments Revised");
                break;

            case WbsAssignmentRevisedDetails _:
                textBlock.Inlines.Add("WBS Assignment Revised");
                break;

            case ActivityNameRevisedGroupDetails _:
                textBlock.Inlines.Add("Activities Renamed");
                break;

            case ActivityNameRevisedDetails _:
                textBlock.Inlines.Add("Activity Renamed");
                break;

            case LagRevisedGroupDetails _:
                textBlock.Inlines.Add("Lags Revised");
                break;

            case LagRevisedDetails _:
                textBlock.Inlines.Add("Lag Revised");
                break;

            case WbsNodeAddedOrRemovedGroupDetails _:
                textBlock.Inlines.Add("WBS Revised");
                break;

            case WbsNodeAddedOrRemovedDetails wbsNodeAddedOrRemovedDetails:
                // When isAdded is false the label reads "WBS Node Removed"; when true it reads
                // "WBS Node Added".
                var addedOrRemoved = wbsNodeAddedOrRemovedDetails.isAdded ? "Added" : "Removed";
                textBlock.Inlines.Add($"WBS Node {addedOrRemoved}");
                break;

            case WbsNodeNameRevisedGroupDetails _:
                textBlock.Inlines.Add("WBS Nodes Renamed");
                break;

            // This is the last case. Any details type not listed here matches nothing, so the
            // inlines stay empty after the earlier Clear.
            case WbsNodeNameRevisedDetails _:
                textBlock.Inlines.Add("WBS Node Renamed");
                break;
        }
    }

    #endregion
}
