using System;
using System.Collections.Generic;
using System.Threading;

namespace Drarotro.Scheduling
{
    /// <summary>
    /// Class that, given a <see cref="Calendar"/>, provides access to various values (and certain cached buffers) that
    /// that are computed as needed.
    /// </summary>
    public class ReferenceProcessedCalendar
    {
        private class Buffers
        {
            public readonly int[] toWorkingTime;
            public readonly int[] toRealTimeStart;
            public readonly int[] shiftToNextStartOrFinish;
            public readonly int[] realTimeDistanceToNextNonworkingPeriod;

            public Buffers(
                int[] toWorkingTime,
                int[] toRealTimeStart,
                int[] shiftToNextStartOrFinish,
                int[] realTimeDistanceToNextNonworkingPeriod
            )
            {
                this.toWorkingTime = toWorkingTime;
                this.toRealTimeStart = toRealTimeStart;
                this.shiftToNextStartOrFinish = shiftToNextStartOrFinish;
                this.realTimeDistanceToNextNonworkingPeriod = realTimeDistanceToNextNonworkingPeriod;
            }
        }
        private readonly Calendar calendar;
        private readonly DateTime baseDateTime;
        private Buffers buffers;

        public ReferenceProcessedCalendar(
            int id,
            Calendar calendar,
            int initialDomainMaxRealTime,
            DateTime baseDateTime
        )
        {
            this.calendar = calendar;
            this.baseDateTime = baseDateTime;
            static int[] emptyArray() => Array.Empty<int>();
            // Start from empty arrays so construction uses the same extension path as later
            // growth.
            this.buffers = ExtendBuffers( calendar, baseDateTime, new Buffers( emptyArray(), emptyArray(), emptyArray(), emptyArray() ), initialDomainMaxRealTime );
            Id = id;
        }

        public int Id { get; }

        public Calendar SourceCalendar => this.calendar;

        /// <summary>
        /// Returns the maximum ordinal that is allowed to be passed to the <c>to*</c> methods of a
        /// <see cref="ReferenceProcessedCalendar"/>. Each call to a <c>to*</c> method
        /// with an input that is over a specific domain argument triggers a resize of the buffers that
        /// cover that domain.
        /// </summary>
        public int DomainMaxRealTime => this.buffers.toWorkingTime.Length - 1;
    
        /// <summary>
        /// Ensures that this <see cref="ReferenceProcessedCalendar"/> can be queried for all values
        /// up to and including the specified <paramref name="maxValue"/>. Calls to <see cref="ToWorkingTime"/>
        /// and <see cref="ToRealTimeStart"/> trigger a resize of the buffers (if necessary) to be sufficient
        /// to answer the provided inputs. These buffers are then used to answer all other queries, which is 
        /// what allows for <c>O(1)</c> runtime complexity.
        /// </summary>
        public void EnsureDomainRealTime( int maxValue ) 
        {
            // Read the field once so the length check and the extension work on the same snapshot,
            // even if another thread replaces this.buffers meanwhile.
            var readonlyBuffers = this.buffers;
            if ( maxValue >= readonlyBuffers.toWorkingTime.Length )
            {
                // The extension is computed from the snapshot outside any lock, so two threads may
                // both build new buffers; only one is published, and the loop below keeps the
                // published set from ever shrinking.
                var newBuffers = ExtendBuffers( this.calendar, this.baseDateTime, readonlyBuffers, maxValue );

                var actual = readonlyBuffers;
                while ( maxValue >= actual.toWorkingTime.Length )
                {
                    // Retry until the published buffers cover maxValue. If another thread already
                    // swapped in a larger set, CompareExchange returns it, the loop exits, and
                    // this thread's newBuffers is discarded. Buffers are never mutated after
                    // publication, so readers holding an older reference still see consistent
                    // arrays.
                    actual = Interlocked.CompareExchange( ref this.buffers, newBuffers, actual );
                }
            }
        }

