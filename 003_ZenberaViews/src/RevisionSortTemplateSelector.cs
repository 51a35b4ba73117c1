/*
 * Chooses a data template for an item that is a RevisionKind. Each of the listed kinds has its own
 * template property, set from markup, and SelectTemplate returns the property that matches the
 * item. WPF calls SelectTemplate as it builds each item's container and passes in the bound item.
 * Anything that is not a RevisionKind gets no template from this selector.
 */
using System.Windows;
using System.Windows.Controls;
using Zenbera.Shared;

namespace Zenbera.Views;
class RevisionSortTemplateSelector : DataTemplateSelector
{
    public DataTemplate StructureChanged
    {
        get; set;
    }
    public DataTemplate StructureInverted
    {
        get; set;
    }
    public DataTemplate CalendarDefinitionRevised
    {
        get; set;
    }
    public DataTemplate CalendarReassigned
    {
        get; set;
    }
    public DataTemplate ActivityTypeChanged
    {
        get; set;
    }
    public DataTemplate ConstraintChanged
    {
        get; set;
    }
    public DataTemplate ActualStartImproperlyChanged
    {
        get; set;
    }
    public DataTemplate ActualFinishImproperlyChanged
    {
        get; set;
    }
    public DataTemplate ForecastDurationChanged
    {
        get; set;
    }
    public DataTemplate SuspendResumeChanged
    {
        get; set;
    }
    public DataTemplate ExternalEarlyStartChanged
    {
        get; set;
    }
    public DataTemplate ExternalPredecessorModified
    {
        get; set;
    }
    public DataTemplate ActivityWbsNodeChanged
    {
        get; set;
    }
    public DataTemplate ActivityNameChanged
    {
        get; set;
    }
    public DataTemplate LagChanged
    {
        get; set;
    }
    public DataTemplate WbsNodeNameChanged
    {
        get; set;
    }

    /// <summary>
    /// The result is null in three cases: the item is not a RevisionKind, its value is not one of
    /// the sixteen kinds listed in the switch, or the matching property was never set. Any other
    /// RevisionKind value falls to the null arm, so a new kind needs its own property and switch
    /// arm to get a template.
    /// </summary>
    public override DataTemplate? SelectTemplate(object? item, DependencyObject? container)
    {
        if (item is RevisionKind revisionKind )
            return revisionKind switch
            {
                RevisionKind.StructureChanged => this.StructureChanged,
                RevisionKind.StructureInverted => this.StructureInverted,
                RevisionKind.CalendarDefinitionRevised => this.CalendarDefinitionRevised,
                RevisionKind.CalendarReassigned => this.CalendarReassigned,
                RevisionKind.ActivityTypeChanged => this.ActivityTypeChanged,
                RevisionKind.ConstraintChanged => this.ConstraintChanged,
                RevisionKind.ActualStartImproperlyChanged => this.ActualStartImproperlyChanged,
                RevisionKind.ActualFinishImproperlyChanged => this.ActualFinishImproperlyChanged,
                RevisionKind.ForecastDurationChanged => this.ForecastDurationChanged,
                RevisionKind.SuspendResumeChanged => this.SuspendResumeChanged,
                
                RevisionKind.ExternalEarlyStartChanged => this.ExternalEarlyStartChanged,
                RevisionKind.ExternalPredecessorModified => this.ExternalPredecessorModified,

                RevisionKind.ActivityWbsNodeChanged => this.ActivityWbsNodeChanged,
                RevisionKind.ActivityNameChanged => this.ActivityNameChanged,
                
                RevisionKind.LagChanged => this.LagChanged,
                RevisionKind.WbsNodeNameChanged => this.WbsNodeNameChanged,

                _ => null,
            };

        // This line is reached for null items as well as for items of other types, because the
        // type pattern fails on null.
        return null;
    }

}
