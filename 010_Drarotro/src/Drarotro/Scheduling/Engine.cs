/*
 * Computes each activity's logical early dates in a forward scheduling pass, reading relationship
 * and activity attributes from packed integer fields through small bit-extraction helpers.
 * computeLogicalDatesP6ProgressOverride walks an activity's contiguous run of predecessor
 * relationships and turns each active one into a driving date, using the lag calendar chosen by
 * getLagCalendarInline. For each relationship it records that date, an active flag and a remaining
 * lag, and it folds start-type and finish-type links into separate bounds. External early starts
 * and suspensions can raise the start bound. coerceAndStoreLogicalDates then collapses milestone
 * dates and writes the result into the shared ForwardPassOutput arrays, so predecessors' remaining
 * early dates must already be filled in.
 */
using System;

using UtilFs;
using UtilFs.Collections;
using Drarotro;
using Drarotro.Shared;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// Top two bits of the packed relationship word: the exists flag (bit 31) and the ignored
        /// flag (bit 30). Masking with this and comparing to RelExistsNotIgnored (bit 31 only)
        /// accepts a relationship only when it exists and is not ignored.
        /// </summary>
        private const int RelExistsIgnoredMask = unchecked((int)0xC0000000);
        private const int RelExistsNotIgnored = int.MinValue;
        private const int RelHasLagBit = 0x20000000;
        private const int RelIsFinalBit = 0x08000000;
        /// <summary>
        /// The low 25 bits hold the relationship id, which indexes lags, remLags and the
        /// per-relationship output arrays. Bits 25 and 26 (RelTypeShift, RelTypeMask) hold the
        /// type. Example: 0x80000000 | (1 &lt;&lt; 25) | 5 is active, with type value 1 and id 5.
        /// </summary>
        private const int RelIdMask = 0x01FFFFFF;
        private const int RelTypeShift = 25;
        private const int RelTypeMask = 3;
        /// <summary>
        /// The activity word packs the type in its low three bits and the predecessor offset above
        /// them. For example, a packed value of 42 gives type value 2 and offset 5.
        /// </summary>
        private const int ActivityTypeMask = 7;
        private const int PredsOffsetShift = 3;
        /// <summary>
        /// Bit flags in the activity's combined flags word, tested in
        /// computeLogicalDatesP6ProgressOverride.
        /// </summary>
        private const int ActHasSuspensionBit = 1;
        private const int ActHasExternalEarlyStartBit = 2;

        private static bool relIsActive(RelationshipInputs rel) =>
            (rel.exists_ignored_hasLag_unused_isFinal_relType_id & RelExistsIgnoredMask) == RelExistsNotIgnored;

        private static bool relHasLag(RelationshipInputs rel) =>
            (rel.exists_ignored_hasLag_unused_isFinal_relType_id & RelHasLagBit) != 0;

        private static bool relIsFinal(RelationshipInputs rel) =>
            (rel.exists_ignored_hasLag_unused_isFinal_relType_id & RelIsFinalBit) != 0;

        private static int relIdOf(RelationshipInputs rel) =>
            rel.exists_ignored_hasLag_unused_isFinal_relType_id & RelIdMask;

        private static RelationshipType relTypeOf(RelationshipInputs rel) =>
            (RelationshipType)((rel.exists_ignored_hasLag_unused_isFinal_relType_id >> RelTypeShift) & RelTypeMask);

        private static ActivityType activityTypeOf(ActivityInputs activity) =>
            (ActivityType)(activity.predsOffset_activityType & ActivityTypeMask);

        /// <summary>
        /// The arithmetic shift keeps the sign, so a negative packed value yields a negative
        /// offset, which the pass reads as having no predecessors.
        /// </summary>
        private static int predsOffsetOf(ActivityInputs activity) =>
            activity.predsOffset_activityType >> PredsOffsetShift;

        /// <summary>
        /// Picks the calendar that lag minutes are counted on, according to the schedule's
        /// lagCalendarMode. ProjectDefaultCalendar requires projectDefaultCalendarId to have a
        /// value, because .Value on an empty nullable throws. Any mode other than the four handled
        /// ones throws.
        /// </summary>
        public static ReferenceProcessedCalendar getLagCalendarInline<T>(ScheduleInputs<T> schedule, ActivityInputs pred, ActivityInputs succ)
        {
            switch (schedule.lagCalendarMode)
            {
                case LagCalendarMode.PredecessorCalendar:
                    return schedule.calendars.rawArrayUnsafe[pred.calendarId];
                case LagCalendarMode.SuccessorCalendar:
                    return schedule.calendars.rawArrayUnsafe[succ.calendarId];
                case LagCalendarMode.TwentyFourHourCalendar:
                    return schedule.calendar24hr;
                case LagCalendarMode.ProjectDefaultCalendar:
                    return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalendarId.Value];
                default:
                    throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Same selection as getLagCalendarInline; it is used by computeRemainingLagWithInputs.
        /// </summary>
        public static ReferenceProcessedCalendar getLagCalendar<T>(ScheduleInputs<T> schedule, ActivityInputs pred, ActivityInputs succ)
        {
            switch (schedule.lagCalendarMode)
            {
                case LagCalendarMode.PredecessorCalendar:
                    return schedule.calendars.rawArrayUnsafe[pred.calendarId];
                case LagCalendarMode.SuccessorCalendar:
                    return schedule.calendars.rawArrayUnsafe[succ.calendarId];
                case LagCalendarMode.TwentyFourHourCalendar:
                    return schedule.calendar24hr;
                case LagCalendarMode.ProjectDefaultCalendar:
                    return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalendarId.Value];
                default:
                    throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Returns how much of a predecessor link's lag is still to elapse at the data date, and 0
        /// for inactive or lag-free links. Finish-start links are worked out here; other types go
        /// to computeRemainingLagOtherRelTypes.
        /// </summary>
        public static int computeRemainingLagWithInputs<T>(ScheduleInputs<T> schedule, ActivityInputs activity, RelationshipInputs predRelationship)
        {
            if (!relIsActive(predRelationship) || !relHasLag(predRelationship))
                return 0;

            var predId = predRelationship.relatedId;
            var lag = schedule.lags.rawArrayUnsafe[relIdOf(predRelationship)];
            var pred = schedule.activities.rawArrayUnsafe[predId];
            // The type is corrected for milestone predecessors first, so a finish-start link from
            // a start milestone is treated as start-start and takes the other-type path.
            var relType = correctRelTypeForPredType(activityTypeOf(pred), relTypeOf(predRelationship));
            var calendar = getLagCalendar(schedule, pred, activity);

            if (relType == RelationshipType.FinishStart)
            {
                // int.MaxValue marks a missing actual date, so when both ends have actually
                // finished no lag remains.
                if (activity.actualFinishR < int.MaxValue && pred.actualFinishR < int.MaxValue)
                    return 0;
                // Example: a lag of 480 with 120 working minutes between the predecessor's actual
                // finish and the data date leaves 360. With 600 minutes elapsed, Math.Max clamps
                // the result to 0.
                if (pred.actualFinishR <= schedule.dataDate)
                    return Math.Max(0, lag - calendar.GetWorkingMinutesBetween(pred.actualFinishR, schedule.dataDate));
                return lag;
            }

            return computeRemainingLagOtherRelTypes(schedule, activity, lag, pred, relType, calendar, null);
        }

        /// <summary>
        /// A milestone keeps one meaningful date. The later of the two inputs becomes the start for
        /// a start milestone or the finish for a finish milestone, and the other slot becomes
        /// int.MinValue. Example: a start milestone given (100, 90) stores and returns (100,
        /// int.MinValue).
        /// </summary>
        internal static (int, int) coerceAndStoreLogicalDates(ForwardPassOutput output, ActivityInputs activity, int logicalStart, int logicalFinish)
        {
            (int, int) coerced;
            switch (activityTypeOf(activity))
            {
                case ActivityType.StartMilestone:
                    coerced = (Math.Max(logicalStart, logicalFinish), int.MinValue);
                    break;
                case ActivityType.FinishMilestone:
                    coerced = (int.MinValue, Math.Max(logicalStart, logicalFinish));
                    break;
                default:
                    coerced = (logicalStart, logicalFinish);
                    break;
            }
            var (start, finish) = coerced;
            output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = start;
            output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id] = finish;
            return (start, finish);
        }

        /// <summary>
        /// A start milestone has no finish of its own, so finish-based links from it are read from
        /// its start. A finish milestone maps start-based links to finish-based ones. Other
        /// activity types and link types pass through unchanged.
        /// </summary>
        internal static RelationshipType correctRelTypeForPredType(ActivityType predActType, RelationshipType relType)
        {
            switch (predActType)
            {
                case ActivityType.StartMilestone:
                    switch (relType)
                    {
                        case RelationshipType.FinishStart: return RelationshipType.StartStart;
                        case RelationshipType.FinishFinish: return RelationshipType.StartFinish;
                        default: return relType;
                    }
                case ActivityType.FinishMilestone:
                    switch (relType)
                    {
                        case RelationshipType.StartStart: return RelationshipType.FinishStart;
                        case RelationshipType.StartFinish: return RelationshipType.FinishFinish;
                        default: return relType;
                    }
                default:
                    return relType;
            }
        }

        /// <summary>
        /// Both bounds start at int.MinValue, so an activity with no active predecessors, external
        /// start or suspension gets int.MinValue bounds before milestone coercion.
        /// </summary>
        internal static (int, int) computeLogicalDatesP6ProgressOverride<T>(ScheduleInputs<T> schedule, ActivityInputs activity, ForwardPassOutput output)
        {
            var startBound = int.MinValue;
            var finishBound = int.MinValue;
            var dataDate = output.inputDataDate;
            var remLags = schedule.remLags;
            var drivingDates = output.relDrivingDates;
            var retainedAncestorFlags = output.actRetainedAncestorFlags;
            var drivingDateIsActive = output.relDrivingDateIsActive;

            // Predecessors are stored contiguously from this offset. The loop stops after the
            // relationship whose final bit is set, and a negative offset skips the loop entirely.
            var index = predsOffsetOf(activity);
            var hasMore = index >= 0;
            while (hasMore)
            {
                var rel = schedule.predecessorRelationships.rawArrayUnsafe[index];
                var relId = relIdOf(rel);
                // Inactive links have their slots set to int.MinValue, not active and zero lag,
                // and they contribute to neither bound.
                if (!relIsActive(rel))
                {
                    drivingDates.rawArrayUnsafe[relId] = int.MinValue;
                    drivingDateIsActive.rawArrayUnsafe[relId] = false;
                    remLags.rawArrayUnsafe[relId] = 0;
                }
                else
                {
                    var predId = rel.relatedId;
                    var pred = schedule.activities.rawArrayUnsafe[predId];
                    var relType = correctRelTypeForPredType(activityTypeOf(pred), relTypeOf(rel));

                    int date;
                    bool isActive;
                    int remLag;
                    if (relType == RelationshipType.FinishStart || relType == RelationshipType.FinishFinish)
                    {
                        // Finish-type links drive from the predecessor's remaining early finish,
                        // which must already be computed for predId.
                        var predFinish = output.actRemEarlyFinishes.rawArrayUnsafe[predId];
                        if (relHasLag(rel))
                        {
                            var lag = schedule.lags.rawArrayUnsafe[relId];
                            var calendar = getLagCalendarInline(schedule, pred, activity);
                            date = applyLag(predFinish, lag, calendar);
                            // The remaining lag follows the same rules as
                            // computeRemainingLagWithInputs uses for finish-start links.
                            if (pred.actualFinishR < int.MaxValue && activity.actualFinishR < int.MaxValue)
                                remLag = 0;
                            else if (pred.actualFinishR <= dataDate)
                                remLag = Math.Max(0, lag - calendar.GetWorkingMinutesBetween(pred.actualFinishR, dataDate));
                            else
                                remLag = lag;
                            // The link stays active while the predecessor is unfinished or while
                            // the lagged date still lies after the data date.
                            isActive = pred.actualFinishR >= int.MaxValue || date > dataDate;
                        }
                        else
                        {
                            date = predFinish;
                            isActive = pred.actualFinishR >= int.MaxValue;
                            remLag = 0;
                        }
                    }
                    else
                    {
                        if (relHasLag(rel))
                        {
                            var lag = schedule.lags.rawArrayUnsafe[relId];
                            var calendar = getLagCalendarInline(schedule, pred, activity);
                            // A started predecessor drives from its actual start, capped at the
                            // data date; otherwise it drives from its remaining early start.
                            var predStart = pred.actualStartR < int.MaxValue
                                ? Math.Min(dataDate, pred.actualStartR)
                                : output.actRemEarlyStarts.rawArrayUnsafe[predId];
                            date = applyLag(predStart, lag, calendar);
                            // Remaining lag is zero once the successor has finished and the
                            // predecessor has started. Otherwise, lag elapsed since an actual
                            // start on or before the data date is deducted, clamped at zero.
                            if (activity.actualFinishR < int.MaxValue && pred.actualStartR < int.MaxValue)
                                remLag = 0;
                            else if (pred.actualStartR <= dataDate)
                                remLag = Math.Max(0, lag - calendar.GetWorkingMinutesBetween(pred.actualStartR, dataDate));
                            else
                                remLag = lag;
                            isActive = pred.actualStartR >= int.MaxValue || date > dataDate;
                        }
                        else if (pred.actualStartR < int.MaxValue)
                        {
                            // Without lag, a started predecessor gives a fixed, inactive date,
                            // while an unstarted one stays active at its remaining early start.
                            date = Math.Min(dataDate, pred.actualStartR);
                            isActive = false;
                            remLag = 0;
                        }
                        else
                        {
                            date = output.actRemEarlyStarts.rawArrayUnsafe[predId];
                            isActive = true;
                            remLag = 0;
                        }
                    }

                    drivingDates.rawArrayUnsafe[relId] = date;
                    drivingDateIsActive.rawArrayUnsafe[relId] = isActive;
                    remLags.rawArrayUnsafe[relId] = remLag;

                    // Finish-start and start-start links constrain the successor's start, while
                    // finish-finish and start-finish links constrain its finish. Each bound keeps
                    // the latest date seen.
                    if (relType == RelationshipType.FinishStart || relType == RelationshipType.StartStart)
                        startBound = Math.Max(startBound, date);
                    else
                        finishBound = Math.Max(finishBound, date);
                }

                index = index + 1;
                // The final flag is read from the relationship just processed, so that
                // relationship is handled before the loop ends.
                hasMore = !relIsFinal(rel);
            }

            // An external early start can only raise the start bound, never lower it.
            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & ActHasExternalEarlyStartBit) != 0)
            {
                ExternalEarlyStartDate externalStart = schedule.activityExternalEarlyStarts[activity.id];
                startBound = Math.Max(startBound, externalStart.Date);
            }

            // With a suspension, the start bound is raised to at least the second element of the
            // activity's suspend/resume pair.
            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & ActHasSuspensionBit) != 0)
            {
                var suspendResume = schedule.activitySuspendResumeDates[activity.id];
                startBound = Math.Max(startBound, suspendResume.Item2);
            }

            // This activity's retained ancestor flags are reset to their default on every call.
            retainedAncestorFlags.rawArrayUnsafe[activity.id] = default(ActivityRetainedAncestorFlags);

            // Milestone collapsing and storing into actLogicalEarlyStarts and
            // actLogicalEarlyFinishes happen in coerceAndStoreLogicalDates, which also returns the
            // pair.
            return coerceAndStoreLogicalDates(output, activity, startBound, finishBound);
        }
    }
}