        public void EnsureDomainWorkingTime( int maxValue )
        {
            var readonlyBuffers = this.buffers;
            if ( maxValue >= readonlyBuffers.toRealTimeStart.Length )
            {
                // to find the minimal real-time needed to cover our working time,
                // we find the first real-time for the next needed half-open working minute,
                // handwavey just add one to the length right now,
                // then find the finish time for the prior minute, which should give us more than enough.

                var workingTimeDelta = maxValue - readonlyBuffers.toRealTimeStart.Length + 1;
                // Start searching from the first real-time day that isn't yet covered.
                var baseDateTime = minToDateTime( this.baseDateTime, readonlyBuffers.toWorkingTime.Length );
                var baseDate = DateOnly.FromDateTime( baseDateTime );
                var newStartTime = CalendarHelpers.getStartForward( this.calendar, baseDate, workingTimeDelta );

                // Truncating minutes is exact here, since baseDateTime has no time component and
                // times are minute-based.
                var maxMinuteForNextSlice = dateTimeToMin( this.baseDateTime, newStartTime );
                EnsureDomainRealTime( maxMinuteForNextSlice );
            }
        }

        /// <summary>
        /// Given a real-time minute index, return the working-time. 
        /// The buffers are extended as needed via <see cref="EnsureDomainRealTime"/>.
        /// </summary>
        public int ToWorkingTime( int input )
        {
            this.EnsureDomainRealTime( input );

            // see also `ToWorkingTimeUnsafe`
            return this.buffers.toWorkingTime[input];
        }

        /// <summary>
        /// Given a working-time index, return the real-time index which is referenced as a start.
        /// </summary>
        public int ToRealTimeStart( int input ) 
        {
            this.EnsureDomainWorkingTime( input );

            // see also `ToRealTimeStartUnsafe`
            return this.buffers.toRealTimeStart[input];
        }

        /// <summary>
        /// Given a working-time index, return the real-time index which is referenced as the finish
        /// (that is, the first moment in real time which is not included).
        /// </summary>
        public int ToRealTimeFinish( int input )
        {
            this.EnsureDomainWorkingTime( input );

            // see also `ToRealTimeFinishUnsafe`
            return input != 0
                ? this.buffers.toRealTimeStart[input - 1] + 1
                : 0;
        }

        /// <summary>
        /// For an arbitrary real-time input (<paramref name="input"/>), get the index of a real-time moment
        /// to add to that input to produce a real-time that is a start or finish of a shift, which
        /// start or finish is next in time.
        /// </summary>
        public int ShiftToNextStartOrFinish( int input )
        {
            this.EnsureDomainRealTime( input );

            // see also `ShiftToNextStartOrFinishUnsafe`
            return this.buffers.shiftToNextStartOrFinish[input];
        }

        /// <summary>
        /// For an arbitrary real-time input which is known to be working (<paramref name="input"/>), 
        /// get the index of a real-time moment to add to that input to produce a real-time that is
        /// the next start or finish of a shift
        /// </summary>
        public int GetRealTimeDistanceToNextNonworkingPeriod( int input )
        {
            this.EnsureDomainRealTime( input );

            // see also GetRealTimeDistanceToNextNonworkingPeriodUnsafe
            return this.buffers.realTimeDistanceToNextNonworkingPeriod[input];
        }

        public int GetRealTimeDistanceToNextNonworkingPeriodForNegative( int input )
        {
            // Computed directly from the calendar, without the buffers, so an input before
            // baseDateTime is never used as an array index.
            var inputDateTime = minToDateTime( this.baseDateTime, input );
            var inputDate = DateOnly.FromDateTime(inputDateTime);

            // Only exceptions on or after the input's date matter; -1 means there are none, which
            // gives an empty span.
            var nextExceptionIdx =Array.FindIndex( calendar.Exceptions, exn => exn.Date >= inputDate );
            var nextExceptions = nextExceptionIdx >= 0 ? new Span<CalendarException>(calendar.Exceptions).Slice( nextExceptionIdx ) : Span<CalendarException>.Empty;

            return CalendarHelpers.getNextNonworkingPeriodOffsetPartial(
                nextExceptions,
                calendar.StandardShifts,
                inputDateTime,
                prevMinWasNonworking: true
            );
        }
        #region Unsafe Methods

