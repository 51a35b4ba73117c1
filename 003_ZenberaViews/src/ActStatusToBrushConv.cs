/*
 * Maps an activity status to one of three brushes set from markup, with orange for any other
 * status value.
 */
using System.Windows.Media;
using Zenbera.Shared;

namespace Zenbera.Views;
class ActStatusToBrushConv : OneWayConv<ActivityStatus, Brush>
{
    public Brush UnstartedBrush
    {
        get; set;
    }

    public Brush InProgressBrush
    {
        get; set;
    }

    public Brush CompleteBrush
    {
        get; set;
    }

    /// <summary>
    /// A brush property left unset gives null here, while a status outside the three named cases
    /// gives orange.
    /// </summary>
    protected override Brush Convert(ActivityStatus input) =>
        input switch
        {
            ActivityStatus.Unstarted => UnstartedBrush,
            ActivityStatus.InProgress => InProgressBrush,
            ActivityStatus.Complete => CompleteBrush,

            _ => Brushes.Orange
        };
}
