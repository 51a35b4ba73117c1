/*
 * Builds progress arrows that show how each activity's dates moved between a period-start schedule
 * and a half-step schedule, then places them on rescheduled bars and grades their effect on a
 * target finish. determineProgressArrowsSRD compares each activity's dates in both snapshots by
 * status pair and appends arrows to flat lists, with a lookup of each activity's run of arrows.
 * analyzeProgress fills pooled outputs with a baseline run without arrows and a run with all
 * arrows, and takes the target finish of each. It then grades every arrow against those two
 * finishes. schedule and computeArrowImpact chain a forward pass, arrow placement and a backward
 * pass on shared outputs objects.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Drarotro;
using Drarotro.Scheduling;
using Drarotro.Scheduling.Calendars;
using UtilFs.Collections;
using static Zenbera.Arrows.Core;

namespace Zenbera.Core {

    public static partial class BasicAnalysis {

        #region progress arrows

        /// <summary>
        /// Backing counter for progressArrowsId. determineProgressArrowsSRD increments it with
        /// Interlocked.Increment, so each ProgressArrows result gets a new id; starting from the
        /// default of zero, the first id handed out is 1 unless the setter has changed the counter.
        /// </summary>
        private static int progressArrowsIdCounter;

        /// <summary>
        /// The activity type sits in the low three bits of predsOffset_activityType, so masking
        /// with 7 yields a value from 0 to 7 whatever the upper bits hold.
        /// </summary>
        private static ActivityType activityType(ActivityInputs act) => (ActivityType)(act.predsOffset_activityType & 7);

        /// <summary>
        /// Tests one bit of the packed flag word and is true when any bit of the mask is set.
        /// Callers in this file pass the single-bit masks 64 and 128.
        /// </summary>
        private static bool activityFlag(ActivityInputs act, int mask) =>
            (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & mask) != 0;

        /// <summary>
        /// int.MaxValue marks a missing actual date, and the actual finish is tested first. An
        /// activity with both dates set is Complete, one with only an actual start is Started, and
        /// one with neither is NotStarted.
        /// </summary>
        private static ActivityStatus activityStatus(ActivityInputs act) =>
            act.actualFinishR < int.MaxValue ? ActivityStatus.Complete
            : act.actualStartR < int.MaxValue ? ActivityStatus.Started
            : ActivityStatus.NotStarted;

        /// <summary>
        /// The arrow type occupies the bits from 28 upward of the packed arrow word. The shift is
        /// arithmetic and the byte cast keeps the low eight bits of the shifted value.
        /// </summary>
        private static ProgressArrowType arrowTypeOf(int word) => (ProgressArrowType)(byte)(word >> 28);

        /// <summary>
        /// Rewrites a relationship type so that it only names endpoints a milestone has: a start
        /// milestone keeps just its start side and a finish milestone just its finish side. The
        /// predecessor side is corrected first and the successor side second. Example: FinishStart
        /// from a StartMilestone becomes StartStart, and if the successor is a FinishMilestone that
        /// StartStart then becomes StartFinish. When neither end is a milestone the type passes
        /// through unchanged.
        /// </summary>
        internal static RelationshipType correctRelTypeForPredType(ActivityType predActType, RelationshipType relType, ActivityType succActType) {
            RelationshipType v = predActType switch {
                ActivityType.StartMilestone => relType switch {
                    RelationshipType.FinishStart => RelationshipType.StartStart,
                    RelationshipType.FinishFinish => RelationshipType.StartFinish,
                    _ => relType
                },
                ActivityType.FinishMilestone => relType switch {
                    RelationshipType.StartStart => RelationshipType.FinishStart,
                    RelationshipType.StartFinish => RelationshipType.FinishFinish,
                    _ => relType
                },
                _ => relType
            };

            // The successor correction is applied to the already corrected value v, so both
            // rewrites compose. A FinishFinish into a StartMilestone becomes FinishStart, and a
            // StartStart into a FinishMilestone becomes StartFinish.
            return succActType switch {
                ActivityType.StartMilestone => v switch {
                    RelationshipType.FinishFinish => RelationshipType.FinishStart,
                    RelationshipType.StartFinish => RelationshipType.StartStart,
                    _ => v
                },
                ActivityType.FinishMilestone => v switch {
                    RelationshipType.FinishStart => RelationshipType.FinishFinish,
                    RelationshipType.StartStart => RelationshipType.StartFinish,
                    _ => v
                },
                _ => v
            };
        }

        /// <summary>
        /// For each lagged predecessor relationship, computes the lag in working minutes that the
        /// relationship has once progress is applied, keyed by relationship id. The predecessor's
        /// related date comes from actuals capped at the data date, or from forward-pass remaining
        /// early dates. A proposed successor start is derived from the lag or the remaining lag,
        /// and the signed working minutes between the related date and that start are stored.
        /// Dictionary.Add throws if the same relationship id is reached twice.
        /// </summary>
        internal static Dictionary<int, int> computeAtCompleteLags<a>(ScheduleInputs<a> inputs, ScheduleCalculationOutputs outputs) {
            // All arrays read below are indexed by raw activity or relationship id through
            // rawArrayUnsafe, so the ids held in the inputs must lie within their lengths.
            int dataDate = inputs.dataDate;
            int[] topoSortedActivityIds = inputs.topoSortedActivityIds;

            TypedIndexArray<ActivityInputs> activities = inputs.activities;
            TypedIndexArray<ProcessedCalendar> calendars = inputs.calendars;
            TypedIndexArray<int> remStarts = outputs.forwardPass.actRemEarlyStarts;
            TypedIndexArray<int> remFinishes = outputs.forwardPass.actRemEarlyFinishes;
            TypedIndexArray<int> lags = inputs.lags;
            TypedIndexArray<int> remLags = inputs.remLags;
            TypedIndexArray<int> logicalStarts = outputs.forwardPass.actLogicalEarlyStarts;

            Dictionary<int, int> v = new();

            // Activities are visited in topological order. Each entry only reads forward-pass
            // outputs that already exist, so the order affects the insertion order of the
            // dictionary but no computed value.
            for (var i = 0; i < topoSortedActivityIds.Length; i += 1) {
                var act = activities.rawArrayUnsafe[topoSortedActivityIds[i]];
                // The sign bit of exists_activityConstraint marks an existing activity. Activities
                // without it contribute no entries, and neither do their predecessor
                // relationships.
                if ((act.exists_activityConstraint & int.MinValue) == 0) {
                    continue;
                }
                // The predecessor relationships come back as a Span, a stack-only view, so rels is
                // used only within this iteration of the outer loop.
                Span<RelationshipInputs> rels = Drarotro.Helpers.getActivityPredecessorRelationships<a>(inputs, act);
                for (var j = 0; j < rels.Length; j += 1) {
                    var rel = rels[j];
                    var word = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                    /* Only existing, not ignored relationships that carry a lag. */
                    if ((word & -1073741824) != int.MinValue || (word & 536870912) == 0) {
                        continue;
                    }
                    var pred = activities.rawArrayUnsafe[rel.relatedId];
                    // Bits 25 and 26 of the word hold the raw relationship type. It is corrected
                    // for milestone endpoints before the switch decides whether the predecessor's
                    // start or finish is the related date.
                    var relType = correctRelTypeForPredType(activityType(pred), (RelationshipType)(word >> 25 & 3), activityType(act));
                    // The low 25 bits are the relationship id. It indexes both lags and remLags
                    // and becomes the key of the result.
                    var relId = word & 33554431;
                    var lag = lags.rawArrayUnsafe[relId];
                    var remLag = remLags.rawArrayUnsafe[relId];
                    // Lags are applied and measured on the predecessor's calendar, not the
                    // successor's, so both applyLag and the working-minute count below use this
                    // one calendar.
                    var calendar = calendars.rawArrayUnsafe[pred.calendarId];
                    var logicalEarlyStart = logicalStarts.rawArrayUnsafe[pred.id];

                    int relatedTime, proposedStart, proposedLagMins;

                    switch (relType) {
                        case RelationshipType.FinishStart or RelationshipType.FinishFinish:
                            // For finish-driven types the related time is the predecessor's actual
                            // finish, pulled back to the data date when it is later; example: an
                            // actual finish of 500 with a data date of 400 gives 400. Without an
                            // actual finish the remaining early finish is used.
                            relatedTime = pred.actualFinishR < int.MaxValue
                                ? (dataDate < pred.actualFinishR ? dataDate : pred.actualFinishR)
                                : remFinishes.rawArrayUnsafe[pred.id];

                            // A negative lag is applied from the related time at once, so remLag
                            // is consulted only when the lag is zero or positive.
                            if (lag < 0) {
                                proposedStart = Engine.applyLag(relatedTime, lag, calendar);
                            } else if (remLag > 0) {
                                var relatedFinish = remFinishes.rawArrayUnsafe[pred.id];
                                proposedStart = Engine.applyLag(dataDate < relatedFinish ? relatedFinish : dataDate, remLag, calendar);
                            } else {
                                proposedStart = Engine.applyLag(relatedTime, lag, calendar);
                            }
                            break;

                        case RelationshipType.StartStart or RelationshipType.StartFinish:
                            // Start-driven types mirror the finish case, using the actual start
                            // capped at the data date, or the remaining early start.
                            relatedTime = pred.actualStartR < int.MaxValue
                                ? (dataDate < pred.actualStartR ? dataDate : pred.actualStartR)
                                : remStarts.rawArrayUnsafe[pred.id];

                            if (lag < 0) {
                                proposedStart = Engine.applyLag(relatedTime, lag, calendar);
                            } else if (remLag > 0) {
                                // A started predecessor counts its remaining lag from its logical
                                // early start, and an unstarted one from its remaining early
                                // start. In both cases the count begins no earlier than the data
                                // date.
                                var start = pred.actualStartR < int.MaxValue ? logicalEarlyStart : remStarts.rawArrayUnsafe[pred.id];
                                proposedStart = Engine.applyLag(dataDate < start ? start : dataDate, remLag, calendar);
                            } else {
                                proposedStart = Engine.applyLag(relatedTime, lag, calendar);
                            }
                            break;

                        default:
                            // Only the four relationship types have cases here, so any other value
                            // of the corrected type throws.
                            throw new Exception("impossible");
                    }

                    // The stored lag is signed: when the proposed start falls before the related
                    // time, the minutes are counted from the proposed start forward and then
                    // negated. Example: a related time of 1000 and a proposed start with 120
                    // working minutes before it give -120.
                    proposedLagMins = (relatedTime <= proposedStart)
                        ? calendar.GetWorkingMinutesBetween(relatedTime, proposedStart)
                        : -calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(proposedStart, relatedTime);
                    // Keys come from the relationship's own id bits, so a relationship listed
                    // under two activities would make Add throw.
                    v.Add(relId, proposedLagMins);
                }
            }

            return v;
        }

        /// <summary>
        /// Returns a logical start and finish for an activity with remDuration working minutes
        /// left. The start honours the logical start and the data date and is never before the
        /// point remDuration working minutes ahead of the logical finish. Example: a logical finish
        /// at working time 600 with remDuration 480 gives a minimum start at working time 120. A
        /// logical start earlier than that, with a data date not after it, returns that minimum and
        /// the later of it and the shifted logical finish.
        /// </summary>
        internal static (int, int) computeLogicalStartFinish(
            int dataDate,
            Dictionary<int, int> dummyDict,
            ActivityInputs act,
            int logicalStart,
            int logicalFinish,
            ProcessedCalendar calendar,
            int remDuration,
            Unit _1
        ) {
            // absoluteMinimumStart becomes int.MinValue when the finish lies fewer than
            // remDuration working minutes into the calendar. This keeps the subtraction from going
            // below working time zero, and because every logicalStart is at least int.MinValue,
            // the first branch is then always taken.
            var finishTime = calendar.ToWorkingTime(logicalFinish);
            var absoluteMinimumStart = finishTime < remDuration
                    ? int.MinValue
                    : calendar.ToRealTimeStart(finishTime - remDuration);
            // The minimum start takes over only when the logical start is before it and the data
            // date is not after it. In every other case the activity is scheduled forward from the
            // later of the logical start and the data date.
            if (logicalStart >= absoluteMinimumStart || dataDate > absoluteMinimumStart) {
                // The forward branch rounds the later of data date and logical start through
                // working time to a real start, and finishes remDuration working minutes later. r
                // is clamped to be no earlier than lstart, which matters when the real finish of a
                // working instant lies before its real start, as with a zero remaining duration.
                int t = calendar.ToWorkingTime(logicalStart < dataDate ? dataDate : logicalStart);
                int lstart = calendar.ToRealTimeStartUnsafe(t),
                    proposedFinish = calendar.ToRealTimeFinish(t + remDuration),
                    r = lstart < proposedFinish ? proposedFinish : lstart;

                // When the logical start sits exactly on the minimum, the logical finish shifted
                // to the next start or finish boundary is recorded in dummyDict whenever it
                // differs from the computed finish. A second record for the same activity id makes
                // Dictionary.Add throw.
                if (logicalStart == absoluteMinimumStart) {
                    int shifted = calendar.ShiftToNextStartOrFinish(logicalFinish);
                    if (r != shifted) dummyDict.Add(act.id, shifted);
                }

                return (lstart, r);
            }

            // The fallback finish is the later of the minimum start and the logical finish shifted
            // to the next start or finish boundary, so the returned finish is never before the
            // returned start.
            var shiftedFinish = calendar.ShiftToNextStartOrFinish(logicalFinish);
            var f = absoluteMinimumStart < shiftedFinish ? shiftedFinish : absoluteMinimumStart;

            return (absoluteMinimumStart, f);
        }

        /// <summary>
        /// Plain read and write of the counter. Only determineProgressArrowsSRD advances it
        /// atomically, so a set made during concurrent builds can be overtaken by their increments.
        /// </summary>
        internal static int progressArrowsId {
            get => progressArrowsIdCounter;
            set => progressArrowsIdCounter = value;
        }

        /// <summary>
        /// Appends one relationship arrow and returns its index, which is the list count before the
        /// add, so callers can refer back to the new arrow. The stored duration is the working
        /// minutes from x1 to x2 on cal, measured with GetWorkingMinutesBetween rather than the
        /// negative-start variant that activity arrows use.
        /// </summary>
        internal static int addRelArrowToList(
            List<RelationshipProgressArrow> relationshipArrows,
            ProcessedCalendar cal,
            Types.VirtualRelationship predRel,
            ProgressArrowType arrowType,
            int x1,
            int x2,
            ProgressArrowFlags flags
        ) {
            // The relationship arrow records the id of the virtual relationship predRel, not an
            // activity id.
            var arrow = new RelationshipProgressArrow(predRel.id, arrowType, x1, x2, cal.GetWorkingMinutesBetween(x1, x2), flags);
            var v = relationshipArrows.Count;
            relationshipArrows.Add(arrow);

            return v;
        }

        /// <summary>
        /// Returns the synthetic start time of an activity at the period start; it reads
        /// activityArrows but appends nothing. The effective start is the later of the period-start
        /// data date and the logical start; example: data date 100 and logical start 250 use 250.
        /// That time is rounded through working time to a real start, or for a finish milestone to
        /// a real finish when that is not earlier. An earlier special arrow, when given, shifts the
        /// result by its working-time offset.
        /// </summary>
        internal static int addSyntheticDurArrowToList(
            List<ActivityProgressArrow> activityArrows,
            int periodStartDataDate,
            ActivityInputs beforeAct,
            ProcessedCalendar cal,
            int pastSyntheticStartOffsetArrowId,
            int logicalStart
        ) {
            // Taking the later of the two dates keeps the synthetic start from falling before
            // either the data date or the logic.
            var effectiveStart = periodStartDataDate < logicalStart ? logicalStart : periodStartDataDate;
            var b1WT = cal.ToWorkingTime(effectiveStart);

            // A negative id means no special arrow exists for this activity;
            // determineProgressArrowsSRD passes -1 in that case.
            if (pastSyntheticStartOffsetArrowId < 0) {
                // For a finish milestone the real finish of that working instant is used when it
                // is not before effectiveStart; otherwise the real start is used.
                if (activityType(beforeAct) == ActivityType.FinishMilestone) {
                    var finish = cal.ToRealTimeFinishForPotentialNegative(b1WT);
                    return finish >= effectiveStart ? finish : cal.ToRealTimeStart(b1WT);
                }
                return cal.ToRealTimeStart(b1WT);
            }

            var s1OffsetArrow = activityArrows[pastSyntheticStartOffsetArrowId];
            // If the effective start lands on the same working instant as the special arrow's
            // start, that arrow's end is returned unchanged, so the synthetic start matches the
            // arrow exactly instead of being rounded again from its offset.
            if (b1WT == cal.ToWorkingTime(s1OffsetArrow.x1)) {
                return s1OffsetArrow.x2;
            }
            // Otherwise the arrow's working-time offset is added to the effective start. Example:
            // an effective start at working time 500 with an offset of 60 rounds working time 560
            // back to real time.
            if (activityType(beforeAct) == ActivityType.FinishMilestone) {
                var finish = cal.ToRealTimeFinishForPotentialNegative(b1WT + s1OffsetArrow.workingTimeOffset);
                return finish >= effectiveStart ? finish : cal.ToRealTimeStart(b1WT + s1OffsetArrow.workingTimeOffset);
            }
            return cal.ToRealTimeStart(b1WT + s1OffsetArrow.workingTimeOffset);
        }

        /// <summary>
        /// Adds one arrow from the half-step synthetic start to the half-step candidate remaining
        /// start, with flags combined with the virtual synthetic flags, but only when the two times
        /// differ. Activities with an actual finish at the half step get no arrow.
        /// </summary>
        internal static void addSyntheticHalfStepDurArrowToList(
            List<ActivityProgressArrow> activityArrows,
            int halfStepDataDate,
            TypedIndexArray<int> halfStepRemStarts,
            int actVirtId,
            ActivityInputs act,
            ProcessedCalendar cal,
            ProgressArrowFlags virtualSyntheticFlags,
            int logicalStart,
            ProgressArrowType arrowType,
            ProgressArrowFlags flags
        ) {
            // int.MaxValue means no actual finish, so any other value returns before anything is
            // added.
            if (act.actualFinishR < int.MaxValue) return;

            // The synthetic start is built as in addSyntheticDurArrowToList without an offset
            // arrow, but from the half-step data date.
            var effectiveStart = halfStepDataDate < logicalStart ? logicalStart : halfStepDataDate;
            var a1WT = cal.ToWorkingTime(effectiveStart);
            int a1;
            if (activityType(act) == ActivityType.FinishMilestone) {
                var finish = cal.ToRealTimeFinishForPotentialNegative(a1WT);
                a1 = finish >= effectiveStart ? finish : cal.ToRealTimeStart(a1WT);
            } else {
                a1 = cal.ToRealTimeStart(a1WT);
            }
            // actVirtId indexes both the half-step candidate starts and the new arrow, so the
            // arrow ends exactly at that candidate start.
            var a2 = halfStepRemStarts.rawArrayUnsafe[actVirtId];
            if (a1 != a2) {
                var dur = cal.GetWorkingMinutesBetweenForPotentialNegativeStart(a1, a2);
                ActivityProgressArrow arrow = new(actVirtId, arrowType, a1, a2, dur, flags | virtualSyntheticFlags);
                activityArrows.Add(arrow);
            }
        }

        /*
         * Draws the logic connector between the before duration
         * (beforeStart, beforeFinish) and the after duration (afterStart, afterFinish).
         */
        internal static void addSyntheticDurLogicConnectors(
            List<ActivityProgressArrow> activityArrows,
            int actVirtId,
            ActivityInputs act,
            ProcessedCalendar cal,
            ProgressArrowFlags virtualSyntheticFlags,
            ProgressArrowType arrowType,
            int beforeStart,
            int beforeFinish,
            int afterStart,
            int afterFinish,
            ProgressArrowFlags flags
        ) {
            // Start and finish milestones return before any connector is built.
            switch (activityType(act)) {
                case ActivityType.StartMilestone or ActivityType.FinishMilestone:
                    return;
                default:
                    break;
            }

            // Every connector carries the caller's flags together with the virtual synthetic
            // flags.
            var arrowFlags = flags | virtualSyntheticFlags;

            // Both bars are converted to working time, so b12 and a12 are the before and after
            // lengths in working minutes, unaffected by non-working gaps.
            int b1 = cal.ToWorkingTime(beforeStart), b2 = cal.ToWorkingTime(beforeFinish),
                a1WT = cal.ToWorkingTime(afterStart), a2WT = cal.ToWorkingTime(afterFinish);
            var b12 = b2 - b1; var a12 = a2WT - a1WT;

            // Every connector ends at afterFinish. The virtual synthetic flag is already in arrowFlags, so
            // OR-ing it in again changes nothing.
            void addArrow(int x1) {
                ActivityProgressArrow arrow = new(
                    actVirtId, arrowType, x1, afterFinish,
                    cal.GetWorkingMinutesBetweenForPotentialNegativeStart(x1, afterFinish),
                    arrowFlags | virtualSyntheticFlags
                );
                activityArrows.Add(arrow);
            }

            // With equal working lengths the connector, if any, can only show a moved finish, not
            // a changed duration.
            if (b12 == a12) {
                // A zero-length after bar that already sits on the real start of its working
                // instant needs no connector.
                if (a1WT == a2WT && cal.ToRealTimeStart(a1WT) == afterStart) {
                    return;
                }
                // Same finishing working instant: if the before bar starts no earlier than that
                // instant's real start, the connector runs from the later of afterStart and the
                // instant's real finish. Otherwise it runs from beforeFinish, and only when the
                // two finishes differ in real time and afterFinish is not the instant's real
                // finish.
                if (b2 == a2WT) {
                    if (beforeStart >= cal.ToRealTimeStart(a2WT)) {
                        var tmp = cal.ToRealTimeFinish(a2WT);
                        var a2 = afterStart < tmp ? tmp : afterStart;
                        if (a2 != afterFinish) addArrow(a2);
                        return;
                    }
                    if (beforeFinish != afterFinish && afterFinish != cal.ToRealTimeFinish(a2WT)) {
                        addArrow(beforeFinish);
                    }
                    return;
                }
                // Different finishing instants with equal lengths: the connector starts at the
                // later of afterStart and the real finish of the after working finish, and is
                // skipped when that already equals afterFinish.
                var tmp2 = cal.ToRealTimeFinish(a2WT);
                var a3 = afterStart < tmp2 ? tmp2 : afterStart;
                if (a3 != afterFinish) addArrow(a3);
                return;
            }

            // With different lengths the connector starts where the after bar would end had it
            // kept the before length, since x = a2WT - (a12 - b12) = a1WT + b12. Example: before
            // 100 to 580 (b12 480) and after 200 to 800 (a12 600) give x = 680, so the arrow
            // covers working time 680 to 800.
            int x = a2WT - (a12 - b12);
            // If x is exactly the before finish instant, beforeFinish itself is reused instead of
            // rounding that working instant back to real time.
            int b4A = x == b2 ? beforeFinish : cal.ToRealTimeFinish(x);
            addArrow(b4A);
        }

        /// <summary>
        /// Builds every activity and relationship arrow for one pair of snapshots. Each activity in
        /// the half-step network gets its arrows appended in one contiguous run. actArrowPositions
        /// records the start index and count of that run, but only when at least one arrow was
        /// added, so activities without arrows have no lookup entry. Relationship arrows and their
        /// positions come from processPredecessorArrows.
        /// </summary>
        internal static ProgressArrows determineProgressArrowsSRD(
            VirtualScheduleInputsOutputs periodStartInputsOutputs,
            VirtualScheduleInputsOutputs halfStepInputsOutputs
        ) {
            // The two lists and two position maps are filled across all activities and only turned
            // into arrays at the end.
            List<ActivityProgressArrow> activityArrows = new();
            List<RelationshipProgressArrow> relationshipArrows = new();
            Dictionary<int, ActivityProgressArrows> actArrowPositions = new();
            Dictionary<int, RelationshipProgressArrows> relArrowPositions = new();

            int periodStartDataDate = periodStartInputsOutputs.DataDate, halfStepDataDate = halfStepInputsOutputs.DataDate;
            VirtualActivities periodStartActivities = periodStartInputsOutputs.Activities, halfStepActivities = halfStepInputsOutputs.Activities;
            TypedIndexArray<ProcessedCalendar> halfStepCals = halfStepInputsOutputs.Calendars;
            Types.VirtualNetworkSnapshot halfStepNetwork = halfStepInputsOutputs.Network;
            TypedIndexArray<Types.VirtualActivityDesc> halfStepActDescs = halfStepInputsOutputs.Network.GlobalNetwork.activityDescriptions;
            TypedIndexArray<int> halfStepLags = halfStepInputsOutputs.Lags;

            // Each correction returns a tuple: logical starts (Item1), logical finishes (Item2),
            // candidate lag starts (Item3), candidate lag finishes (Item4) and driving dates
            // (Item5). Only the items used below are unpacked.
            var periodStartCorrectedLogicalDates = correctLogicalAndDrivingDates(
                periodStartInputsOutputs.Lags,
                periodStartDataDate,
                periodStartActivities,
                periodStartInputsOutputs
            );
            var periodStartCandidateLagStarts = periodStartCorrectedLogicalDates.Item3;
            var periodStartCandidateLagFinishes = periodStartCorrectedLogicalDates.Item4;
            var periodStartLogicalStarts = periodStartCorrectedLogicalDates.Item1;
            var periodStartLogicalFinishes = periodStartCorrectedLogicalDates.Item2;

            var halfStepCorrectedLogicalDates = correctLogicalAndDrivingDates(
                halfStepInputsOutputs.Lags,
                periodStartDataDate,
                periodStartActivities,
                halfStepInputsOutputs
            );
            var halfStepCandidateLagStarts = halfStepCorrectedLogicalDates.Item3;
            var halfStepCandidateLagFinishes = halfStepCorrectedLogicalDates.Item4;
            var halfStepDrivingDates = halfStepCorrectedLogicalDates.Item5;
            var halfStepLogicalStarts = halfStepCorrectedLogicalDates.Item1;

            // Activities are taken in the order of the half-step network's ids, so the order of
            // arrow indices follows that order.
            var netActIds = halfStepInputsOutputs.Network.ActivityIds;
            for (var i = 0; i < netActIds.Length; i += 1) {
                var actId = netActIds[i];
                var act = halfStepActivities[actId];
                var actDesc = halfStepActDescs.rawArrayUnsafe[actId];
                // A top byte of 1 in the description word marks a lag virtual activity, and its
                // low 24 bits index the lag. Such an activity with a negative lag is skipped
                // unless flag 64 is set on it.
                bool isNegativeLag = actDesc._word >> 24 == 1 && halfStepLags.rawArrayUnsafe[actDesc._word & 16777215] < 0;
                if (isNegativeLag && !activityFlag(act, 64)) continue;

                // The same actId indexes both snapshots, so each activity is compared with itself
                // across the period start and the half step.
                var periodStartAct = periodStartActivities[actId];
                var cal = halfStepCals.rawArrayUnsafe[act.calendarId];

                int halfStepCandidateStart = halfStepCandidateLagStarts.rawArrayUnsafe[actId];
                // Actual dates are capped at each snapshot's own data date, so an actual later
                // than the data date is drawn at the data date; example: an actual start of 900
                // with a half-step data date of 700 gives 700. Missing actuals fall back to the
                // candidate lag dates.
                int halfStart = act.actualStartR < int.MaxValue
                    ? (halfStepDataDate < act.actualStartR ? halfStepDataDate : act.actualStartR)
                    : halfStepCandidateStart;
                int halfFinish = act.actualFinishR < int.MaxValue
                    ? (halfStepDataDate < act.actualFinishR ? halfStepDataDate : act.actualFinishR)
                    : halfStepCandidateLagFinishes.rawArrayUnsafe[actId];
                // The period-start dates use the period-start data date and candidate arrays in
                // the same way.
                int periodCandidateStart = periodStartCandidateLagStarts.rawArrayUnsafe[actId];
                int periodStart = periodStartAct.actualStartR < int.MaxValue
                    ? (periodStartDataDate < periodStartAct.actualStartR ? periodStartDataDate : periodStartAct.actualStartR)
                    : periodCandidateStart;
                int periodFinish = periodStartAct.actualFinishR < int.MaxValue
                    ? (periodStartDataDate < periodStartAct.actualFinishR ? periodStartDataDate : periodStartAct.actualFinishR)
                    : periodStartCandidateLagFinishes.rawArrayUnsafe[actId];

                ProgressArrowFlags virtualSyntheticFlags;
                // The virtual synthetic flag is set only when both snapshots have flag 128 on the
                // activity. It is ORed into most arrows created below.
                if (activityFlag(periodStartAct, 128) && activityFlag(act, 128)) {
                    virtualSyntheticFlags = ProgressArrowFlags.VirtualSynthetic;
                } else {
                    virtualSyntheticFlags = ProgressArrowFlags.None;
                }

                // The period-start remaining duration is handed to processPredecessorArrows
                // through processPreds.
                int periodRemDuration = periodStartAct.rd;
                // startCount marks where this activity's arrows begin, for the position entry at
                // the end of the loop body.
                int startCount = activityArrows.Count;
                // Internal overlap means the half-step start falls after the period-start data
                // date, or exactly on it while the period-start start lay elsewhere. Only then are
                // the Overlap-flagged arrows below added.
                bool internalOverlap = halfStart > periodStartDataDate
                                    || (halfStart == periodStartDataDate && periodStart != periodStartDataDate);
                int halfStepLogicalStart = halfStepLogicalStarts.rawArrayUnsafe[actId];

                // Local helper that appends one activity arrow for actId, with its length in
                // working minutes on the activity's half-step calendar.
                void addArrow(ProgressArrowType arrowType, int x1, int x2, ProgressArrowFlags flags) {
                    activityArrows.Add(new ActivityProgressArrow(
                        actId, arrowType, x1, x2,
                        cal.GetWorkingMinutesBetweenForPotentialNegativeStart(x1, x2),
                        flags
                    ));
                }

                // processPreds returns two booleans: the first is passed on as startProcessed or
                // used to skip a direct start arrow, and the second suppresses the direct duration
                // arrow to the candidate start.
                Tuple<bool, bool> processPreds(int start, ProgressArrowFlags startFlags, int finish, ProgressArrowFlags finishFlags) =>
                    processPredecessorArrows(
                        relationshipArrows, relArrowPositions, halfStepActivities, halfStepNetwork, halfStepDrivingDates,
                        actId, act, cal, virtualSyntheticFlags, periodRemDuration, start, startFlags, finish, finishFlags
                    );

                /* Special duration check for activities not finished at the period start. */
                int specialDurArrowId = -1;
                // semiStart is the latest start that still ends at the period-start logical finish
                // with the period-start remaining duration. The logic-only start is the latest of
                // semiStart, the period data date and the period logical start, rounded to a real
                // start.
                if (periodStartAct.actualFinishR >= int.MaxValue) {
                    var periodLogicalStart = periodStartLogicalStarts.rawArrayUnsafe[actId];
                    var periodLogicalFinish = periodStartLogicalFinishes.rawArrayUnsafe[actId];

                    int semiStart;
                    // A logical finish of int.MinValue gives a semiStart of int.MinValue, which
                    // never wins the maximum below.
                    if (periodLogicalFinish == int.MinValue) {
                        semiStart = int.MinValue;
                    } else {
                        var finishWT = cal.ToWorkingTime(periodLogicalFinish);
                        // Finish milestones use the real finish of the logical-finish instant when
                        // it is not earlier than the logical finish. Other types subtract the
                        // remaining duration in working time first.
                        if (activityType(act) == ActivityType.FinishMilestone) {
                            var finish = cal.ToRealTimeFinishForPotentialNegative(finishWT);
                            semiStart = finish >= periodLogicalFinish ? finish : cal.ToRealTimeStartForPotentialNegative(finishWT);
                        } else {
                            semiStart = cal.ToRealTimeStartForPotentialNegative(finishWT - periodStartAct.rd);
                        }
                    }
                    var commitDataDate = periodStartDataDate < periodLogicalStart ? periodLogicalStart : periodStartDataDate;
                    var effectiveStart = commitDataDate < semiStart ? semiStart : commitDataDate;
                    var effectiveStartWT = cal.ToWorkingTime(effectiveStart);

                    int logicOnlyStart;
                    if (activityType(periodStartAct) == ActivityType.FinishMilestone) {
                        var finish = cal.ToRealTimeFinishForPotentialNegative(effectiveStartWT);
                        logicOnlyStart = finish >= effectiveStart ? finish : cal.ToRealTimeStart(effectiveStartWT);
                    } else {
                        logicOnlyStart = cal.ToRealTimeStart(effectiveStartWT);
                    }

                    if (logicOnlyStart != periodCandidateStart && !activityFlag(act, 64)) {
                        // The arrow is a Duration arrow if the activity had an actual start at the
                        // period start, and a Start arrow otherwise. Its index is kept so
                        // addSyntheticDurArrowToList can reuse its offset.
                        var arrowType = periodStartAct.actualStartR < int.MaxValue
                                    ? ProgressArrowType.Duration
                                    : ProgressArrowType.Start;
                        // The special arrow is added only when the logic-only start differs from
                        // the period candidate start and flag 64 is not set on the half-step
                        // activity.
                        specialDurArrowId = activityArrows.Count;
                        addArrow(arrowType, logicOnlyStart, periodCandidateStart,
                            ProgressArrowFlags.AfterDataDate | ProgressArrowFlags.SyntheticDuration | virtualSyntheticFlags);
                    }
                }

                // The synthetic start is computed after the special arrow, because the call reads
                // that arrow through specialDurArrowId.
                int syntheticStart = addSyntheticDurArrowToList(
                    activityArrows, periodStartDataDate, periodStartAct, cal, specialDurArrowId, halfStepLogicalStart
                );

                // Adds overlap arrows only when internalOverlap holds, followed by a Finish
                // connector from the period bar to the half-step bar, and returns Overlap so
                // callers can flag later arrows. Without overlap it adds nothing and returns None.
                ProgressArrowFlags addOverlapArrows(bool startProcessed) {
                    if (!internalOverlap) return ProgressArrowFlags.None;
                    // When the start was already processed by predecessor arrows, a start arrow is
                    // added only if a special duration arrow exists. It then ends at the half-step
                    // logical start rounded to a real start instead of at halfStart.
                    if (halfStart != syntheticStart) {
                        if (startProcessed) {
                            if (specialDurArrowId >= 0) {
                                var x2 = cal.ToRealTimeStart(cal.ToWorkingTime(halfStepLogicalStart));
                                addArrow(ProgressArrowType.Start, syntheticStart, x2, ProgressArrowFlags.Overlap | virtualSyntheticFlags);
                            }
                        } else {
                            addArrow(ProgressArrowType.Start, syntheticStart, halfStart, ProgressArrowFlags.Overlap | virtualSyntheticFlags);
                        }
                    }
                    addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.Finish,
                        periodCandidateStart, periodFinish, halfStart, halfFinish, ProgressArrowFlags.Overlap);
                    return ProgressArrowFlags.Overlap;
                }

                // Adds an ActualStart arrow from the period actual start, capped at the period
                // data date, to the half-step start, but only when the two differ.
                void addPeriodActualStartArrow() {
                    var periodActualStart = periodStartDataDate < periodStartAct.actualStartR ? periodStartDataDate : periodStartAct.actualStartR;
                    if (halfStart != periodActualStart) {
                        addArrow(ProgressArrowType.ActualStart, periodActualStart, halfStart, ProgressArrowFlags.ActualStart | virtualSyntheticFlags);
                    }
                }

                var periodStartStatus = activityStatus(periodStartAct);
                var halfStepStatus = activityStatus(act);
                // activityStatus returns only three statuses, and every pair of them has a case
                // below, so the default branch is not reached.
                switch ((periodStartStatus, halfStepStatus)) {
                    // Not started in both snapshots: the start moved from the synthetic start to
                    // the half-step candidate start. For a non-negative lag that starts before the
                    // half-step data date, the arrow is split at the data date's working start,
                    // and only the part after it carries AfterDataDate. Example: synthetic 100,
                    // data date 300 and candidate 500 give arrows 100 to 300 and 300 to 500.
                    case (ActivityStatus.NotStarted, ActivityStatus.NotStarted): {
                        if (halfStepCandidateStart != syntheticStart) {
                            if (isNegativeLag) {
                                addArrow(ProgressArrowType.Start, syntheticStart, halfStepCandidateStart, virtualSyntheticFlags);
                            } else if (syntheticStart >= halfStepDataDate) {
                                addArrow(ProgressArrowType.Start, syntheticStart, halfStepCandidateStart, ProgressArrowFlags.AfterDataDate | virtualSyntheticFlags);
                            } else {
                                // A finish milestone whose data date is already a real finish
                                // instant splits exactly at the data date. Otherwise the split is
                                // the earlier of the candidate start and the real working start of
                                // the data date, and the second piece is added only when the split
                                // is before the candidate start.
                                var dataDateWT = cal.ToWorkingTime(halfStepDataDate);
                                int split;
                                if (activityType(act) == ActivityType.FinishMilestone && cal.ToRealTimeFinish(dataDateWT) == halfStepDataDate) {
                                    split = halfStepDataDate;
                                } else {
                                    var s = cal.ToRealTimeStart(dataDateWT);
                                    split = halfStepCandidateStart < s ? halfStepCandidateStart : s;
                                }
                                addArrow(ProgressArrowType.Start, syntheticStart, split, virtualSyntheticFlags);
                                if (split < halfStepCandidateStart) {
                                    addArrow(ProgressArrowType.Start, split, halfStepCandidateStart, ProgressArrowFlags.AfterDataDate | virtualSyntheticFlags);
                                }
                            }
                        }
                        // The connector compares the period bar from its candidate start with the
                        // half-step bar from its candidate start.
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.Finish,
                            periodCandidateStart, periodFinish, halfStepCandidateStart, halfFinish, ProgressArrowFlags.None);
                        break;
                    }

                    // Started or finished only by the half step: a start before the period data
                    // date gets a direct arrow flagged ActualStart. A later start first goes
                    // through predecessor arrows, and a direct arrow is drawn only when they did
                    // not handle the start.
                    case (ActivityStatus.NotStarted, ActivityStatus.Started or ActivityStatus.Complete): {
                        if (halfStart != syntheticStart) {
                            if (halfStart < periodStartDataDate) {
                                addArrow(ProgressArrowType.Start, syntheticStart, halfStart, ProgressArrowFlags.ActualStart | virtualSyntheticFlags);
                            } else {
                                var preds = processPreds(halfStart, ProgressArrowFlags.None, int.MaxValue, ProgressArrowFlags.None);
                                // If predecessors handled the start, a start arrow is drawn only
                                // when a special arrow exists, and it ends at the half-step
                                // logical start. For a finish milestone that is its own real
                                // finish instant, the logical start is used as is.
                                if (preds.Item1) {
                                    if (specialDurArrowId >= 0) {
                                        var logicalWT = cal.ToWorkingTime(halfStepLogicalStart);
                                        var x2 = activityType(act) == ActivityType.FinishMilestone
                                                 && cal.ToRealTimeFinishForPotentialNegative(logicalWT) == halfStepLogicalStart
                                            ? halfStepLogicalStart
                                            : cal.ToRealTimeStart(logicalWT);
                                        addArrow(ProgressArrowType.Start, syntheticStart, x2, virtualSyntheticFlags);
                                    }
                                } else {
                                    addArrow(ProgressArrowType.Start, syntheticStart, halfStart, virtualSyntheticFlags);
                                }
                            }
                        }
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.Finish,
                            periodCandidateStart, periodFinish, halfStart, halfFinish, ProgressArrowFlags.None);
                        break;
                    }

                    case (ActivityStatus.Started, ActivityStatus.NotStarted): {
                        // This uses the earlier of the data date and the actual start, as
                        // addPeriodActualStartArrow does.
                        var actualStart = periodStartDataDate < periodStartAct.actualStartR ? periodStartDataDate : periodStartAct.actualStartR;
                        addArrow(ProgressArrowType.ActualStart, actualStart, halfStepCandidateStart, ProgressArrowFlags.ActualStart | virtualSyntheticFlags);
                        // From here the case mirrors the unstarted one, but with Duration arrows
                        // in place of Start arrows and without the finish-milestone exception at
                        // the split.
                        if (halfStepCandidateStart != syntheticStart) {
                            if (isNegativeLag) {
                                addArrow(ProgressArrowType.Duration, syntheticStart, halfStepCandidateStart, virtualSyntheticFlags);
                            } else if (syntheticStart >= halfStepDataDate) {
                                addArrow(ProgressArrowType.Duration, syntheticStart, halfStepCandidateStart, ProgressArrowFlags.AfterDataDate | virtualSyntheticFlags);
                            } else {
                                var s = cal.ToRealTimeStart(cal.ToWorkingTime(halfStepDataDate));
                                var split = halfStepCandidateStart < s ? halfStepCandidateStart : s;
                                addArrow(ProgressArrowType.Duration, syntheticStart, split, virtualSyntheticFlags);
                                if (split < halfStepCandidateStart) {
                                    addArrow(ProgressArrowType.Duration, split, halfStepCandidateStart, ProgressArrowFlags.AfterDataDate | virtualSyntheticFlags);
                                }
                            }
                        }
                        // The before bar starts at periodStart, the actual start capped at the
                        // data date, rather than at the candidate start.
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.Finish,
                            periodStart, periodFinish, halfStepCandidateStart, halfFinish, ProgressArrowFlags.None);
                        break;
                    }

                    // Started in both: after the actual-start arrow, predecessor arrows are
                    // processed, with Overlap flags only under internal overlap.
                    case (ActivityStatus.Started, ActivityStatus.Started): {
                        addPeriodActualStartArrow();
                        var preds = internalOverlap
                            ? processPreds(halfStart, ProgressArrowFlags.Overlap, halfStepCandidateStart, ProgressArrowFlags.Overlap | ProgressArrowFlags.AfterDataDate)
                            : processPreds(int.MaxValue, ProgressArrowFlags.None, halfStepCandidateStart, ProgressArrowFlags.AfterDataDate);
                        var overlapFlags = addOverlapArrows(preds.Item1);
                        // When the synthetic start is on or after the half-step data date, a
                        // Duration arrow covers the synthetic start to the candidate start unless
                        // predecessors handled the finish, and the connector compares against the
                        // candidate start. Otherwise the connector compares against the synthetic
                        // start and no duration arrow is drawn.
                        if (syntheticStart >= halfStepDataDate) {
                            if (halfStepCandidateStart != syntheticStart && !preds.Item2) {
                                addArrow(ProgressArrowType.Duration, syntheticStart, halfStepCandidateStart,
                                    overlapFlags | ProgressArrowFlags.AfterDataDate | virtualSyntheticFlags);
                            }
                            addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.RemainingFinish,
                                periodCandidateStart, periodFinish, halfStepCandidateStart, halfFinish, overlapFlags);
                        } else {
                            addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.RemainingFinish,
                                periodCandidateStart, periodFinish, syntheticStart, halfFinish, overlapFlags);
                        }
                        break;
                    }

                    // Finished by the half step: the predecessor processing targets halfFinish
                    // instead of the candidate start.
                    case (ActivityStatus.Started, ActivityStatus.Complete): {
                        addPeriodActualStartArrow();
                        var preds = internalOverlap
                            ? processPreds(halfStart, ProgressArrowFlags.Overlap, halfFinish, ProgressArrowFlags.Overlap)
                            : processPreds(int.MaxValue, ProgressArrowFlags.None, halfFinish, ProgressArrowFlags.None);
                        var overlapFlags = addOverlapArrows(preds.Item1);
                        // When the half-step finish lies before the synthetic start, a Duration
                        // arrow runs from the synthetic start to the finish, or to the rounded
                        // logical start if predecessors handled it and a special arrow exists, and
                        // the after bar shrinks to the finish instant. Otherwise the after bar
                        // starts at the later of the synthetic start and the half-step start.
                        if (halfFinish < syntheticStart) {
                            if (preds.Item2) {
                                if (specialDurArrowId >= 0) {
                                    var x2 = cal.ToRealTimeStart(cal.ToWorkingTime(halfStepLogicalStart));
                                    addArrow(ProgressArrowType.Duration, syntheticStart, x2, overlapFlags | virtualSyntheticFlags);
                                }
                            } else {
                                addArrow(ProgressArrowType.Duration, syntheticStart, halfFinish, overlapFlags | virtualSyntheticFlags);
                            }
                            addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.RemainingFinish,
                                periodCandidateStart, periodFinish, halfFinish, halfFinish, overlapFlags);
                        } else {
                            addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.RemainingFinish,
                                periodCandidateStart, periodFinish, syntheticStart < halfStart ? halfStart : syntheticStart, halfFinish, overlapFlags);
                        }
                        break;
                    }

                    // Complete at the period start but not started at the half step: an
                    // ActualStart arrow reaches the candidate start. It is followed by a Start
                    // arrow from the half-step synthetic start flagged Overlap and AfterDataDate,
                    // and an ActualFinish connector.
                    case (ActivityStatus.Complete, ActivityStatus.NotStarted): {
                        var periodActualStart = periodStartDataDate < periodStartAct.actualStartR ? periodStartDataDate : periodStartAct.actualStartR;
                        addArrow(ProgressArrowType.ActualStart, periodActualStart, halfStepCandidateStart, ProgressArrowFlags.ActualStart | virtualSyntheticFlags);
                        addSyntheticHalfStepDurArrowToList(
                            activityArrows,
                            halfStepDataDate,
                            halfStepCandidateLagStarts,
                            actId,
                            act,
                            cal,
                            virtualSyntheticFlags,
                            halfStepLogicalStart,
                            ProgressArrowType.Start,
                            ProgressArrowFlags.Overlap | ProgressArrowFlags.AfterDataDate
                        );
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.ActualFinish,
                            periodStart, periodFinish, halfStepCandidateStart, halfFinish, ProgressArrowFlags.None);
                        break;
                    }

                    // Complete before and only started after: predecessor arrows are examined only
                    // under internal overlap, and without it the pair of false values stands in
                    // for their result.
                    case (ActivityStatus.Complete, ActivityStatus.Started): {
                        addPeriodActualStartArrow();
                        var preds = internalOverlap
                            ? processPreds(halfStart, ProgressArrowFlags.Overlap, int.MaxValue, ProgressArrowFlags.None)
                            : new Tuple<bool, bool>(false, false);
                        ProgressArrowFlags overlapFlags;
                        if (internalOverlap) {
                            if (halfStart != syntheticStart && !preds.Item1) {
                                addArrow(ProgressArrowType.Start, syntheticStart, halfStart, ProgressArrowFlags.Overlap | virtualSyntheticFlags);
                            }
                            addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.ActualFinish,
                                periodStart, periodFinish, halfStart, halfFinish, ProgressArrowFlags.Overlap);
                            overlapFlags = ProgressArrowFlags.Overlap;
                        } else {
                            overlapFlags = ProgressArrowFlags.None;
                        }
                        // This Duration arrow runs from the half-step start to the candidate start
                        // and carries Overlap only under internal overlap.
                        addArrow(ProgressArrowType.Duration, halfStart, halfStepCandidateStart,
                            overlapFlags | ProgressArrowFlags.ActualStart | virtualSyntheticFlags);
                        addSyntheticHalfStepDurArrowToList(
                            activityArrows,
                            halfStepDataDate,
                            halfStepCandidateLagStarts,
                            actId,
                            act,
                            cal,
                            virtualSyntheticFlags,
                            halfStepLogicalStart,
                            ProgressArrowType.Duration,
                            overlapFlags | ProgressArrowFlags.AfterDataDate
                        );
                        // The before bar passed here is the zero-length candidate start, so the
                        // connector shows the whole remaining bar from that instant to halfFinish.
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.RemainingFinish,
                            halfStepCandidateStart, halfStepCandidateStart, halfStepCandidateStart, halfFinish, overlapFlags);
                        break;
                    }

                    // Complete in both: only the actual-start arrow, an optional overlap start
                    // arrow and an ActualFinish connector comparing the two complete bars.
                    case (ActivityStatus.Complete, ActivityStatus.Complete): {
                        addPeriodActualStartArrow();
                        var preds = internalOverlap
                            ? processPreds(halfStart, ProgressArrowFlags.Overlap, int.MaxValue, ProgressArrowFlags.None)
                            : new Tuple<bool, bool>(false, false);
                        if (internalOverlap && halfStart != syntheticStart && !preds.Item1) {
                            addArrow(ProgressArrowType.Start, syntheticStart, halfStart, ProgressArrowFlags.Overlap | virtualSyntheticFlags);
                        }
                        addSyntheticDurLogicConnectors(activityArrows, actId, act, cal, virtualSyntheticFlags, ProgressArrowType.ActualFinish,
                            periodStart, periodFinish, halfStart, halfFinish, ProgressArrowFlags.None);
                        break;
                    }

                    default:
                        throw new Exception("impossible");
                }

                // The range from startCount to l is contiguous, because nothing else appends to
                // activityArrows within this iteration.
                var l = activityArrows.Count;
                if (l > startCount) {
                    actArrowPositions.Add(actId, new ActivityProgressArrows(startCount, l - startCount));
                }
            }

            // The lists are copied into arrays. Interlocked.Increment keeps the id unique even
            // when several threads build arrows at once.
            return new ProgressArrows(
                Interlocked.Increment(ref progressArrowsIdCounter),
                new TypedIndexArray<ActivityProgressArrow>(activityArrows.ToArray()),
                new TypedIndexArray<RelationshipProgressArrow>(relationshipArrows.ToArray()),
                new ProgressArrowsLookup(actArrowPositions, relArrowPositions)
            );
        }

        /// <summary>
        /// Returns the finish end for a commit-finish arrow: the working instant of start plus
        /// afterDur, turned back into real time. A known real time on the same working instant is
        /// preferred, first durX2 when it is not int.MaxValue and then the before activity's actual
        /// finish. The result is never earlier than start.
        /// </summary>
        internal static int getActFinishForCommitFinishArrow<a>(ActivityInputs beforeAct, ProcessedCalendar calendar, int start, int afterDur, a durX1, int durX2) {
            var work = calendar.ToWorkingTime(start);
            var finish = work + afterDur;
            int y;
            if (durX2 != int.MaxValue) {
                // Reusing durX2 when it lands on the computed working instant keeps the exact real
                // time instead of the calendar's rounding of that instant.
                y = calendar.ToWorkingTime(durX2) == finish ? durX2 : calendar.ToRealTimeFinish(finish);
            } else if (beforeAct.actualFinishR < int.MaxValue) {
                var beforeFinish = calendar.ToWorkingTime(beforeAct.actualFinishR);
                // The actual finish is reused when it lands on the computed instant, unless the
                // before activity has equal actual start and finish lying exactly on the real
                // start of that instant.
                y = beforeFinish == finish
                    && (beforeAct.actualStartR != beforeAct.actualFinishR || calendar.ToRealTimeStart(beforeFinish) != beforeAct.actualFinishR)
                        ? beforeAct.actualFinishR
                        : calendar.ToRealTimeFinish(finish);
            } else {
                y = calendar.ToRealTimeFinish(finish);
            }
            return start < y ? y : start;
        }

        /// <summary>
        /// Splits an activity around the data date for connector drawing. It returns, in order:
        /// past start, past finish, connector start, connector end, a working-minute offset and the
        /// segments; the past values are int.MaxValue where nothing is past. Milestones are wholly
        /// past or wholly future, and other activities are past, split at the data date, or future.
        /// </summary>
        internal static Tuple<int, int, int, int, int, ScheduledActivitySegments> computeActConnectorArrowValues(VirtualScheduleInputsOutputs afterInputsOutputs, int dataDate, int actId, ActivityInputs act, ProcessedCalendar calendar, int logicalStart, int logicalFinish, int start, int proposedRemStart, int finish, int pastSplit) {
            // finishThreshold is the later of the logical start and the logical finish, and bounds
            // connector ends from below.
            var finishThreshold = logicalStart < logicalFinish ? logicalFinish : logicalStart;

            switch (activityType(act)) {
                case ActivityType.StartMilestone: {
                    var t = start < finishThreshold ? finishThreshold : start;
                    // A start milestone on the data date counts as past if its actual start is
                    // exactly the data date, or if the data date is not the real start of its own
                    // working instant.
                    bool isPast = start < dataDate
                        || (start == dataDate
                            && (act.actualStartR == dataDate || calendar.ToRealTimeStart(calendar.ToWorkingTime(start)) != start));
                    if (isPast) {
                        return Tuple.Create(start, start, t, t, 0,
                            new ScheduledActivitySegments(start, start, start, int.MaxValue, pastSplit));
                    }
                    return Tuple.Create(int.MaxValue, int.MaxValue, t, t, 0,
                        new ScheduledActivitySegments(start, start, int.MinValue, start, int.MinValue));
                }

                case ActivityType.FinishMilestone: {
                    var t = start < finishThreshold ? finishThreshold : start;
                    // A finish milestone on the data date counts as past if it has an actual
                    // finish, if its remaining early finish in afterInputsOutputs is not the data
                    // date, or if the data date is not already a start or finish boundary.
                    bool isPast = start < dataDate
                        || (start == dataDate
                            && (act.actualFinishR < int.MaxValue
                                || afterInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId] != dataDate
                                || calendar.ShiftToNextStartOrFinish(start) != start));
                    if (isPast) {
                        return Tuple.Create(start, start, t, t, 0,
                            new ScheduledActivitySegments(start, start, start, int.MaxValue, pastSplit));
                    }
                    return Tuple.Create(int.MaxValue, int.MaxValue, t, t, 0,
                        new ScheduledActivitySegments(start, start, int.MinValue, start, int.MinValue));
                }

                default: {
                    // A finish before the data date, or on it with an actual finish or with a
                    // different remaining early finish, makes the whole bar past. The split is
                    // then at the finish, and the connector runs from the start to the finish,
                    // each raised to finishThreshold.
                    bool isFinishPast = finish < dataDate
                        || (finish == dataDate
                            && (act.actualFinishR < int.MaxValue
                                || afterInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId] != dataDate));
                    if (isFinishPast) {
                        return Tuple.Create(start, finish,
                            finishThreshold < start ? start : finishThreshold,
                            finishThreshold < finish ? finish : finishThreshold,
                            0,
                            new ScheduledActivitySegments(start, finish, finish, int.MaxValue, pastSplit));
                    }

                    var work = calendar.ToWorkingTime(start);
                    var finishWork = calendar.ToWorkingTime(finish);

                    // The start counts as past when it lies before the data date, or on it with an
                    // actual start exactly there, or when the data date is not the real start of
                    // its working instant.
                    bool isStartPast = start < dataDate
                        || (start == dataDate
                            && (act.actualStartR == dataDate || calendar.ToRealTimeStart(work) != start));
                    // Partly past: the connector starts at the real working start of the effective
                    // data date, the later of data date and logical start, unless that start lies
                    // after the finish. The offset is the working time left after the effective
                    // data date, floored at 0; example: a finish at working time 900 and a data
                    // date at 700 give 200.
                    if (isStartPast) {
                        var effectiveDataDate = dataDate < logicalStart ? logicalStart : dataDate;
                        var timeDataDate = calendar.ToWorkingTime(effectiveDataDate);
                        var workAfterDataDate = finishWork - timeDataDate;
                        var milestoneDurOffset = 0 < workAfterDataDate ? workAfterDataDate : 0;
                        var dataDateStart = calendar.ToRealTimeStart(timeDataDate);
                        var connectorStart = dataDateStart <= finish ? dataDateStart : effectiveDataDate;
                        // When proposedRemStart is int.MaxValue, the real working start of the
                        // data date is passed in its place.
                        var segments = new ScheduledActivitySegments(start, finish, dataDate,
                            proposedRemStart == int.MaxValue ? dataDateStart : proposedRemStart, pastSplit);
                        return Tuple.Create(start, int.MaxValue, connectorStart,
                            finishThreshold < finish ? finish : finishThreshold, milestoneDurOffset, segments);
                    }
                    // Wholly future: the connector runs from the later of the logical start and
                    // the start to the later of the logical start and the finish. The offset is
                    // the bar's full working length.
                    var x1 = logicalStart < finish ? finish : logicalStart;
                    return Tuple.Create(int.MaxValue, int.MaxValue, logicalStart < start ? start : logicalStart, x1,
                        finishWork - work, ScheduledActivitySegments.SecondSegmentWithConnector(start, finish, start));
                }
            }
        }

        /// <summary>
        /// Explicit exclusions are checked first and win. Otherwise arrows in the connected set use
        /// the connected switches and all others the parallel switches, each chosen by direction,
        /// where a right arrow has x1 before x2.
        /// </summary>
        private static bool isIncluded(ArrowFilter arrowFilter, ArrowId arrowId, HashSet<int> connectedArrows, int id, bool arrowIsRight) {
            if (arrowFilter.excludedArrows.Contains(arrowId)) {
                return false;
            }
            if (connectedArrows.Contains(id)) {
                return arrowIsRight ? arrowFilter.includeConnectedRights : arrowFilter.includeConnectedLefts;
            }
            return arrowIsRight ? arrowFilter.includeParallelRights : arrowFilter.includeParallelLefts;
        }

        /// <summary>
        /// Working minutes of an activity's bar in the before snapshot, with actual dates capped at
        /// that snapshot's data date and remaining early dates used otherwise. It serves to stretch
        /// impact intervals of left-pointing start arrows.
        /// </summary>
        private static int beforeWorkingDuration(VirtualScheduleInputsOutputs beforeInputsOutputs, int actId, ProcessedCalendar cal) {
            var beforeAct = beforeInputsOutputs.Activities[actId];
            var dataDate = beforeInputsOutputs.DataDate;
            var start = beforeAct.actualStartR < int.MaxValue
                ? (dataDate < beforeAct.actualStartR ? dataDate : beforeAct.actualStartR)
                : beforeInputsOutputs.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[actId];
            var finish = beforeAct.actualFinishR < int.MaxValue
                ? (dataDate < beforeAct.actualFinishR ? dataDate : beforeAct.actualFinishR)
                : beforeInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId];
            return cal.GetWorkingMinutesBetween(start, finish);
        }

        /// <summary>
        /// Places every arrow on the rescheduled segments held in outputs and writes its drawn
        /// endpoints, impact interval and impact minutes into outputs.actArrows and
        /// outputs.relArrows at the arrow's own index. It reads activitySegments, logicalStarts and
        /// relCandidateStartDates from outputs, so a forward pass must already have filled them.
        /// </summary>
        internal static void scheduleProgressArrowsSRD(
            VirtualScheduleInputsOutputs beforeInputsOutputs,
            VirtualScheduleInputsOutputs afterInputsOutputs,
            ProgressArrows arrows,
            ArrowFilter arrowFilter,
            BasicAnalysisSchedulingOutputs outputs
        ) {
            TypedIndexArray<ScheduledActivitySegments> activitySegments = outputs.activitySegments;
            TypedIndexArray<ActivityProgressArrow> activityArrowMetrics = arrows.activityArrows;
            TypedIndexArray<ScheduleProgressArrow> actArrows = outputs.actArrows;
            VirtualActivities acts = afterInputsOutputs.Activities;
            TypedIndexArray<ProcessedCalendar> cals = afterInputsOutputs.Calendars;

            for (var i = 0; i < activityArrowMetrics.rawArrayUnsafe.Length; i += 1) {
                var id = i;
                var actArrow = activityArrowMetrics.rawArrayUnsafe[id];
                // Arrow direction and inclusion are judged from the arrow's original x1 and x2,
                // not from the rescheduled positions.
                bool includeInListOfArrowsToDraw = isIncluded(arrowFilter, ArrowId.NewActArrow(id), arrowFilter.connectedActArrows, id, actArrow.x1 < actArrow.x2);

                // The low 22 bits of the packed word hold the activity id, whose calendar and
                // segments are looked up in the after snapshot.
                var actId = actArrow._word & 4194303;
                var cal = cals.rawArrayUnsafe[acts[actId].calendarId];
                var resegments = activitySegments.rawArrayUnsafe[actId];
                int x1, x2;
                var arrowType = arrowTypeOf(actArrow._word);
                switch (arrowType) {
                    // An included Duration arrow ends at the rescheduled extent finish and starts
                    // workingTimeOffset working minutes earlier; example: extent finish at working
                    // time 1000 with offset 120 spans 880 to 1000. An excluded one starts at the
                    // second segment's start, or at the extent finish when there is none, and
                    // reaches forward by the offset, reusing the original x2 when it lands on the
                    // same working instant.
                    case ProgressArrowType.Duration:
                        if (includeInListOfArrowsToDraw) {
                            var bs = resegments.extentFinish;
                            x1 = cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(bs) - actArrow.workingTimeOffset);
                            x2 = bs;
                        } else {
                            var segment2 = resegments.SecondSegment.IsEmpty
                                ? new Controls.IntCoordinateInterval(resegments.extentStart, resegments.extentFinish).Finish
                                : resegments.SecondSegment.Start;
                            var rawStart = cal.ToWorkingTime(segment2) + actArrow.workingTimeOffset;
                            x1 = segment2;
                            x2 = rawStart == cal.ToWorkingTime(actArrow.x2) ? actArrow.x2 : cal.ToRealTimeStart(rawStart);
                        }
                        break;
                    // Start arrows follow the same pattern around the extent start, and the
                    // excluded form also reuses the original x2 on a matching working instant.
                    case ProgressArrowType.Start:
                        if (includeInListOfArrowsToDraw) {
                            var bs = resegments.extentStart;
                            x1 = cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(bs) - actArrow.workingTimeOffset);
                            x2 = bs;
                        } else {
                            var bs = resegments.extentStart;
                            var timePos = cal.ToWorkingTime(bs) + actArrow.workingTimeOffset;
                            x1 = bs;
                            x2 = timePos == cal.ToWorkingTime(actArrow.x2) ? actArrow.x2 : cal.ToRealTimeStartForPotentialNegative(timePos);
                        }
                        break;
                    // Finish-type arrows anchor at the extent finish. The included form reuses the
                    // original x1 when the computed working instant matches it, and the excluded
                    // form reuses the original x2.
                    case ProgressArrowType.ActualFinish or ProgressArrowType.RemainingFinish or ProgressArrowType.Finish:
                        if (includeInListOfArrowsToDraw) {
                            var bs = resegments.extentFinish;
                            var timePos = cal.ToWorkingTime(bs) - actArrow.workingTimeOffset;
                            x1 = timePos == cal.ToWorkingTime(actArrow.x1) ? actArrow.x1 : cal.ToRealTimeFinish(timePos);
                            x2 = bs;
                        } else {
                            var bs = resegments.extentFinish;
                            var timePos = cal.ToWorkingTime(bs) + actArrow.workingTimeOffset;
                            x1 = bs;
                            x2 = timePos == cal.ToWorkingTime(actArrow.x2) ? actArrow.x2 : cal.ToRealTimeFinishForPotentialNegative(timePos);
                        }
                        break;
                    // Other arrow types get int.MinValue endpoints, which later gives them zero
                    // impact minutes.
                    default:
                        x1 = int.MinValue;
                        x2 = int.MinValue;
                        break;
                }

                Controls.IntCoordinateInterval impact;
                // A right-pointing start arrow impacts its own span. A left-pointing one looks
                // back by the activity's before duration: it takes the earlier of x1 and x1 moved
                // back by that duration, and uses the range from there to x1 only if the bar's
                // extent starts before it.
                switch (arrowType) {
                    case ProgressArrowType.Start:
                        if (actArrow.x1 < actArrow.x2) {
                            impact = new Controls.IntCoordinateInterval(x1, x2);
                        } else {
                            var dur = beforeWorkingDuration(beforeInputsOutputs, actId, cal);
                            var shifted = cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(x1) - dur);
                            var earliest = x1 < shifted ? x1 : shifted;
                            var extent = new Controls.IntCoordinateInterval(resegments.extentStart, resegments.extentFinish);
                            impact = extent.Start < earliest
                                ? new Controls.IntCoordinateInterval(earliest, x1)
                                : new Controls.IntCoordinateInterval(x1 < x2 ? x1 : x2, x1 < x2 ? x2 : x1);
                        }
                        break;
                    // Finish arrows never impact time before the activity's logical start: the
                    // lower end is raised to the logical start but not beyond the arrow's right
                    // end. Example: x1 500, x2 900 and logical start 600 give an impact of 600 to
                    // 900.
                    case ProgressArrowType.ActualFinish or ProgressArrowType.Finish: {
                        var logicalStart = outputs.logicalStarts.rawArrayUnsafe[actArrow._word & 4194303];
                        if (actArrow.x1 < actArrow.x2) {
                            var lower = x1 < logicalStart ? logicalStart : x1;
                            impact = new Controls.IntCoordinateInterval(x2 < lower ? x2 : lower, x2);
                        } else {
                            var lower = x2 < logicalStart ? logicalStart : x2;
                            impact = new Controls.IntCoordinateInterval(x1 < lower ? x1 : lower, x1);
                        }
                        break;
                    }
                    default:
                        impact = new Controls.IntCoordinateInterval(x1 < x2 ? x1 : x2, x1 < x2 ? x2 : x1);
                        break;
                }

                // int.MinValue endpoints yield 0 minutes instead of a measurement.
                int minutes = impact.Start == int.MinValue || impact.Finish == int.MinValue
                    ? 0
                    : cal.GetWorkingMinutesBetweenForPotentialNegativeStart(impact.Start, impact.Finish);
                // Each result overwrites the slot with the same index as the arrow, so
                // outputs.actArrows must have at least as many slots as there are activity arrows.
                actArrows.rawArrayUnsafe[id] = new ScheduleProgressArrow(x1, x2, impact, minutes);
            }

            TypedIndexArray<RelationshipProgressArrow> relationshipArrows = arrows.relationshipArrows;
            TypedIndexArray<ScheduleProgressArrow> relArrows = outputs.relArrows;
            // Relationship arrows are placed on the successor's calendar and segments, found
            // through the relationship's successor id.
            TypedIndexArray<Types.VirtualRel> relMetrics = afterInputsOutputs.Network.GlobalNetwork.predRels;
            TypedIndexArray<int> actLogicalStarts = outputs.logicalStarts;
            TypedIndexArray<int> candidates = outputs.relCandidateStartDates;
            // The before snapshot's data date is the floor for excluded relationship start arrows
            // below.
            var dataDate2 = beforeInputsOutputs.DataDate;
            for (var i = 0; i < relationshipArrows.rawArrayUnsafe.Length; i += 1) {
                var id = i;
                var relArrow = relationshipArrows.rawArrayUnsafe[id];
                // The low 22 bits of a relationship arrow word hold the relationship id, which
                // indexes predRels and the candidate start dates.
                var relId = relArrow._word & 4194303;
                var rel = relMetrics.rawArrayUnsafe[relId];
                bool includeInListOfArrowsToDraw = isIncluded(arrowFilter, ArrowId.NewRelArrow(id), arrowFilter.connectedRelArrows, id, relArrow.x1 < relArrow.x2);

                var succId = rel.succActId;
                var cal = cals.rawArrayUnsafe[acts[succId].calendarId];
                var relCandidateStartDate = candidates.rawArrayUnsafe[relId];
                var resegments = activitySegments.rawArrayUnsafe[succId];

                int x1, x2;
                // Only Start relationship arrows get positions. Included ones run from the
                // successor's logical start, rounded to a real start, to the start of the
                // successor bar. Excluded ones run from the bar's start to the candidate start
                // moved by the offset, but never before the before-snapshot data date.
                switch (arrowTypeOf(relArrow._word)) {
                    case ProgressArrowType.Start:
                        if (includeInListOfArrowsToDraw) {
                            var time = cal.ToWorkingTime(actLogicalStarts.rawArrayUnsafe[succId]);
                            x1 = cal.ToRealTimeStart(time);
                            x2 = new Controls.IntCoordinateInterval(resegments.extentStart, resegments.extentFinish).Start;
                        } else {
                            var succFirstSegment = new Controls.IntCoordinateInterval(resegments.extentStart, resegments.extentFinish);
                            var timePos = cal.ToWorkingTime(relCandidateStartDate) + relArrow.workingTimeOffset;
                            var minus = timePos == cal.ToWorkingTime(relArrow.x2) ? relArrow.x2 : cal.ToRealTimeStartForPotentialNegative(timePos);
                            x1 = succFirstSegment.Start;
                            x2 = minus < dataDate2 ? dataDate2 : minus;
                        }
                        break;
                    default:
                        x1 = int.MinValue;
                        x2 = int.MinValue;
                        break;
                }

                Controls.IntCoordinateInterval r;
                // Only left-pointing arrows of the Start category get a non-empty impact, computed
                // as for activity start arrows but from the relationship's candidate start. All
                // other relationship arrows use the empty interval.
                if (Zenbera.Arrows.Core.getArrowCategory(arrowTypeOf(relArrow._word)).Equals(ProgressArrowCategory.Start, LanguagePrimitives.GenericEqualityComparer)
                    && !(relArrow.x1 < relArrow.x2)) {
                    var dur = beforeWorkingDuration(beforeInputsOutputs, succId, cal);
                    var shifted = cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(relCandidateStartDate) - dur);
                    var earliest = relCandidateStartDate < shifted ? relCandidateStartDate : shifted;
                    var extent = new Controls.IntCoordinateInterval(resegments.extentStart, resegments.extentFinish);
                    r = extent.Start < earliest
                        ? new Controls.IntCoordinateInterval(earliest, x1)
                        : new Controls.IntCoordinateInterval(x1 < x2 ? x1 : x2, x1 < x2 ? x2 : x1);
                } else {
                    r = Controls.IntCoordinateInterval.Empty;
                }

                // Relationship impact minutes use GetWorkingMinutesBetween, while activity arrows
                // use the negative-start variant.
                int dur2 = r.Start == int.MinValue || r.Finish == int.MinValue ? 0 : cal.GetWorkingMinutesBetween(r.Start, r.Finish);
                relArrows.rawArrayUnsafe[id] = new ScheduleProgressArrow(x1, x2, r, dur2);
            }
        }

        /// <summary>
        /// Runs one scheduling of the after snapshot with every arrow index put in the connected
        /// sets and all four boolean switches set to true, leaving excludedArrows to decide which
        /// arrows are left out. The order is fixed: the forward pass fills the segments and logical
        /// starts that scheduleProgressArrowsSRD reads, and the backward pass then runs on the same
        /// outputs.
        /// </summary>
        public static void schedule(Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs beforeInputsOutputs, VirtualScheduleInputsOutputs afterInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows, Zenbera.Arrows.Core.BasicAnalysis analysis, BasicAnalysisSchedulingOutputs outputs) {
            HashSet<int> connectedActArrows = new(), connectedRelArrows = new();
            // Arrow ids are dense from 0, so adding every index up to the array length marks every
            // arrow as connected.
            int numActArrows = arrows.activityArrows.rawArrayUnsafe.Length, i;
            for (i = 0; i < numActArrows; i += 1) {
                connectedActArrows.Add(i);
            }
            var numRelArrows = arrows.relationshipArrows.rawArrayUnsafe.Length;
            for (i = 0; i < numRelArrows; i += 1) {
                connectedRelArrows.Add(i);
            }

            ArrowFilter arrowFilter = new(connectedActArrows, connectedRelArrows, true, true, true, true)
            {
                ExcludedArrows = excludedArrows
            };

            forwardPassWithProgressArrowsSRD(beforeInputsOutputs, afterInputsOutputs, arrows, arrowFilter, outputs);

            scheduleProgressArrowsSRD(beforeInputsOutputs, afterInputsOutputs, arrows, arrowFilter, outputs);

            backwardPass(backwardPassTarget, afterInputsOutputs.Network, outputs);
        }

        /// <summary>
        /// Builds a display label from the virtual activity's description word. The top byte picks
        /// the kind and the low 24 bits are an index: an activity code for kinds 0, 2, 3 and 4, or
        /// a unified relationship for kind 1, whose predecessor code, type abbreviation and
        /// successor code are joined. Any other kind throws.
        /// </summary>
        public static string getVirtActLabel<a>(Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot virtualNetwork, int actId) {
            Types.UnifiedNetwork network = unifiedSchedule.network;
            var desc = virtualNetwork.GlobalNetwork.activityDescriptions.rawArrayUnsafe[actId];
            var codes = network.activityCodes;
            var index = desc._word & 16777215;
            switch (desc._word >> 24) {
                case 0:
                    return codes.rawArrayUnsafe[index];
                case 1:
                    Types.UnifiedRel rel = network.unifiedRels.rawArrayUnsafe[index];
                    return $"Lag: {codes.rawArrayUnsafe[rel.predActId]} ⮞ {Helpers.printRelTypeAbbrev(rel.relType)} ⮞ {codes.rawArrayUnsafe[rel.succActId]}";
                case 2:
                    return "Constraint: " + codes.rawArrayUnsafe[index];
                case 3:
                    return "Ext: " + codes.rawArrayUnsafe[index];
                case 4:
                    return "Resume: " + codes.rawArrayUnsafe[index];
                default:
                    throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Labels a relationship by the label of its successor activity.
        /// </summary>
        public static string getSuccActLabel<a>(Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot virtualNetwork, int relId) {
            Types.VirtualRel rel = virtualNetwork.GlobalNetwork.predRels.rawArrayUnsafe[relId];
            return getVirtActLabel<a>(unifiedSchedule, virtualNetwork, rel.succActId);
        }

        /// <summary>
        /// Gives the predecessor side a relationship leaves from: 2 for the finish-based
        /// FinishStart and FinishFinish, 1 for the other types. These are the values tryVisitPred
        /// stores.
        /// </summary>
        internal static byte relTypeVisitedSide(RelationshipType relType) {
            switch (relType) {
                case RelationshipType.FinishStart or RelationshipType.FinishFinish:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Tracks, per predecessor, which side has been visited (0 none, 1 start, 2 finish) and
        /// decides whether a walk may visit it now. An unvisited predecessor is marked and can be
        /// visited. A start-visited one reached over a finish-side relationship becomes
        /// finish-visited and can be visited only if it has a Dur-category arrow. Every other case
        /// cannot be visited. Example: a StartStart visit marks 1, and a later FinishStart raises
        /// it to 2 and checks the arrows.
        /// </summary>
        internal static TryVisitPredResult tryVisitPred(ProgressArrows arrows, TypedIndexArray<byte> visitedActs, int predId, RelationshipType relType) {
            switch (visitedActs.rawArrayUnsafe[predId]) {
                case 0:
                    visitedActs.rawArrayUnsafe[predId] = relTypeVisitedSide(relType);
                    return TryVisitPredResult.CanVisit;
                case 1:
                    if (relTypeVisitedSide(relType) == 2) {
                        visitedActs.rawArrayUnsafe[predId] = 2;
                        var hasDurArrow = false;
                        if (arrows.lookup.ActivityLookup.TryGetValue(predId, out var actPosInfo)) {
                            // The loop walks the activity's contiguous arrow range from the
                            // position lookup, from startIdx through startIdx + count - 1. An
                            // activity without an entry has no arrows, so hasDurArrow stays false.
                            for (var i = actPosInfo.startIdx; i <= actPosInfo.startIdx + actPosInfo.count - 1; i += 1) {
                                hasDurArrow = hasDurArrow
                                    || Zenbera.Arrows.Core.getArrowCategory(arrowTypeOf(arrows.activityArrows.rawArrayUnsafe[i]._word))
                                        .Equals(ProgressArrowCategory.Dur, LanguagePrimitives.GenericEqualityComparer);
                            }
                        }
                        return hasDurArrow ? TryVisitPredResult.CanVisitDueToDurArrow : TryVisitPredResult.CannotVisit;
                    }
                    return TryVisitPredResult.CannotVisit;
                case 2:
                    return TryVisitPredResult.CannotVisit;
                default:
                    // Values other than 0, 1 and 2 throw, so visitedActs must only ever hold
                    // those.
                    throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Grades one arrow. It collects the arrows connected to arrowId into the shared sets,
        /// reruns the forward and backward passes into outputs2 with arrowFilter2, and records the
        /// driving info toward the target. Outside delay mode it reruns the forward pass with
        /// arrowFilter before placing the arrows, then reads this arrow's impact interval from
        /// outputs2.
        /// </summary>
        internal static ArrowImpact computeArrowImpact(
            Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs,
            ProgressArrows arrows,
            FSharpValueOption<int> targetActivityId,
            BasicAnalysisSchedulingOutputs outputs,
            ArrowFilter arrowFilter, BasicAnalysisSchedulingOutputs outputs2,
            TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish, TypedIndexArray<int> relLatestDrivenTargetFinish,
            bool isInDelayMode,
            HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows, ArrowFilter arrowFilter2, Dictionary<int, ActivitySide> visitedActSides, Stack<int> actStack, Stack<int> relStack, HashSet<int> visitedActs, HashSet<int> visitedActs2, HashSet<int> visitedRels, List<int> drivenProjectFinishActs, List<int> sourceActs, ArrowId arrowId,
            int initialTargetFinish, int finalTargetFinish, Unit unitVar
        ) {
            findConnectedProgressArrows(periodStartInputsOutputs, halfStepInputsOutputs, outputs.actualStarts, relStack, visitedActSides, connectedActArrows, connectedRelArrows, arrows, arrowId);
            forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, arrowFilter2, outputs2);
            backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, outputs2);
            FSharpValueOption<Tuple<int, bool>> finishImpactInfo = recordArrowDrivingInfo(
                halfStepInputsOutputs.Network, targetActivityId, outputs2.remEarlyFinishes, outputs2.actualFinishes,
                outputs2.relDrivingStatusesBackwardPass, outputs2.projectFinish, actStack, relStack, visitedActs, visitedActs2,
                visitedRels, drivenProjectFinishActs, sourceActs, actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, arrows, arrowId
            );
            if (!isInDelayMode) {
                // Outside delay mode outputs2 is refilled by a forward pass with arrowFilter, so
                // arrow placement works on that run, while the driving info above came from the
                // arrowFilter2 run.
                forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, arrowFilter, outputs2);
            }
            scheduleProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, isInDelayMode ? arrowFilter2 : arrowFilter, outputs2);

            // A tag of 1 reads the impact from the relationship arrow results and any other tag
            // from the activity arrow results, with Item as the index.
            Controls.IntCoordinateInterval impact = arrowId.Tag == 1
                ? outputs2.relArrows.rawArrayUnsafe[arrowId.Item].impactInterval
                : outputs2.actArrows.rawArrayUnsafe[arrowId.Item].impactInterval;

            ArrowImpactfulness impactfulness;
            // Tag 0 of the value option is ValueNone: no driving finish was recorded, so the arrow
            // is non-impactful.
            if (finishImpactInfo.Tag == 0) {
                impactfulness = ArrowImpactfulness.NonImpactful;
            } else {
                var finish = finishImpactInfo.Item.Item1;
                // In delay mode the bands run upward: with an initial finish of 100 and a final
                // one of 150, a finish of 100 is non-impactful, 120 near-impactful and 160
                // impactful. Outside delay mode the final finish is the lower bound and the
                // initial finish the upper. In both modes an impact width of 0 or less is
                // non-impactful.
                if (isInDelayMode) {
                    impactfulness = impact.Width <= 0 ? ArrowImpactfulness.NonImpactful
                        : finish <= initialTargetFinish ? ArrowImpactfulness.NonImpactful
                        : finish < finalTargetFinish ? ArrowImpactfulness.NearImpactful
                        : ArrowImpactfulness.Impactful;
                } else {
                    impactfulness = impact.Width <= 0 ? ArrowImpactfulness.NonImpactful
                        : finish <= finalTargetFinish ? ArrowImpactfulness.NonImpactful
                        : finish < initialTargetFinish ? ArrowImpactfulness.NearImpactful
                        : ArrowImpactfulness.Impactful;
                }
            }

            // The connected sets come from the caller, so they are cleared here and the caller can
            // reuse them for the next arrow.
            connectedActArrows.Clear();
            connectedRelArrows.Clear();
            return new ArrowImpact(impactfulness, impact, false);
        }

        /// <summary>
        /// Runs the full analysis: a baseline from period-start data without arrows, a run with
        /// every arrow, impact grading for each arrow and path identification, all returned in one
        /// BasicAnalysis. Three outputs objects are rented from the pool. The scratch one is
        /// returned once grading is done, while the baseline and all-arrows outputs are handed to
        /// the result.
        /// </summary>
        public static Zenbera.Arrows.Core.BasicAnalysis analyzeProgress<a>(IBasicAnalysisPool pool, Types.UnifiedSchedule<a> unifiedSchedule, Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows) {
            FSharpValueOption<int> targetActivityId;
            // With an activity target, its id is translated into the virtual network's id; any
            // other target leaves targetActivityId empty, and both are passed to GetTargetFinish.
            if ((object)backwardPassTarget is Engine.BackwardPassTarget.Activity activityTarget) {
                var virtualIds = halfStepInputsOutputs.Network.GlobalNetwork.activityVirtualIds;
                targetActivityId = FSharpValueOption<int>.NewValueSome(virtualIds.rawArrayUnsafe[activityTarget.Item]);
            } else {
                targetActivityId = FSharpValueOption<int>.ValueNone;
            }

            int numActArrows = arrows.activityArrows.rawArrayUnsafe.Length;
            int numRelArrows = arrows.relationshipArrows.rawArrayUnsafe.Length;

            BasicAnalysisSchedulingOutputs baseOutputs = pool.RentOutputs(numActArrows, numRelArrows);
            // Every arrow slot starts as a placeholder with int.MinValue endpoints, because rented
            // outputs can still hold values from an earlier rent; returnRents stacks them without
            // clearing.
            var emptyArrow = new ScheduleProgressArrow(int.MinValue, int.MinValue, Controls.IntCoordinateInterval.Empty, 0);
            for (var i = 0; i < baseOutputs.actArrows.rawArrayUnsafe.Length; i += 1) {
                baseOutputs.actArrows.rawArrayUnsafe[i] = emptyArrow;
            }
            for (var i = 0; i < baseOutputs.relArrows.rawArrayUnsafe.Length; i += 1) {
                baseOutputs.relArrows.rawArrayUnsafe[i] = emptyArrow;
            }

            var actualStarts = baseOutputs.actualStarts;
            var actualFinishes = baseOutputs.actualFinishes;
            var remDurations = baseOutputs.remDurations;
            var segments = baseOutputs.activitySegments;
            var remStarts = periodStartInputsOutputs.ForwardPass.ActRemEarlyStarts;
            var remFinishes = periodStartInputsOutputs.ForwardPass.ActRemEarlyFinishes;
            var periodStartActivities = periodStartInputsOutputs.Activities;
            baseOutputs.projectFinish = periodStartInputsOutputs.ForwardPass.ProjectFinish;
            // Baseline segments use actual dates where present. Complete activities use their
            // actual start and finish, started ones their actual start with the remaining finish
            // and the period data date, and unstarted ones their remaining early start and finish.
            // The last argument is int.MinValue in every case.
            for (var i = 0; i < periodStartActivities.Length; i += 1) {
                var act = periodStartActivities[i];
                actualStarts.rawArrayUnsafe[i] = act.actualStartR;
                actualFinishes.rawArrayUnsafe[i] = act.actualFinishR;
                remDurations.rawArrayUnsafe[i] = act.rd;
                if (act.actualFinishR < int.MaxValue) {
                    segments.rawArrayUnsafe[i] = new ScheduledActivitySegments(act.actualStartR, act.actualFinishR, act.actualFinishR, int.MaxValue, int.MinValue);
                } else if (act.actualStartR < int.MaxValue) {
                    segments.rawArrayUnsafe[i] = new ScheduledActivitySegments(act.actualStartR, remFinishes.rawArrayUnsafe[i], periodStartInputsOutputs.DataDate, remStarts.rawArrayUnsafe[i], int.MinValue);
                } else {
                    var start = remStarts.rawArrayUnsafe[i];
                    segments.rawArrayUnsafe[i] = new ScheduledActivitySegments(start, remFinishes.rawArrayUnsafe[i], int.MinValue, start, int.MinValue);
                }
            }
            // The baseline logical starts and remaining early dates are copied from the
            // period-start forward pass instead of being recomputed.
            UtilFsCandidates.copyInto<int>(periodStartInputsOutputs.ForwardPass.ActLogicalEarlyStarts, baseOutputs.logicalStarts);
            UtilFsCandidates.copyInto<int>(periodStartInputsOutputs.ForwardPass.ActRemEarlyStarts, baseOutputs.remEarlyStarts);
            UtilFsCandidates.copyInto<int>(periodStartInputsOutputs.ForwardPass.ActRemEarlyFinishes, baseOutputs.remEarlyFinishes);

            // Forward-pass driving states are seeded from the period-start backward pass, with
            // both parts of each status set to the same value, so the baseline backward pass sees
            // the original driving relationships.
            TypedIndexArray<bool> relIsDriving = periodStartInputsOutputs.BackwardPass.RelIsDriving;
            TypedIndexArray<RelDrivingStatusForwardPass> relDrivingStates = baseOutputs.relDrivingStatesForwardPass;
            for (var i = 0; i < relIsDriving.rawArrayUnsafe.Length; i += 1) {
                relDrivingStates.rawArrayUnsafe[i] = relIsDriving.rawArrayUnsafe[i]
                    ? new RelDrivingStatusForwardPass(RelDrivingStateForwardPass.Driving, RelDrivingStateForwardPass.Driving)
                    : new RelDrivingStatusForwardPass(RelDrivingStateForwardPass.NotDriving, RelDrivingStateForwardPass.NotDriving);
            }
            // The baseline backward pass runs over the half-step network with period-start dates.
            // Its target finish becomes initialTargetFinish.
            backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, baseOutputs);
            int initialTargetFinish = baseOutputs.GetTargetFinish(targetActivityId);

            BasicAnalysisSchedulingOutputs allArrowsOutputs = pool.RentOutputs(numActArrows, numRelArrows);
            HashSet<int> allActArrows = new(), allRelArrows = new();
            for (var i = 0; i < numActArrows; i += 1) {
                allActArrows.Add(i);
            }
            for (var i = 0; i < numRelArrows; i += 1) {
                allRelArrows.Add(i);
            }
            // The all-arrows filter is also used by the final scheduleProgressArrowsSRD call
            // below.
            ArrowFilter allArrowsFilter = new(allActArrows, allRelArrows, true, true, true, true)
            {
                ExcludedArrows = excludedArrows
            };
            forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, allArrowsFilter, allArrowsOutputs);
            backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, allArrowsOutputs);
            // The all-arrows target finish becomes finalTargetFinish, the other bound used when
            // grading each arrow.
            int finalTargetFinish = allArrowsOutputs.GetTargetFinish(targetActivityId);

            BasicAnalysisSchedulingOutputs scratchOutputs = pool.RentOutputs(numActArrows, numRelArrows);
            ArrowImpact noImpact = new(ArrowImpactfulness.NonImpactful, Controls.IntCoordinateInterval.Empty, false);
            // Every impact starts as non-impactful with an empty interval until its arrow is
            // graded.
            TypedIndexArray<ArrowImpact> actArrowImpacts = new(ArrayModule.Create(numActArrows, noImpact));
            TypedIndexArray<ArrowImpact> relArrowImpacts = new(ArrayModule.Create(numRelArrows, noImpact));
            var numActivities = halfStepInputsOutputs.Network.GlobalNetwork.numActivities;
            // The driven-finish tables start at int.MinValue for every activity and relationship.
            // They are passed to every grading call and then to identifyPaths.
            TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish = new(ArrayModule.Create(numActivities, new ActDrivenTargetFinish(int.MinValue, int.MinValue)));
            var numRelationships = halfStepInputsOutputs.Network.GlobalNetwork.numRelationships;
            TypedIndexArray<int> relLatestDrivenTargetFinish = new(ArrayModule.Create(numRelationships, int.MinValue));
            // Delay mode means the arrows did not move the target finish earlier; example: an
            // initial finish of 100 with a final one of 150, or of 100, gives delay mode. The mode
            // chooses the connected filter switches, the grading bands and which backward-pass
            // driving statuses identifyPaths receives.
            var isInDelayMode = initialTargetFinish <= finalTargetFinish;

            // These sets, stacks and lists are created once and passed into every
            // analyzeArrowImpact call, so the calls share them in turn.
            HashSet<int> connectedActArrows = new(), connectedRelArrows = new();
            ArrowFilter connectedArrowFilter = isInDelayMode
                ? new ArrowFilter(connectedActArrows, connectedRelArrows, true, true, false, true) { ExcludedArrows = excludedArrows }
                : new ArrowFilter(connectedActArrows, connectedRelArrows, false, false, true, true) { ExcludedArrows = excludedArrows };

            Dictionary<int, ActivitySide> visitedActSides = new();
            Stack<int> actStack = new();
            Stack<int> relStack = new();
            HashSet<int> visitedActs = new();
            HashSet<int> visitedActs2 = new();
            HashSet<int> visitedRels = new();
            List<int> drivenProjectFinishActs = new();
            List<int> sourceActs = new();
            // Activity arrows are graded first, then relationship arrows. Both loops share the
            // same scratch outputs and collections, with ArrowId telling each call which kind of
            // arrow it grades.
            for (var i = 0; i < numActArrows; i += 1) {
                actArrowImpacts.rawArrayUnsafe[i] = analyzeArrowImpact(
                    backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows, excludedArrows, targetActivityId,
                    allArrowsOutputs, allArrowsFilter, scratchOutputs, actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, isInDelayMode,
                    connectedActArrows, connectedRelArrows, connectedArrowFilter, visitedActSides, actStack, relStack, visitedActs, visitedActs2,
                    visitedRels, drivenProjectFinishActs, sourceActs, initialTargetFinish, finalTargetFinish, ArrowId.NewActArrow(i)
                );
            }
            for (var i = 0; i < numRelArrows; i += 1) {
                relArrowImpacts.rawArrayUnsafe[i] = analyzeArrowImpact(
                    backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows, excludedArrows, targetActivityId,
                    allArrowsOutputs, allArrowsFilter, scratchOutputs, actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, isInDelayMode,
                    connectedActArrows, connectedRelArrows, connectedArrowFilter, visitedActSides, actStack, relStack, visitedActs, visitedActs2,
                    visitedRels, drivenProjectFinishActs, sourceActs, initialTargetFinish, finalTargetFinish, ArrowId.NewRelArrow(i)
                );
            }
            // The scratch outputs go back to the pool once grading is done and are not used
            // afterwards.
            scratchOutputs.ReturnToPool();

            // identifyPaths returns a four-item tuple whose items go into the result unchanged.
            var paths = identifyPaths<a>(
                pool, unifiedSchedule, halfStepInputsOutputs.Network, periodStartInputsOutputs, allArrowsOutputs, targetActivityId, arrows,
                actLatestDrivenTargetFinish, relLatestDrivenTargetFinish,
                isInDelayMode ? allArrowsOutputs.relDrivingStatusesBackwardPass : baseOutputs.relDrivingStatusesBackwardPass
            );
            // Arrow positions are written into allArrowsOutputs last, after path identification,
            // so the returned analysis carries the all-arrows placement.
            scheduleProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, allArrowsFilter, allArrowsOutputs);
            return new Zenbera.Arrows.Core.BasicAnalysis(
                pool, arrows, baseOutputs, initialTargetFinish, allArrowsOutputs, finalTargetFinish, isInDelayMode, targetActivityId,
                actArrowImpacts, relArrowImpacts, paths.Item1, paths.Item2, paths.Item3, paths.Item4
            );
        }

        /// <summary>
        /// Each call creates a new analyzer.
        /// </summary>
        public static IBasicAnalyzer getService() {
            return new BasicAnalyzer();
        }

        #endregion progress arrows

        /// <summary>
        /// Holds a start, a finish and an eligibility flag for a lag arrow. Ordering is by start,
        /// then finish, then the flag, and equality compares all three fields.
        /// </summary>
        [Serializable]
        internal readonly struct LagEndpoints : IEquatable<LagEndpoints>, IStructuralEquatable, IComparable<LagEndpoints>, IComparable, IStructuralComparable {
            internal readonly int start;
            internal readonly int finish;
            internal readonly bool lagArrowEligible;

            public LagEndpoints(int start, int finish, bool lagArrowEligible) {
                this.start = start;
                this.finish = finish;
                this.lagArrowEligible = lagArrowEligible;
            }

            internal int Start => start;

            internal int Finish => finish;

            internal bool LagArrowEligible => lagArrowEligible;

            public int CompareTo(LagEndpoints obj) {
                int c = start.CompareTo(obj.start);
                if (c != 0) return c;
                c = finish.CompareTo(obj.finish);
                if (c != 0) return c;
                return lagArrowEligible.CompareTo(obj.lagArrowEligible);
            }

            public int CompareTo(object obj) => CompareTo((LagEndpoints)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((LagEndpoints)obj);

            /// <summary>
            /// The fields are folded in reverse declaration order: each step adds the field to the
            /// previous hash mixed by shifts, plus a fixed constant. Equal values therefore always
            /// hash equally.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                int hash = 0;
                hash = -1640531527 + ((lagArrowEligible ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (finish + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (start + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            internal bool Equals(LagEndpoints obj, IEqualityComparer comp) => Equals(obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is LagEndpoints other && Equals(other, comp);

            public bool Equals(LagEndpoints obj) =>
                start == obj.start && finish == obj.finish && lagArrowEligible == obj.lagArrowEligible;

            public override bool Equals(object obj) => obj is LagEndpoints other && Equals(other);
        }

        /// <summary>
        /// Two-case value: a Start side that records whether predecessors were skipped (tag 0), or
        /// a Finish side (tag 1). Start sorts before Finish, Start sides order false before true,
        /// and any two Finish sides are equal.
        /// </summary>
        [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal readonly struct ActivitySide : IEquatable<ActivitySide>, IStructuralEquatable, IComparable<ActivitySide>, IComparable, IStructuralComparable {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly bool _skippedPreds;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            private ActivitySide(bool skippedPreds, int tag) {
                _skippedPreds = skippedPreds;
                _tag = tag;
            }

            /// <summary>
            /// Builds a side from a bare tag with skippedPreds false; Finish uses it with tag 1.
            /// </summary>
            internal ActivitySide(int _tag) {
                _skippedPreds = false;
                this._tag = _tag;
            }

            internal static ActivitySide NewStart(bool _skippedPreds) => new ActivitySide(_skippedPreds, 0);

            internal bool IsStart => Tag == 0;

            internal static ActivitySide Finish => new(1);

            internal bool IsFinish => Tag == 1;

            internal bool skippedPreds => _skippedPreds;

            internal int Tag => _tag;

            [SpecialName]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivitySide, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActivitySide, string>, Unit, string, string, ActivitySide>("%+A")).Invoke(this);

            public int CompareTo(ActivitySide obj) {
                if (_tag == obj._tag) {
                    return Tag == 0 ? _skippedPreds.CompareTo(obj._skippedPreds) : 0;
                }
                return _tag - obj._tag;
            }

            public int CompareTo(object obj) => CompareTo((ActivitySide)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((ActivitySide)obj);

            /// <summary>
            /// Finish sides hash to their tag and Start sides to a hash of the flag, consistent
            /// with Equals ignoring the flag for Finish.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) {
                if (Tag == 0) {
                    int hash = 0;
                    hash = -1640531527 + ((_skippedPreds ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return _tag;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            internal bool Equals(ActivitySide obj, IEqualityComparer comp) => Equals(obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is ActivitySide other && Equals(other, comp);

            public bool Equals(ActivitySide obj) {
                if (_tag == obj._tag) {
                    return Tag != 0 || _skippedPreds == obj._skippedPreds;
                }
                return false;
            }

            public override bool Equals(object obj) => obj is ActivitySide other && Equals(other);
        }

        [Serializable]
        internal partial class ArrowFilter {
            /// <summary>
            /// With includeParallelLefts, decides by direction whether arrows outside the connected
            /// sets are drawn; a right arrow has x1 before x2.
            /// </summary>
            internal bool includeParallelRights;

            internal bool includeParallelLefts;

            /// <summary>
            /// The connected switches apply to arrow ids found in connectedActArrows or
            /// connectedRelArrows.
            /// </summary>
            internal bool includeConnectedRights;

            internal bool includeConnectedLefts;

            internal HashSet<int> connectedRelArrows;

            internal HashSet<int> connectedActArrows;

            /// <summary>
            /// Checked first in isIncluded, so an excluded arrow is never included, whatever the
            /// other switches say.
            /// </summary>
            internal HashSet<ArrowId> excludedArrows;

            internal HashSet<ArrowId> ExcludedArrows {
                get { return excludedArrows; }
                set { excludedArrows = value; }
            }
        }

        /// <summary>
        /// Per-activity logical dates in corrected and uncorrected forms, plus a candidate start.
        /// All six fields take part in ordering, equality and hashing, compared in declaration
        /// order.
        /// </summary>
        [Serializable]
        internal readonly struct LogicalDates : IEquatable<LogicalDates>, IStructuralEquatable, IComparable<LogicalDates>, IComparable, IStructuralComparable {
            internal readonly int _logicalStart;
            internal readonly int _logicalStartUncorrected;
            internal readonly int _logicalFinish;
            internal readonly int _logicalFinishUncorrected;
            internal readonly int _candidateStart;
            internal readonly bool _candidateStartRequiresCalendarAdjustment;

            internal int logicalStart => _logicalStart;

            internal int logicalStartUncorrected => _logicalStartUncorrected;

            internal int logicalFinish => _logicalFinish;

            internal int logicalFinishUncorrected => _logicalFinishUncorrected;

            internal int candidateStart => _candidateStart;

            internal bool candidateStartRequiresCalendarAdjustment => _candidateStartRequiresCalendarAdjustment;

            internal LogicalDates(int logicalStart, int logicalStartUncorrected, int logicalFinish, int logicalFinishUncorrected, int candidateStart, bool candidateStartRequiresCalendarAdjustment) {
                _logicalStart = logicalStart;
                _logicalStartUncorrected = logicalStartUncorrected;
                _logicalFinish = logicalFinish;
                _logicalFinishUncorrected = logicalFinishUncorrected;
                _candidateStart = candidateStart;
                _candidateStartRequiresCalendarAdjustment = candidateStartRequiresCalendarAdjustment;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LogicalDates, string>, Unit, string, string, LogicalDates>("%+A")).Invoke(this);

            public int CompareTo(LogicalDates obj) {
                int c = _logicalStart.CompareTo(obj._logicalStart);
                if (c != 0) return c;
                c = _logicalStartUncorrected.CompareTo(obj._logicalStartUncorrected);
                if (c != 0) return c;
                c = _logicalFinish.CompareTo(obj._logicalFinish);
                if (c != 0) return c;
                c = _logicalFinishUncorrected.CompareTo(obj._logicalFinishUncorrected);
                if (c != 0) return c;
                c = _candidateStart.CompareTo(obj._candidateStart);
                if (c != 0) return c;
                return _candidateStartRequiresCalendarAdjustment.CompareTo(obj._candidateStartRequiresCalendarAdjustment);
            }

            public int CompareTo(object obj) => CompareTo((LogicalDates)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((LogicalDates)obj);

            public int GetHashCode(IEqualityComparer comp) {
                int hash = 0;
                hash = -1640531527 + ((_candidateStartRequiresCalendarAdjustment ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_candidateStart + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_logicalFinishUncorrected + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_logicalFinish + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_logicalStartUncorrected + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_logicalStart + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            internal bool Equals(LogicalDates obj, IEqualityComparer comp) => Equals(obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is LogicalDates other && Equals(other, comp);

            public bool Equals(LogicalDates obj) =>
                _logicalStart == obj._logicalStart
                && _logicalStartUncorrected == obj._logicalStartUncorrected
                && _logicalFinish == obj._logicalFinish
                && _logicalFinishUncorrected == obj._logicalFinishUncorrected
                && _candidateStart == obj._candidateStart
                && _candidateStartRequiresCalendarAdjustment == obj._candidateStartRequiresCalendarAdjustment;

            public override bool Equals(object obj) => obj is LogicalDates other && Equals(other);
        }

        /// <summary>
        /// An arrow reduced to its endpoints in real time and working time, with workingTimeOffset
        /// equal to x2WT - x1WT, plus active and actualized flags. All seven fields take part in
        /// equality, ordering and hashing.
        /// </summary>
        [Serializable]
        internal readonly struct ProcessedArrow : IEquatable<ProcessedArrow>, IStructuralEquatable, IComparable<ProcessedArrow>, IComparable, IStructuralComparable {
            internal readonly bool _isActive;
            internal readonly bool _wasActualizedBefore;
            internal readonly int _x1;
            internal readonly int _x1WT;
            internal readonly int _x2;
            internal readonly int _x2WT;
            internal readonly int _workingTimeOffset;

            internal bool isActive => _isActive;

            internal bool wasActualizedBefore => _wasActualizedBefore;

            internal int x1 => _x1;

            internal int x1WT => _x1WT;

            internal int x2 => _x2;

            internal int x2WT => _x2WT;

            internal int workingTimeOffset => _workingTimeOffset;

            internal ProcessedArrow(bool isActive, bool wasActualizedBefore, int x1, int x1WT, int x2, int x2WT, int workingTimeOffset) {
                _isActive = isActive;
                _wasActualizedBefore = wasActualizedBefore;
                _x1 = x1;
                _x1WT = x1WT;
                _x2 = x2;
                _x2WT = x2WT;
                _workingTimeOffset = workingTimeOffset;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ProcessedArrow, string>, Unit, string, string, ProcessedArrow>("%+A")).Invoke(this);

            public int CompareTo(ProcessedArrow obj) {
                int c = _isActive.CompareTo(obj._isActive);
                if (c != 0) return c;
                c = _wasActualizedBefore.CompareTo(obj._wasActualizedBefore);
                if (c != 0) return c;
                c = _x1.CompareTo(obj._x1);
                if (c != 0) return c;
                c = _x1WT.CompareTo(obj._x1WT);
                if (c != 0) return c;
                c = _x2.CompareTo(obj._x2);
                if (c != 0) return c;
                c = _x2WT.CompareTo(obj._x2WT);
                if (c != 0) return c;
                return _workingTimeOffset.CompareTo(obj._workingTimeOffset);
            }

            public int CompareTo(object obj) => CompareTo((ProcessedArrow)obj);

            public int CompareTo(object obj, IComparer comp) => CompareTo((ProcessedArrow)obj);

            public int GetHashCode(IEqualityComparer comp) {
                int hash = 0;
                hash = -1640531527 + (_workingTimeOffset + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_x2WT + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_x2 + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_x1WT + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_x1 + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((_wasActualizedBefore ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((_isActive ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            internal bool Equals(ProcessedArrow obj, IEqualityComparer comp) => Equals(obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is ProcessedArrow other && Equals(other, comp);

            /// <summary>
            /// Dummies are recognised by x2 alone being int.MinValue; the two dummy values differ
            /// only in isActive.
            /// </summary>
            internal bool IsDummy => _x2 == int.MinValue;

            internal static ProcessedArrow DummyActive => new(true, false, int.MinValue, int.MinValue, int.MinValue, int.MinValue, 0);

            internal static ProcessedArrow DummyInactive => new(false, false, int.MinValue, int.MinValue, int.MinValue, int.MinValue, 0);

            /// <summary>
            /// Working times are taken on the supplied calendar, so the offset is in that
            /// calendar's working minutes; example: x1 at working time 300 and x2 at 420 give 120.
            /// ActualStart and ActualFinish arrows count as actualized before.
            /// </summary>
            internal static ProcessedArrow From(bool isActive, ActivityProgressArrow arrow, ProcessedCalendar cal) {
                var x1WT = cal.ToWorkingTime(arrow.x1);
                var x2WT = cal.ToWorkingTime(arrow.x2);
                var arrowType = arrowTypeOf(arrow._word);
                var wasActualizedBefore = arrowType == ProgressArrowType.ActualStart || arrowType == ProgressArrowType.ActualFinish;
                return new(isActive, wasActualizedBefore, arrow.x1, x1WT, arrow.x2, x2WT, x2WT - x1WT);
            }

            /// <summary>
            /// Relationship arrows are never marked as actualized before.
            /// </summary>
            internal static ProcessedArrow From(bool isActive, RelationshipProgressArrow arrow, ProcessedCalendar cal) {
                var x1WT = cal.ToWorkingTime(arrow.x1);
                var x2WT = cal.ToWorkingTime(arrow.x2);
                return new(isActive, false, arrow.x1, x1WT, arrow.x2, x2WT, x2WT - x1WT);
            }

            public bool Equals(ProcessedArrow obj) =>
                _isActive == obj._isActive
                && _wasActualizedBefore == obj._wasActualizedBefore
                && _x1 == obj._x1
                && _x1WT == obj._x1WT
                && _x2 == obj._x2
                && _x2WT == obj._x2WT
                && _workingTimeOffset == obj._workingTimeOffset;

            public override bool Equals(object obj) => obj is ProcessedArrow other && Equals(other);
        }

        /// <summary>
        /// A start and finish pair. analyzeProgress sets one per activity to int.MinValue for both
        /// values before grading starts.
        /// </summary>
        [Serializable]
        public readonly struct ActDrivenTargetFinish : IEquatable<ActDrivenTargetFinish>, IStructuralEquatable {
            internal readonly int _start;

            internal readonly int _finish;

            public int start => _start;

            public int finish => _finish;

            public ActDrivenTargetFinish(int start, int finish) {
                _start = start;
                _finish = finish;
            }

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ActDrivenTargetFinish, string>, Unit, string, string, ActDrivenTargetFinish>("%+A")).Invoke(this);

            public int GetHashCode(IEqualityComparer comp) {
                int hash = 0;
                hash = -1640531527 + (_finish + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (_start + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(ActDrivenTargetFinish obj, IEqualityComparer comp) => Equals(obj);

            public bool Equals(object obj, IEqualityComparer comp) => obj is ActDrivenTargetFinish other && Equals(other, comp);

            public bool Equals(ActDrivenTargetFinish obj) => _start == obj._start && _finish == obj._finish;

            public override bool Equals(object obj) => obj is ActDrivenTargetFinish other && Equals(other);
        }

        /// <summary>
        /// Three-way result of tryVisitPred, ordered CannotVisit (0), CanVisitDueToDurArrow (1),
        /// CanVisit (2). Equality, ordering and hashing all use only the tag.
        /// </summary>
        [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
        public readonly struct TryVisitPredResult : IEquatable<TryVisitPredResult>, IStructuralEquatable, IComparable<TryVisitPredResult>, IComparable, IStructuralComparable {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            public static TryVisitPredResult CannotVisit => new(0);

            public bool IsCannotVisit => Tag == 0;

            public static TryVisitPredResult CanVisitDueToDurArrow => new(1);

            public bool IsCanVisitDueToDurArrow => Tag == 1;

            public static TryVisitPredResult CanVisit => new(2);

            public bool IsCanVisit => Tag == 2;

            internal TryVisitPredResult(int _tag) {
                this._tag = _tag;
            }

            public int Tag => _tag;

            [SpecialName]
            internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TryVisitPredResult, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TryVisitPredResult, string>, Unit, string, string, TryVisitPredResult>("%+A")).Invoke(this);

            public int CompareTo(TryVisitPredResult obj) {
                if (_tag == obj._tag) return 0;
                return _tag - obj._tag;
            }

            public int CompareTo(object obj) {
                return CompareTo((TryVisitPredResult)obj);
            }

            public int CompareTo(object obj, IComparer comp) {
                return CompareTo((TryVisitPredResult)obj);
            }

            public int GetHashCode(IEqualityComparer comp) {
                return _tag;
            }

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(TryVisitPredResult obj, IEqualityComparer comp) {
                return _tag == obj._tag;
            }

            public bool Equals(object obj, IEqualityComparer comp) {
                if (obj is TryVisitPredResult tmp) return Equals(tmp, comp);
                else return false;
            }

            public bool Equals(TryVisitPredResult obj) {
                return _tag == obj._tag;
            }

            public override bool Equals(object obj) {
                if (obj is TryVisitPredResult objTmp) return Equals(objTmp);
                else return false;
            }
        }

        /// <summary>
        /// Reads an activity's remaining early finish from outputs on each call, so it returns what
        /// the outputs hold at that moment, not at construction.
        /// </summary>
        [Serializable]
        internal sealed class RemEarlyFinishGetter : FSharpFunc<int, int> {
            public BasicAnalysisSchedulingOutputs outputs;

            internal RemEarlyFinishGetter(BasicAnalysisSchedulingOutputs outputs) {
                this.outputs = outputs;
            }

            public override int Invoke(int actId) {
                return outputs.remEarlyFinishes.rawArrayUnsafe[actId];
            }
        }

        /// <summary>
        /// Orders predecessor tuples by their third item alone, a value tuple compared element by
        /// element. The relationship and the visit result do not affect the order.
        /// </summary>
        internal static class PredecessorComparer {
            internal static int Invoke(
                Tuple<Types.VirtualRelationship, TryVisitPredResult, ValueTuple<int, bool, int>> x,
                Tuple<Types.VirtualRelationship, TryVisitPredResult, ValueTuple<int, bool, int>> y
            ) {
                return x.Item3.CompareTo(y.Item3);
            }
        }

        /// <summary>
        /// Turns a path description into a BasicAnalysisPath. Items 2 to 5 give offset and length
        /// of the relationship and activity id ranges, items 6 and 7 the arrow id range, and item 1
        /// and the two Rest booleans pass through. The id ranges are reversed in place in the
        /// shared buffers, so building the same path twice would flip them back.
        /// </summary>
        [Serializable]
        internal sealed class PathBuilder : OptimizedClosures.FSharpFunc<int, ValueTuple<int, int, int, int, int, int, int, ValueTuple<bool, bool>>, BasicAnalysisPath> {
            public Memory<int> actIdsMemory;
            public Memory<int> relIdsMemory;
            public ReadOnlyMemory<ArrowId> arrowIdsMemory;

            internal PathBuilder(Memory<int> actIdsMemory, Memory<int> relIdsMemory, ReadOnlyMemory<ArrowId> arrowIdsMemory) {
                this.actIdsMemory = actIdsMemory;
                this.relIdsMemory = relIdsMemory;
                this.arrowIdsMemory = arrowIdsMemory;
            }

            public override BasicAnalysisPath Invoke(int idx, ValueTuple<int, int, int, int, int, int, int, ValueTuple<bool, bool>> pathInfo) {
                Memory<int> relIds = relIdsMemory.Slice(pathInfo.Item2, pathInfo.Item3);
                Memory<int> actIds = actIdsMemory.Slice(pathInfo.Item4, pathInfo.Item5);
                relIds.Span.Reverse();
                actIds.Span.Reverse();
                return new BasicAnalysisPath(
                    idx, pathInfo.Item1, pathInfo.Rest.Item1, pathInfo.Rest.Item2,
                    (ReadOnlyMemory<int>)actIds, (ReadOnlyMemory<int>)relIds,
                    arrowIdsMemory.Slice(pathInfo.Item6, pathInfo.Item7)
                );
            }
        }

        [Serializable]
        public partial class BasicAnalysisPool : UtilFsCandidates.IArrayPool<Zenbera.Shared.Arrow>, UtilFsCandidates.IArrayPool<Zenbera.Shared.PathInfo>, UtilFsCandidates.IArrayPool<ActivityRowDetailInfo>, UtilFsCandidates.IArrayPool<int>, UtilFsCandidates.IArrayPool<GanttRowDirectoryInfo>, IBasicAnalysisPool {
            /// <summary>
            /// outputsPool groups returned outputs objects by their activity and relationship arrow
            /// counts, as returnRents computes them from the array lengths.
            /// </summary>
            internal int numRels;
            internal int numActs;
            internal object lockObj;
            internal Dictionary<ValueTuple<int, int>, Stack<BasicAnalysisSchedulingOutputs>> outputsPool;
            internal HashSet<object> currentGenRents;
            internal HashSet<object> newGenRents;
            internal bool hasNewGen;

            /// <summary>
            /// Returns every rented object. Outputs objects go onto a stack per size pair,
            /// unchanged, and arrays go back to the shared ArrayPool without clearing. Any other
            /// type throws, after the objects already handled in the loop were returned.
            /// </summary>
            internal void returnRents(HashSet<object> rents) {
                foreach (var rent in rents) {
                    switch (rent) {
                        case BasicAnalysisSchedulingOutputs outputs: {
                            var key = new ValueTuple<int, int>(outputs.actArrows.rawArrayUnsafe.Length, outputs.relArrows.rawArrayUnsafe.Length);
                            if (!outputsPool.TryGetValue(key, out var stack)) {
                                stack = new Stack<BasicAnalysisSchedulingOutputs>();
                                outputsPool.Add(key, stack);
                            }
                            stack.Push(outputs);
                            break;
                        }
                        case int[] ints:
                            ArrayPool<int>.Shared.Return(ints, false);
                            break;
                        case ArrowId[] arrowIds:
                            ArrayPool<ArrowId>.Shared.Return(arrowIds, false);
                            break;
                        case GanttRowDirectoryInfo[] rowDirectoryInfos:
                            ArrayPool<GanttRowDirectoryInfo>.Shared.Return(rowDirectoryInfos, false);
                            break;
                        case ActivityRowDetailInfo[] rowDetailInfos:
                            ArrayPool<ActivityRowDetailInfo>.Shared.Return(rowDetailInfos, false);
                            break;
                        case Zenbera.Shared.PathInfo[] pathInfos:
                            ArrayPool<Zenbera.Shared.PathInfo>.Shared.Return(pathInfos, false);
                            break;
                        case Zenbera.Shared.Arrow[] sharedArrows:
                            ArrayPool<Zenbera.Shared.Arrow>.Shared.Return(sharedArrows, false);
                            break;
                        default:
                            throw new Exception("impossible");
                    }
                }
            }
        }

        /// <summary>
        /// Commit passes the mode to the pool's CommitNewGeneration, and Dispose calls
        /// CancelNewGeneration, so leaving a using block cancels the new generation.
        /// </summary>
        [Serializable]
        internal sealed class PoolGeneration : IBasicAnalysisPoolGeneration {
            public BasicAnalysisPool pool;

            void IBasicAnalysisPoolGeneration.Commit(BasicAnalysisPoolGenerationCommitMode mode) {
                pool.CommitNewGeneration(mode);
            }

            void IDisposable.Dispose() {
                pool.CancelNewGeneration();
            }
        }

        /// <summary>
        /// Implements IBasicAnalyzer by forwarding each member to the static functions above.
        /// Analyze fixes the schedule's calendar type to ProcessedCalendar.
        /// </summary>
        [Serializable]
        internal sealed class BasicAnalyzer : IBasicAnalyzer {
            /// <summary>
            /// Each call creates a new pool sized by the given activity and relationship counts.
            /// </summary>
            IBasicAnalysisPool IBasicAnalyzer.GetDataSetPool(int numActivities, int numRelationships) {
                return new BasicAnalysisPool(numActivities, numRelationships);
            }

            ProgressArrows IBasicAnalyzer.DetermineProgressArrows(VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs) {
                return determineProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs);
            }

            void IBasicAnalyzer.Schedule(Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs beforeInputsOutputs, VirtualScheduleInputsOutputs afterInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows, Zenbera.Arrows.Core.BasicAnalysis analysis, BasicAnalysisSchedulingOutputs outputs) {
                schedule(backwardPassTarget, beforeInputsOutputs, afterInputsOutputs, arrows, excludedArrows, analysis, outputs);
            }

            Zenbera.Arrows.Core.BasicAnalysis IBasicAnalyzer.Analyze(IBasicAnalysisPool pool, Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows) {
                return analyzeProgress<ProcessedCalendar>(pool, unifiedSchedule, backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows, excludedArrows);
            }
        }
    }
}