        /// <summary>
        /// "Unsafe Methods" that assume a prior call to
        /// <see cref="EnsureDomainRealTime( int )"/> or <see cref="EnsureDomainWorkingTime( int )"/>
        /// with a <c>maxValue</c> greater than <paramref name="input"/>.
        /// </summary>
        public int ToWorkingTimeUnsafe( int input )
        {
            return this.buffers.toWorkingTime[input];
        }

        /// <inheritdoc cref="ToWorkingTimeUnsafe"/>
        public int ToRealTimeStartUnsafe( int input ) 
        { 
            return this.buffers.toRealTimeStart[input];
        }

        /// <inheritdoc cref="ToWorkingTimeUnsafe"/>
        public int ToRealTimeFinishUnsafe( int input )
        {
            return input != 0
                ? this.buffers.toRealTimeStart[input - 1] + 1
                : 0;
        }

        /// <inheritdoc cref="ToWorkingTimeUnsafe"/>
        public int ShiftToNextStartOrFinishUnsafe( int input )
        {
            return this.buffers.shiftToNextStartOrFinish[input];
        }

        /// <inheritdoc cref="ToWorkingTimeUnsafe"/>
        public int GetRealTimeDistanceToNextNonworkingPeriodUnsafe( int input )
        {
            return this.buffers.realTimeDistanceToNextNonworkingPeriod[input];
        }
        #endregion // Unsafe methods

        /// <summary>
        /// Returns the number of working minutes between the specified start and finish.
        /// </summary>
        public int GetWorkingMinutesBetween( int start, int finish ) 
        {
            // Both ends are covered, so the arguments may be passed in either order; with finish
            // before start the result is negative.
            this.EnsureDomainRealTime( Math.Max( start, finish ) );

            // see also GetWorkingMinutesBetweenUnsafe
            return 
                this.buffers.toWorkingTime[finish] 
                - this.buffers.toWorkingTime[start];
        }

        public int GetWorkingMinutesBetweenUnsafe( int start, int finish ) 
        {
            return 
                this.buffers.toWorkingTime[finish] 
                - this.buffers.toWorkingTime[start];
        }

        public void GetWorkShiftsBetween( int start, int finish, List<WorkShift> output ) 
        {
            // Checked before the buffers are extended, so a bad range never triggers an
            // allocation.
            if ( start > finish )
                throw new ArgumentException("cannot be greater than finish", nameof(start));

            this.EnsureDomainRealTime( finish );

            this.getWorkingIntervalsBetween( start, finish, output );
        }
        public void GetWorkShiftsBetweenUnsafe( int start, int finish, List<WorkShift> output ) 
        {
            if ( start > finish )
                throw new ArgumentException("cannot be greater than finish", nameof(start));

            this.getWorkingIntervalsBetween( start, finish, output );
        }

        private void getWorkingIntervalsBetween( int start, int finish, List<WorkShift> output )
        {
            // Snap start to the real-time start of its working minute: for a non-working start
            // this lands on the next shift start, so the first WorkShift never begins inside a
            // gap.
            var currentStart = this.buffers.toRealTimeStart[this.buffers.toWorkingTime[start]];

            while ( currentStart < finish ) 
            {
                var currentDistanceToNextNonworking = this.buffers.realTimeDistanceToNextNonworkingPeriod[currentStart];
                // Int32.MaxValue means no non-working period follows, so the interval is clipped
                // to finish instead of adding to MaxValue, which would overflow.
                var overallNonworkStart = currentDistanceToNextNonworking == Int32.MaxValue ? finish : Math.Min( finish, currentStart + currentDistanceToNextNonworking );
                output.Add( new WorkShift( currentStart, overallNonworkStart ) );

                // Jump to the first working minute at or after the end of this interval; the loop
                // ends once that start reaches finish.
                currentStart = this.buffers.toRealTimeStart[this.buffers.toWorkingTime[overallNonworkStart]];
            }
        }


