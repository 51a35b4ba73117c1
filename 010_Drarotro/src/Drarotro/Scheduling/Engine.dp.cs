using System;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling;

public static partial class Engine
{
    /// <summary>
    /// Computes (start, finish) for the remaining work, counting remDuration working units back
    /// from logicalFinish; the returned finish is never earlier than the calendar shift of
    /// logicalFinish.
    /// </summary>
    internal static ValueTuple<int, int> dp(int dataDate, ActivityInputs activity, int logicalStart, int logicalFinish, ReferenceProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse, Unit unitVar)
    {
        int num = calendar.ToWorkingTime(logicalFinish);
        int realIndex = num - remDuration;
        int num5;
        if (realIndex < 0)
        {
            // Remaining work does not fit before the calendar begins; int.MinValue leaves the
            // start unbounded, so realIndex below is always greater.
            num5 = int.MinValue;
        }
        else if (hasBackwardImpulse)
        {
            num5 = calendar.ToRealTimeFinish(realIndex);
        }
        else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
        {
            // Bit 32 of the flags marks stableOnFinishMinutes in the field name; such activities
            // map to a finish boundary as a backward impulse does.
            num5 = calendar.ToRealTimeFinish(realIndex);
        }
        else
        {
            num5 = calendar.ToRealTimeStart(realIndex);
        }
        int num3 = num5;
        num = calendar.ShiftToNextStartOrFinish(logicalFinish);
        int num4;
        // Work is never placed before the status date, so a start in the past is pushed forward to
        // dataDate.
        if (logicalStart < dataDate)
        {
            num4 = dataDate;
        }
        else
        {
            num4 = logicalStart;
        }
        realIndex = num4;
        if (realIndex > num3)
        {
            int num6 = calendar.ToWorkingTime(realIndex);
            int num8;
            if (hasBackwardImpulse)
            {
                num8 = calendar.ToRealTimeFinish(num6);
            }
            else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0)
            {
                num8 = calendar.ShiftToNextStartOrFinish(realIndex);
            }
            else
            {
                num8 = calendar.ToRealTimeStart(num6);
            }
            int num9 = num8;
            int num10 = calendar.ToRealTimeFinish(num6 + remDuration);
            int num12;
            // When pushed forward, the finish is at least start plus remDuration working units.
            if (num9 < num10)
            {
                num12 = num10;
            }
            else
            {
                num12 = num9;
            }
            int num11 = num12;
            int fst = num9;
            int snd;
            if (num11 < num)
            {
                snd = num;
            }
            else
            {
                snd = num11;
            }
            return new ValueTuple<int, int>(fst, snd);
        }
        int fst2 = num3;
        int snd2;
        if (num3 < num)
        {
            snd2 = num;
        }
        else
        {
            snd2 = num3;
        }
        return new ValueTuple<int, int>(fst2, snd2);
    }
}
