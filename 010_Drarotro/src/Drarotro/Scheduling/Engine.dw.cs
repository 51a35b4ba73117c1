/*
 * Places an activity's remaining duration on a processed calendar by first planning it backward
 * from a logical finish to get a soft start. It then compares that soft start with a forward
 * start, which is the input logical start raised to at least the data date. When the forward start
 * is later, the finish is rebuilt from it. Either way, the returned finish is never earlier than
 * the calendar-shifted input finish.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling;

using Bits = System.Collections.BitArray;

public static partial class Engine
{
  internal static (int, int) dw(
    int dataDate,
    ActivityInputs activity,
    ReferenceProcessedCalendar calendar,
    int remDuration,
    bool hasBackwardImpulse,
    int inputLogicalStart,
    int inputLogicalFinish,
    Unit unitVar
    )
  {
    var logicalFinish = calendar.ToWorkingTime(inputLogicalFinish);
    // Backward plan in working time: a working finish of 20 with remDuration 5 gives a logical
    // start of 15.
    var logicalStart = logicalFinish - remDuration;
    // A negative start maps to int.MinValue, so any later forward start takes the first branch.
    // Flag bit 32, like a backward impulse, maps the start to the finish side of a working period.
    int softStart =
      logicalStart < 0
        ? int.MinValue
        : hasBackwardImpulse
          ? calendar.ToRealTimeFinish(logicalStart)
          : (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0
            ? calendar.ToRealTimeFinish(logicalStart)
            : calendar.ToRealTimeStart(logicalStart);

    logicalFinish = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);

    // Work cannot be placed before the data date.
    int logicalStart2 =
      inputLogicalStart < dataDate
        ? dataDate
        : inputLogicalStart;

    if (logicalStart2 > softStart)
    {
      var remCT = calendar.ToWorkingTime(logicalStart2);

      int realStart =
        hasBackwardImpulse
          ? calendar.ToRealTimeFinish (remCT)
          : (activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) != 0
            ? calendar.ShiftToNextStartOrFinish(logicalStart2)
            : calendar.ToRealTimeStart(remCT);

      // Clamped so the finish never precedes the chosen start.
      var realFinish = Math.Max(calendar.ToRealTimeFinish(remCT + remDuration), realStart);
      var finish = Math.Max(realFinish, logicalFinish);

      return (realStart, finish);
    }
    else
    {
      var realFinish = Math.Max(softStart, logicalFinish);

      return (softStart, realFinish);
    }
  }
}
