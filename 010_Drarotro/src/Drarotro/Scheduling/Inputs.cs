using System.Collections.Generic;
using Drarotro.Shared;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    /// <summary>
    /// One activity packed for the engine. Times are real-time minutes from the schedule's base
    /// midnight; int.MaxValue means no actual date. predsOffset_activityType holds the activity
    /// type in bits 0-2 and, above them, the signed index of its first predecessor relationship
    /// (negative: none). The flag word is read from its lowest bit: 1 hasSuspension,
    /// 2 hasExternalEarlyStart, 4 isConstrained, 8 wasStartedInFuture, 16 wasFinishedInFuture,
    /// 32 stableOnFinishMinutes, 64 isDissolved, 128 isExempt.
    /// </summary>
    public readonly record struct ActivityInputs(
        int id,
        int calendarId,
        int actualStartR,
        int actualFinishR,
        int predsOffset_activityType,
        int hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt);

    /// <summary>
    /// One predecessor relationship. The word holds, from the top bit: exists, ignored, hasLag,
    /// unused, isFinal (last of its activity's run), the relationship type (bits 25-26) and the
    /// relationship id (bits 0-24).
    /// </summary>
    public readonly record struct RelationshipInputs(int relatedId, int exists_ignored_hasLag_unused_isFinal_relType_id);

    public readonly record struct ExternalEarlyStartDate(int Date);

    [System.Flags]
    public enum ActivityRetainedAncestorFlags
    {
    }

    public readonly struct StableOnFinishMinuteSwitchback
    {
    }

    public enum ForwardPassMode
    {
        SDA,
        P6
    }

    public sealed record ScheduleInputs<T>(
        LagCalendarMode lagCalendarMode,
        TypedIndexArray<ReferenceProcessedCalendar> calendars,
        ReferenceProcessedCalendar calendar24hr,
        int? projectDefaultCalendarId,
        int dataDate,
        TypedIndexArray<ActivityInputs> activities,
        TypedIndexArray<RelationshipInputs> predecessorRelationships,
        TypedIndexArray<int> lags,
        TypedIndexArray<int> remLags,
        Dictionary<int, ExternalEarlyStartDate> activityExternalEarlyStarts,
        Dictionary<int, (int suspend, int resume)> activitySuspendResumeDates);

    public sealed record ForwardPassOutput(
        int inputDataDate,
        TypedIndexArray<int> actLogicalEarlyStarts,
        TypedIndexArray<int> actLogicalEarlyFinishes,
        TypedIndexArray<int> actRemEarlyStarts,
        TypedIndexArray<int> actRemEarlyFinishes,
        TypedIndexArray<int> relDrivingDates,
        TypedIndexArray<bool> relDrivingDateIsActive,
        TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags);

    public sealed class Activity
    {
        public Activity(ActivityType type)
        {
            Type = type;
        }

        public ActivityType Type { get; }
    }
}

namespace Drarotro.Cs
{
    using Drarotro.Scheduling;

    public readonly record struct Relationship(int PredecessorIndex);

    /// <summary>
    /// Activities with, at the same index, the relationships to their predecessors.
    /// </summary>
    public sealed record Schedule(TypedIndexArray<Activity> Activities, TypedIndexArray<Relationship[]> ActivityRelationships);
}