        private static DateTime minToDateTime( DateTime baseDateTime, int realTimeMin )
        {
            return baseDateTime.AddMinutes( realTimeMin );
        }

        private static int dateTimeToMin( DateTime baseDateTime, DateTime dt )
        {
            return (int)(dt - baseDateTime).TotalMinutes;
        }

        /// <summary>
        /// Produces new buffers that extend the given buffers up to the end of the day
        /// containing the requested real-time minute.
        /// </summary>
        private static Buffers ExtendBuffers( Calendar calendar, DateTime baseDate, Buffers buffers, int requestedMaxRealTimeMinute )
        {
            // baseDate must be midnight so that buffer index 0 lines up with the start of a
            // calendar day and each day spans exactly 1440 indexes.
            if (baseDate.Date != baseDate)
                throw new ArgumentException("cannot have a time component", nameof(baseDate));

            // Callers must only extend; rebuilding a covered range would redo copied work, so this
            // is rejected rather than ignored.
            if (requestedMaxRealTimeMinute < buffers.toWorkingTime.Length)
                throw new ArgumentException("the buffers already cover the requested minute", nameof(requestedMaxRealTimeMinute));

            // we want to produce arrays which have a domain (max index) of computedMaxMinute

            var computedMaxDateTime = minToDateTime( baseDate, requestedMaxRealTimeMinute ); 
            var computedDate = computedMaxDateTime.Date;

            // Round the domain up to the last minute of the requested day. For example, with base
            // at midnight and 1500 requested (day 1, 01:00), computedMaxMinute is 2879, so the new
            // arrays hold 2880 entries.
            var computedMaxMinute = dateTimeToMin( baseDate, computedMaxDateTime.Date.AddDays( 1 ).AddMinutes( -1 ) );
            var bufferLen = buffers.toWorkingTime.Length;

            // find last real time minute for day
            var bufferEndTime = minToDateTime( baseDate, bufferLen );
            var calendarIntervalShiftsOutput = CalendarHelpers.getCalendarIntervalShifts( calendar, DateOnly.FromDateTime(bufferEndTime), DateOnly.FromDateTime(computedDate) );

            var dayShifts = calendarIntervalShiftsOutput.shifts;
            var numDaysInInterval = calendarIntervalShiftsOutput.numDaysInInterval;
            var nextExceptionIdx = calendarIntervalShiftsOutput.nextExceptionIdx;

            var exceptionsReadonlySpan = nextExceptionIdx >= calendar.Exceptions.Length ? Span<CalendarException>.Empty : new Span<CalendarException>(calendar.Exceptions).Slice( nextExceptionIdx );

            // The first working minute after the extended domain, used as the target for trailing
            // non-working minutes in toRealTimeStart and shiftToNextStartOrFinish.
            var lastRealTimeMinute = computedMaxMinute + 1
                + CalendarHelpers.getNextWorkingMinOffset(
                    exceptionsReadonlySpan,
                    calendar.StandardShifts,
                    DateOnly.FromDateTime( computedDate.AddDays(1) ),
                    currOffset: 0
                );

            //
            // Section 1: fill buffers.toWorkingTime
            // In this section we fill the toWorkingTime array so that indexing into it with <= computedMaxMinute
            // gives the number of functionally "working" minutes since the baseDateTime.
            // 

            // find the last seen value in the existing buffer so we can start from there
            var lastSeenValue = bufferLen != 0
                // we know, from above, that buffers.toWorkingTime has length > 0 (since bufferLen as computed from it is > 0)
                ? new FillState( buffers.toWorkingTime[ buffers.toWorkingTime.Length - 1 ], buffers.toWorkingTime[ buffers.toWorkingTime.Length - 1 ] == buffers.toWorkingTime[ buffers.toWorkingTime.Length - 2 ] )
                : new FillState( -1, false );

            var toWorkingTime = new int[ computedMaxMinute + 1 ];

            // Section 1.a: copy old buffer data (no masking)
            buffers.toWorkingTime.CopyTo( new Span<int>( toWorkingTime ) );
            // Only indexes from bufferLen onward are written below; earlier ones keep the copied
            // values.
            var newBufferToFill = new Span<int>(toWorkingTime).Slice( bufferLen );

            // Section 1.b: Append data for the "new days". 
            // For each new day, we have either the first time index from the prior day 
            // (assuming the prior day was non-working) 
            // or we continue from the value we had on the prior day, plus a number-of-working-minutes offset, 
            // which is what we do when we have a working day.
            int toWorkingTimeCurrentValue = lastSeenValue.lastSeenValueWasNonworking ? lastSeenValue.lastSeenValue : lastSeenValue.lastSeenValue + 1;
            // Shift minutes are relative to bufferLen, so this offset starts at 0 for the first
            // new day.
            int toWorkingTimePreviousEndMinute = 0;

            foreach ( var sh in dayShifts )
            {
                // this looks weird;
                // the intention is to "fill" down into
                // the prior "non-working" region
                CalendarHelpers.fillSubarray(
                    toWorkingTime,
                    bufferLen + toWorkingTimePreviousEndMinute, 
                    sh.StartMinute - toWorkingTimePreviousEndMinute,
                    toWorkingTimeCurrentValue
                );

                // fill in the offsets for the working region
                CalendarHelpers.fillIncreasingSubarray(
                    toWorkingTime, 
                    bufferLen + sh.StartMinute,
                    sh.Length,
                    toWorkingTimeCurrentValue
                );

                // Each shift adds its length, so toWorkingTime stays non-decreasing across shifts
                // and across calls.
                toWorkingTimeCurrentValue += sh.Length;
                toWorkingTimePreviousEndMinute = sh.FinishMinute;
            }

            // Minutes after the last shift, or the whole range when there are no shifts, hold the
            // next working index.
            newBufferToFill = newBufferToFill.Slice( toWorkingTimePreviousEndMinute );
            // for the end of the day, or if we had no shifts to fill,
            // we fill with the the last seen value + 1, which represents
            // the "next" working time index
            newBufferToFill.Fill( toWorkingTimeCurrentValue );

            //
            // Section 2: fill buffers.toRealTimeStart
            // Indexig into toRealTimeStart with a working time index "i"
            // gives as output the real time index which "starts" work at that
            // "offset". Effectively, this array has the invariant
            // toRealTimeStart[i] = toRealTimeStart[i-1] + 1
            // unless the gap in between the two indexes is not working.
            var totalToRealTimeStartLength = toWorkingTime[toWorkingTime.Length-1]+1;

            var toRealTimeStart = new int[ totalToRealTimeStartLength ];
            buffers.toRealTimeStart.CopyTo( new Span<int>(toRealTimeStart) );
            // When the previous buffer ended on a non-working minute, its last toRealTimeStart
            // slot was only a placeholder pointing past the buffer, so it is overwritten by the
            // first new shift.
            var toRealTimeStartCurrent = lastSeenValue.lastSeenValueWasNonworking 
                ? buffers.toRealTimeStart.Length - 1
                : buffers.toRealTimeStart.Length;
            foreach ( var ws in dayShifts )
            {
                CalendarHelpers.fillIncreasingSubarray(
                    toRealTimeStart,
                    toRealTimeStartCurrent,
                    ws.Length,
                    bufferLen + ws.StartMinute 
                );

                toRealTimeStartCurrent += ws.Length;
            }

            // the last slot, if not filled by a shift, points at the next working minute past the buffers
            if ( toRealTimeStartCurrent < toRealTimeStart.Length )
                toRealTimeStart[ toRealTimeStart.Length-1 ] = lastRealTimeMinute;

            //
            // Section 3: fill buffers.shiftToNextStartOrFinish
            // Non-working minutes map to the start of the next shift;
            // minutes within a shift map to themselves.
            // 

            var shiftToNextStartOrFinish = new int[ computedMaxMinute + 1 ];
            buffers.shiftToNextStartOrFinish.CopyTo( new Span<int>(shiftToNextStartOrFinish) );
            var newBufferToFill3 = new Span<int>(shiftToNextStartOrFinish).Slice( bufferLen );
            toWorkingTimePreviousEndMinute = 0;
            // All shifts but the last are handled here; the last may run to the end of the buffer
            // and is clamped separately below.
            for ( int i = 0; i <= dayShifts.Count-2; ++i )
            {
                var ws = dayShifts[i];
                CalendarHelpers.fillSubarray(
                    shiftToNextStartOrFinish, 
                    bufferLen + toWorkingTimePreviousEndMinute, 
                    ws.StartMinute - toWorkingTimePreviousEndMinute,
                    bufferLen + ws.StartMinute
                );

                CalendarHelpers.fillIncreasingSubarray(
                    shiftToNextStartOrFinish,
                    bufferLen + ws.StartMinute,
                    ws.Length + 1, 
                    bufferLen + ws.StartMinute
                );

                // The next gap starts one past the finish, because the finish minute itself is
                // written as its own value by the increasing fill above.
                toWorkingTimePreviousEndMinute = ws.FinishMinute + 1;
            }

            if ( dayShifts.Count > 0 ) 
            {
                var ws = dayShifts[dayShifts.Count-1];
                CalendarHelpers.fillSubarray(
                    shiftToNextStartOrFinish, 
                    bufferLen + toWorkingTimePreviousEndMinute, 
                    ws.StartMinute - toWorkingTimePreviousEndMinute,
                    bufferLen + ws.StartMinute
                );

                // minutes of the last shift, up to and including its finish,
                // are themselves a shift start or finish, bounded by the end of the buffer
                for ( int i = ws.StartMinute; i <= Math.Min( ws.FinishMinute, newBufferToFill3.Length - 1); ++i )
                {
                    newBufferToFill3[i] = bufferLen + i;
                }
                // Clamping keeps the Slice below within bounds when the last shift runs to the end
                // of the domain; the Slice is then empty and the finish written above stays.
                toWorkingTimePreviousEndMinute = Math.Min( ws.FinishMinute + 1, newBufferToFill3.Length );
            }

            newBufferToFill3 = newBufferToFill3.Slice( toWorkingTimePreviousEndMinute );
            // Remaining minutes after the last shift point to the first working minute beyond the
            // domain.
            newBufferToFill3.Fill( lastRealTimeMinute );

            // special case: if there were buffers before and their last seen value (which is the last index of
            // the previous toWorkingTime) was working, then the first new minute (bufferLen) is a shift finish and maps to itself
            if ( bufferLen > 0 && !lastSeenValue.lastSeenValueWasNonworking ) 
            {
                shiftToNextStartOrFinish[bufferLen] = bufferLen;
            }

            //
            // Section 4:
            // For each real-time minute past the end of the baseDateTime,
            // we would like to return the number of minutes until the next non-working period,
            // where "next non-working period" is implicitly past the end of the passed-in,
            // known-to-be-known-working real-time minute (think: if we're at the beginning of
            // an interval, we don't want "current period" or "current interval", we want
            // the _next_ non-working period).
            // 

            var realTimeDistanceToNextNonworkingPeriod = new int[ computedMaxMinute + 1 ];
            buffers.realTimeDistanceToNextNonworkingPeriod.CopyTo( new Span<int>(realTimeDistanceToNextNonworkingPeriod) );
            // True when the domain ends outside a shift, that is, when there are no shifts or the
            // last one finishes before the final day ends.
            bool valueAtLastMinute = dayShifts.Count == 0 || dayShifts[dayShifts.Count-1].FinishMinute < ( 24*60*numDaysInInterval );
            var gapToNextNonworkingTime = CalendarHelpers.getNextNonworkingPeriodOffset(
                exceptionsReadonlySpan,
                calendar.StandardShifts,
                DateOnly.FromDateTime( computedDate.AddDays(1) ),
                prevMinWasNonworking: valueAtLastMinute
            );
            // A gap of int.MaxValue means the calendar has no later non-working period; this
            // sentinel is kept instead of being added to, which would overflow.
            int nextNonWorkingStartMinute = gapToNextNonworkingTime < int.MaxValue ? computedMaxMinute + 1 + gapToNextNonworkingTime : int.MaxValue;
            int nonWorkStartMinute = computedMaxMinute + 1;
            int workStartMinute = computedMaxMinute + 1;

            // Walk shifts backwards so each shift's distances count down toward the nearest
            // non-working start that follows it.
            for ( var index = dayShifts.Count-1; index >= 0; --index )
            {
                var ws = dayShifts[index];
                var workEnd = bufferLen + ws.FinishMinute;

                if ( nextNonWorkingStartMinute < int.MaxValue )
                {
                    CalendarHelpers.fillDecreasingSubarray(
                        realTimeDistanceToNextNonworkingPeriod, 
                        workEnd, 
                        nonWorkStartMinute - workEnd,
                        nextNonWorkingStartMinute - workEnd
                    );
                }
                else
                {
                    CalendarHelpers.fillSubarray(
                        realTimeDistanceToNextNonworkingPeriod,
                        workEnd,
                        nonWorkStartMinute - workEnd,
                        Int32.MaxValue
                    );
                }

                // A shift finish that doesn't touch the next shift start is a real non-working
                // boundary: distance 0 there, and it becomes the target for earlier minutes.
                // Adjacent shifts fall through and keep the farther target.
                if ( workEnd < workStartMinute )
                {
                    realTimeDistanceToNextNonworkingPeriod[ workEnd ] = 0;

                    nextNonWorkingStartMinute = workEnd;
                }

                workStartMinute = bufferLen + ws.StartMinute;
                nonWorkStartMinute = workEnd;
            }

            // Minutes before the first shift's finish, or the whole range if there are no shifts,
            // count down to the nearest non-working start found so far.
            var wsBeginningOfDay = dayShifts.Count == 0 ? 24*60*numDaysInInterval : dayShifts[0].FinishMinute;
            if ( nextNonWorkingStartMinute < int.MaxValue ) 
            {
                CalendarHelpers.fillDecreasingSubarray(
                    realTimeDistanceToNextNonworkingPeriod,
                    bufferLen,
                    wsBeginningOfDay,
                    nextNonWorkingStartMinute - bufferLen
                );
            }
            else
            {
                CalendarHelpers.fillSubarray(
                    realTimeDistanceToNextNonworkingPeriod,
                    bufferLen,
                    wsBeginningOfDay,
                    Int32.MaxValue
                );
            }

            // special case: if the real time minute before the last one from the prior buffer
            // is != 0, then buffers.toRealTimeStart[i+1] = toRealTimeStart[i] + 1, which means
            // the distance to the next nonworking period is 0
            if ( bufferLen > 0 && realTimeDistanceToNextNonworkingPeriod[bufferLen-1] == 1 )
                realTimeDistanceToNextNonworkingPeriod[bufferLen] = 0;


            return new Buffers( toWorkingTime, toRealTimeStart, shiftToNextStartOrFinish, realTimeDistanceToNextNonworkingPeriod);
        }

        /// <summary>
        /// Helper for <see cref="ExtendBuffers"/>; used for tracking value / flag between runs.
        /// </summary>
        private record struct FillState(int lastSeenValue, bool lastSeenValueWasNonworking);
    }
}
