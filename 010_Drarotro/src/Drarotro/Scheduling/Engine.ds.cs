/*
 * Places an activity's remaining work as a (start, finish) pair. It first works backward from the
 * logical finish in calendar working time. If the data date or logical start falls later, it
 * schedules forward from that point instead. In both cases the finish is no earlier than the next
 * calendar boundary after the logical finish. A backward impulse or flag bit 32 selects
 * finish-side real-time conversions.
 */
using System;
using Drarotro.Shared;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        internal static (int, int) ds(int dataDate,
            ActivityInputs activity, ReferenceProcessedCalendar calendar,
            int remDuration, bool hasBackwardImpulse, int inputLogicalStart, int inputLogicalFinish)
        {
            int finishMark = calendar.ToWorkingTime(inputLogicalFinish);
            int startPoint = finishMark - remDuration;
            int candidateStart;
            if (startPoint < 0)
            {
                // A negative working point means the remaining duration reaches before the
                // calendar's working-time origin. int.MinValue lets the forward branch below take
                // over for any later start.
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
            finishMark = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
            // The forward start is clamped to the data date, so with dataDate 100 and
            // inputLogicalStart 80 it is 100.
            startPoint = ((inputLogicalStart < dataDate) ? dataDate : inputLogicalStart);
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
                int forwardFinish = calendar.ToRealTimeFinish(workingStart + remDuration);
                // The finish is the latest of realStart, the forward working finish and
                // finishMark.
                int latestFinish = ((realStart > forwardFinish) ? realStart : forwardFinish);
                int shiftedFinish = ((latestFinish < finishMark) ? finishMark : latestFinish);
                return new ValueTuple<int, int>(realStart, shiftedFinish);
            }

            int resultFinish;
            // The backward start stands, and the finish is lifted to finishMark if it would
            // otherwise come earlier.
            if (candidateStart >= finishMark)
            {
                resultFinish = candidateStart;
            }
            else
            {
                resultFinish = finishMark;
            }
            return new ValueTuple<int, int>(candidateStart, resultFinish);
        }
    }
}
