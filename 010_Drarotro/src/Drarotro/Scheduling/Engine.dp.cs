/*
 * Computes a (start, finish) pair for an activity's remaining work against a calendar. It first
 * backs off remDuration in working time from the logical finish to get a candidate start. If the
 * logical start, clamped to dataDate, is later than that candidate, it schedules forward from the
 * clamped start instead. Either way, the finish is never earlier than the logical finish shifted
 * by ShiftToNextStartOrFinish.
 */
using System;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling;

public static partial class Engine
{
    internal static ValueTuple<int, int> dp(int dataDate, ActivityInputs activity, int logicalStart, int logicalFinish, ReferenceProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse, Unit unitVar)
    {
        int finishMark = calendar.ToWorkingTime(logicalFinish);
        // Example: if logicalFinish maps to working time 100 and remDuration is 30, the candidate
        // is at working time 70.
        int startPoint = finishMark - remDuration;
        int candidateStart;
        if (startPoint < 0)
        {
            // Remaining work does not fit before the calendar begins; int.MinValue leaves the
            // start unbounded, so startPoint below is always greater.
            candidateStart = int.MinValue;
        }
        else if (hasBackwardImpulse)
        {
            candidateStart = calendar.ToRealTimeFinish(startPoint);
        }
        else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
        {
            candidateStart = calendar.ToRealTimeFinish(startPoint);
        }
        else
        {
            candidateStart = calendar.ToRealTimeStart(startPoint);
        }
        // finishMark is reused from here on as the lower bound for the returned finish.
        finishMark = calendar.ShiftToNextStartOrFinish(logicalFinish);
        int clampedStart;
        // This keeps the start from falling before the data date.
        if (logicalStart < dataDate)
        {
            clampedStart = dataDate;
        }
        else
        {
            clampedStart = logicalStart;
        }
        startPoint = clampedStart;
        // Forward scheduling applies only when the clamped start lies after the backed-off
        // candidate.
        if (startPoint > candidateStart)
        {
            int workingStart = calendar.ToWorkingTime(startPoint);
            int realStart;
            if (hasBackwardImpulse)
            {
                realStart = calendar.ToRealTimeFinish(workingStart);
            }
            else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
            {
                realStart = calendar.ShiftToNextStartOrFinish(startPoint);
            }
            else
            {
                realStart = calendar.ToRealTimeStart(workingStart);
            }
            // The forward finish is the working start plus remDuration, converted back to real
            // time.
            int forwardFinish = calendar.ToRealTimeFinish(workingStart + remDuration);
            int latestFinish;
            // Taking the later of the start and the forward finish keeps the finish from preceding
            // the start.
            if (realStart < forwardFinish)
            {
                latestFinish = forwardFinish;
            }
            else
            {
                latestFinish = realStart;
            }
            int shiftedFinish;
            if (latestFinish < finishMark)
            {
                shiftedFinish = finishMark;
            }
            else
            {
                shiftedFinish = latestFinish;
            }
            return new ValueTuple<int, int>(realStart, shiftedFinish);
        }
        int resultFinish;
        // When the candidate start is kept, the finish is the later of it and finishMark.
        if (candidateStart < finishMark)
        {
            resultFinish = finishMark;
        }
        else
        {
            resultFinish = candidateStart;
        }
        return new ValueTuple<int, int>(candidateStart, resultFinish);
    }
}
