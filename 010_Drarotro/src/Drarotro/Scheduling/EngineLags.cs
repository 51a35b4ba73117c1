using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        public enum ActShiftingStatus
        {
        }

        /// <summary>
        /// An impulse (a what-if shift of activities); int.MaxValue for the three times means unset.
        /// </summary>
        public sealed record ImpulseData(
            int TEarly,
            int TLate,
            int TOrig,
            Dictionary<int, int> ShiftByActivityId,
            TypedIndexArray<bool> ActIsImpulsed,
            TypedIndexArray<bool> ActIsAffected,
            TypedIndexArray<ActShiftingStatus> ActShiftingStatuses,
            HashSet<int> AffectedActivityIds,
            List<StableOnFinishMinuteSwitchback> Switchbacks);

        /// <summary>
        /// Moves a real time by lag working minutes of the calendar (back for a negative lag). The
        /// result is the earliest real time at which that many working minutes are done, so a lag
        /// that ends with a shift lands on the shift's finish, not on the next start. A lag that
        /// reaches back before the calendar's first minute gives int.MinValue, as dp/ds/dw do.
        /// </summary>
        public static int applyLag(int realTime, int lag, ReferenceProcessedCalendar calendar)
        {
            if (lag == 0)
                return realTime;
            var workingTime = calendar.ToWorkingTime(realTime) + lag;
            return workingTime < 0 ? int.MinValue : calendar.ToRealTimeFinish(workingTime);
        }

        /// <summary>
        /// The remaining lag of a finish-to-finish, start-to-start or start-to-finish relationship:
        /// FF counts from the predecessor's actual finish as FS does, SS and SF from its actual start.
        /// </summary>
        internal static int computeRemainingLagOtherRelTypes<T>(ScheduleInputs<T> schedule, ActivityInputs activity, int lag, ActivityInputs pred, RelationshipType relType, ReferenceProcessedCalendar calendar, Unit unitVar)
        {
            var predActual = relType == RelationshipType.FinishFinish ? pred.actualFinishR : pred.actualStartR;
            if (activity.actualFinishR < int.MaxValue && predActual < int.MaxValue)
                return 0;
            if (predActual <= schedule.dataDate)
                return Math.Max(0, lag - calendar.GetWorkingMinutesBetween(predActual, schedule.dataDate));
            return lag;
        }
    }
}
