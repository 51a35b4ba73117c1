using Microsoft.FSharp.Core;

namespace Drarotro
{
    /// <summary>
    /// Kept in the low three bits of ActivityInputs.predsOffset_activityType.
    /// </summary>
    public enum ActivityType
    {
        TaskDependent,
        ResourceDependent,
        LevelOfEffort,
        StartMilestone,
        FinishMilestone,
        WBSSummary
    }

    /// <summary>
    /// The first four are kept in two bits of a relationship word; None only marks "no
    /// relationship" on screen.
    /// </summary>
    public enum RelationshipType
    {
        FinishStart,
        StartStart,
        FinishFinish,
        StartFinish,
        None
    }

    public sealed record WbsNode(int Id, string ShortCode, string Name, FSharpValueOption<int> ParentNodeId);
}

namespace Drarotro.Shared
{
    /// <summary>
    /// The calendar on which relationship lags are counted.
    /// </summary>
    public enum LagCalendarMode
    {
        PredecessorCalendar,
        SuccessorCalendar,
        TwentyFourHourCalendar,
        ProjectDefaultCalendar
    }
}
