/*
 * Does working-time arithmetic over a calendar whose shift times are minutes from a day's midnight
 * (0 to 1440). Standard shifts are indexed by DayOfWeek, and dated exceptions replace a day's
 * shifts. The walkers step one day at a time. On each day they use the head of a date-sorted
 * exception span if it falls on that day, and slice it off once the day is passed, so callers pass
 * exceptions dated on or after the start day. Results are minute offsets from a starting point or
 * DateTimes. The vectorized fill helpers at the end use lookup vectors that the static constructor
 * builds once.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Numerics;
using UtilFs;

namespace Drarotro;


public static class CalendarHelpers
{
    /// <summary>
    /// Shift ends may equal this value, meaning the shift runs to the next midnight. Multiples of
    /// it turn day distances into minute offsets.
    /// </summary>
    private const int OneDayInMinutes = 1440;

    /// <summary>
    /// Returns the field of factors named by factorType. An enum value outside the four handled
    /// cases throws.
    /// </summary>
    public static double getConversionFactor(TimeConversionFactor factorType, TimeConversionFactors factors)
    {
        switch (factorType)
        {
            case TimeConversionFactor.HoursPerDay:
                return factors.hoursPerDay;
            case TimeConversionFactor.HoursPerWeek:
                return factors.hoursPerWeek;
            case TimeConversionFactor.HoursPerMonth:
                return factors.hoursPerMonth;
            case TimeConversionFactor.HoursPerYear:
                return factors.hoursPerYear;
            default:
                throw new Exception("impossible");
        }
    }
    /// <summary>
    /// nextExceptionIdx is int.MaxValue when no exception falls on or after firstDay. Otherwise it
    /// is the index after the last exception matched, so it can equal exceptions.Length.
    /// </summary>
    public readonly record struct GetCalendarIntervalShiftsOutput(IReadOnlyList<WorkShift> shifts, int numDaysInInterval, int nextExceptionIdx) { };
    /// <summary>
    /// Lays out every day from firstDay to lastDay inclusive as one list, each shift moved by 1440
    /// minutes per day after firstDay. Example: with a Monday firstDay, Tuesday's 480–720 becomes
    /// 1920–2160. firstDay must not come after lastDay.
    /// </summary>
    public static GetCalendarIntervalShiftsOutput getCalendarIntervalShifts(Calendar calendar, DateOnly firstDay, DateOnly lastDay)
    {
        // The capacity assumes about two shifts per day; the list grows if more are added.
        List<WorkShift> shifts = new List<WorkShift>(2 * (lastDay.DayNumber - firstDay.DayNumber));

        CalendarException[] exns = calendar.exceptions;
        WorkShift[][] std = calendar.standardShifts;

        int exID = Array.FindIndex(exns, exn => exn.date >= firstDay); // the index of the first exception affecting the days.
        // int.MaxValue fails the exID < exns.Length test below, so no day is taken from an
        // exception.
        if (exID < 0) exID = int.MaxValue; // all exceptions are in the past.

        int exnDayOffset;
        if (exID < exns.Length)
            exnDayOffset = exns[exID].date.DayNumber - firstDay.DayNumber;
        else exnDayOffset = int.MaxValue;

        int minOffset = 0;
        int dayCount = lastDay.DayNumber - firstDay.DayNumber + 1;
        for (int d = 0; d != dayCount; ++d)
        {
            // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so standardShifts must hold
            // seven arrays in that order.
            WorkShift[] shiftsToday = d == exnDayOffset
                ? calendar.exceptions[exID].shifts
                : std[(int)firstDay.AddDays(d).DayOfWeek];

            foreach (WorkShift shift in shiftsToday)
                shifts.Add(new WorkShift(minOffset + shift.start, minOffset + shift.end));
            minOffset += OneDayInMinutes;
            // Only the next index is ever checked, so exceptions must be in ascending date order
            // with one per date.
            if (d == exnDayOffset)
            {
                ++exID;
                exnDayOffset = exID < exns.Length ? exns[exID].date.DayNumber - firstDay.DayNumber : int.MaxValue;
            }
        }
        return new GetCalendarIntervalShiftsOutput(shifts, dayCount, exID);
    }

    /// <summary>
    /// Returns currOffset plus the first shift start on the first day, from currDay on, that has
    /// shifts; each skipped empty day adds 1440. Example: from Saturday with currOffset 0, an empty
    /// weekend and Monday starting at 480 give 2*1440+480 = 3360.
    /// </summary>
    public static int getNextWorkingMinOffset(Span<CalendarException> remExceptions, WorkShift[][] standardShifts, DateOnly currDay, int currOffset)
    {
        while (true)
        {
            bool isException = remExceptions.Length > 0 && (remExceptions[0].date == currDay);
            WorkShift[] dayShifts = isException ? remExceptions[0].shifts : standardShifts[(int)currDay.DayOfWeek];

            // Only dayShifts[0] is read, so shifts are taken as sorted by start.
            if (dayShifts.Length > 0) return currOffset + dayShifts[0].start;

            if (isException) remExceptions = remExceptions.Slice(start: 1);
            currOffset += OneDayInMinutes;
            currDay = currDay.AddDays(1);
        }
    }

    /// <summary>
    /// The last shift of the run of touching shifts that starts at shiftIdx; shifts that touch
    /// make one run of work.
    /// </summary>
    private static int lastShiftOfTouchingRun(WorkShift[] shifts, int shiftIdx)
    {
        while (shiftIdx < shifts.Length - 1 && shifts[shiftIdx].end == shifts[shiftIdx + 1].start) ++shiftIdx;
        // Example: shifts 480–720, 720–900, 960–1020 from index 0 give 1, since 900 differs from
        // 960.
        return shiftIdx;
    }
    /// <summary>
    /// Finds the offset, counted like currOffset, where the next non-working period begins.
    /// inNonworkingPeriod says the time just before currDay's midnight is already non-working, so
    /// that stretch does not count and the search waits for working time to end first.
    /// </summary>
    public static int getNextNonworkingPeriodOffsetIfNot24HrCal(Span<CalendarException> remExceptions, WorkShift[][] standardShifts, DateOnly currDay, int currOffset, bool inNonworkingPeriod)
    {
        while (true)
        {
            bool isException = remExceptions.Length > 0 && (remExceptions[0].date == currDay);
            WorkShift[] dayShifts = isException ? remExceptions[0].shifts : standardShifts[(int)currDay.DayOfWeek];

            switch (dayShifts.Length)
            {
                case 0:
                    // A day without shifts either extends the current non-working stretch or opens
                    // a new one at its own midnight.
                    if (inNonworkingPeriod)
                    {
                        if (isException) remExceptions = remExceptions.Slice(start: 1);
                        currOffset += OneDayInMinutes;
                        currDay = currDay.AddDays(1);
                        continue;
                    }
                    else return currOffset;
                // Example: inNonworkingPeriod true, currOffset 0 and shifts 480–720, 720–1020 give
                // 1020; the gap before 480 only continues the earlier non-working time.
                default:
                    // Shifts that touch make one run of work, so the run's end is the next
                    // non-working time, unless it reaches midnight.
                    int runEnd = lastShiftOfTouchingRun(dayShifts, 0);
                    // With a first shift that starts after midnight and no preceding non-working time,
                    // the non-working period starts right at midnight of this day.
                    if (!inNonworkingPeriod && dayShifts[0].start > 0) return currOffset;
                    else if (dayShifts[runEnd].end < OneDayInMinutes) return currOffset + dayShifts[runEnd].end;
                    else
                    {
                        // The first run lasts until midnight, so work carries into the next day,
                        // which therefore starts in working time.
                        if (isException) remExceptions = remExceptions.Slice(start: 1);
                        currOffset += OneDayInMinutes;
                        currDay = currDay.AddDays(1);
                        inNonworkingPeriod = false;
                        continue;
                    }
            }
        }
    }
    public static int getNextNonworkingPeriodOffset(Span<CalendarException> remExceptions, WorkShift[][] standardShifts, DateOnly currDay, bool prevMinWasNonworking)
    {
        if (Array.Exists(standardShifts, dayShifts =>
            dayShifts.Length != 1 || dayShifts[0].end - dayShifts[0].start != OneDayInMinutes))
            // by the way, that means the standard calendar is not the default 24 hr. All there is left is to figure out how until we reach a 24hr day.
            return getNextNonworkingPeriodOffsetIfNot24HrCal(remExceptions, standardShifts, currDay, currOffset: 0, prevMinWasNonworking);

        // Every standard day is now one full working shift, so only exceptions can break work.
        // Each offset is the exception's distance in days times 1440, plus any minutes into that
        // day.
        FSharpValueOption<int> maybeDiff = FSharpValueOption<int>.ValueNone;
        // inInterval means the non-working stretch before currDay continues into an exception
        // dated currDay, so that stretch is not the answer.
        bool inInterval = prevMinWasNonworking && remExceptions.Length > 0 && remExceptions[0].date == currDay;
        for (int exI = 0; exI < remExceptions.Length && maybeDiff.IsNone; exI++)
        {
            CalendarException currExn = remExceptions[exI];
            WorkShift[] exShifts = currExn.shifts;
            switch (exShifts.Length)
            {
                case 0:
                    // Example: from Monday, an empty Wednesday exception after working time gives
                    // 2*1440 = 2880.
                    if (!inInterval) maybeDiff = FSharpValueOption<int>.NewValueSome((currExn.date.DayNumber - currDay.DayNumber) * OneDayInMinutes);
                    break;
                case 1:
                    // Example: a Wednesday exception 0–600 seen from Monday gives 2*1440+600 =
                    // 3480. A single 0–1440 shift yields nothing.
                    if (!inInterval && exShifts[0].start > 0) maybeDiff = FSharpValueOption<int>.NewValueSome((currExn.date.DayNumber - currDay.DayNumber) * OneDayInMinutes);
                    else if (exShifts[0].end < OneDayInMinutes)
                        maybeDiff = FSharpValueOption<int>.NewValueSome((currExn.date.DayNumber - currDay.DayNumber) * OneDayInMinutes + exShifts[0].end);
                    break;
                default:
                    // Shifts that touch make one run of work: its end is the break, unless it reaches midnight.
                    int runEnd = lastShiftOfTouchingRun(exShifts, 0);
                    if (!inInterval && exShifts[0].start > 0) maybeDiff = FSharpValueOption<int>.NewValueSome((currExn.date.DayNumber - currDay.DayNumber) * OneDayInMinutes);
                    else if (exShifts[runEnd].end < OneDayInMinutes)
                        maybeDiff = FSharpValueOption<int>.NewValueSome((currExn.date.DayNumber - currDay.DayNumber) * OneDayInMinutes + exShifts[runEnd].end);
                    break;
            }

            // The stretch carries on only through empty exceptions on consecutive dates. A date
            // gap means a full standard working day follows.
            inInterval = (inInterval && exShifts.Length == 0
                && exI < remExceptions.Length - 1 && remExceptions[exI + 1].date == currExn.date.AddDays(1));
        }
        // Falls back to int.MaxValue when no exception produced an offset.
        return ValueOption.DefaultValue(int.MaxValue, maybeDiff);
    }
    /// <summary>
    /// Works from a moment inside a day. The result counts minutes from currDateTime, truncated to
    /// the whole minute.
    /// </summary>
    public static int getNextNonworkingPeriodOffsetPartial(Span<CalendarException> remExceptions, WorkShift[][] standardShifts, DateTime currDateTime, bool prevMinWasNonworking)
    {
        DateOnly currDay = DateOnly.FromDateTime(currDateTime);
        bool isException = remExceptions.Length > 0 && remExceptions[0].date == currDay;
        WorkShift[] todayShifts = isException ? remExceptions[0].shifts : standardShifts[(int)currDay.DayOfWeek];
        // Today's exception is used up here, so searches from tomorrow start after it.
        Span<CalendarException> nextEx = isException ? remExceptions.Slice(start: 1) : remExceptions;

        int minOfCurrDay = (int)currDateTime.TimeOfDay.TotalMinutes;
        // Offsets found from the next midnight are moved to count from currDateTime, like the
        // in-day result below; int.MaxValue (no later non-working period) stays as it is.
        int fromNextMidnight(int offset) => offset == int.MaxValue ? int.MaxValue : offset + (OneDayInMinutes - minOfCurrDay);

        // The whole day is non-working, so the search from tomorrow is told the previous minute
        // was non-working and passes over this stretch.
        if (todayShifts.Length == 0) // non-working day (0 shifts).
            return fromNextMidnight(getNextNonworkingPeriodOffset(nextEx, standardShifts, currDay.AddDays(1), prevMinWasNonworking: true));

        // This is -1 when every shift ends at or before the current minute, leaving only
        // non-working time today.
        int shiftIdx = Array.FindIndex(todayShifts, shift => shift.end > minOfCurrDay);
        // shifts should be sorted, so the first one ending after now, with any shifts touching it,
        // is where the working time ends, unless it runs to midnight and the next day goes on working.
        if (shiftIdx >= 0) shiftIdx = lastShiftOfTouchingRun(todayShifts, shiftIdx);
        // Example: at 600 (10:00) with shifts 480–720, 720–1020, index 0 is found, the run reaches
        // index 1, and the result is 1020-600 = 420.
        if (shiftIdx >= 0 && todayShifts[shiftIdx].end < OneDayInMinutes)
            return (todayShifts[shiftIdx].end - minOfCurrDay);
        // case where the working time runs to midnight or the remaining part of the day is
        // non-working: the next non-working period is found from the next day on.
        return fromNextMidnight(getNextNonworkingPeriodOffset(nextEx, standardShifts, currDay.AddDays(1),
            prevMinWasNonworking: (todayShifts[^1].end < OneDayInMinutes)));
    }
    /// <summary>
    /// Returns the moment reached after remMinutes working minutes from currDay's midnight by
    /// subtracting shift lengths day by day. Example: with shifts 480–720 and 780–1020, 100 minutes
    /// gives 100-240 = -140, so 720-140 = 580 (09:40).
    /// </summary>
    public static DateTime getStartForwardInternal(Span<CalendarException> remExceptions, WorkShift[][] standardShifts, DateOnly currDay, int remMinutes)
    {
        while (true)
        {
            bool isException = remExceptions.Length > 0 && remExceptions[0].date == currDay;
            WorkShift[] todayShifts = isException ? remExceptions[0].shifts : standardShifts[(int)currDay.DayOfWeek];

            int remToShiftEnd = remMinutes;
            int shiftID = 0;
            // Because the test is >= 0, a remainder that exactly uses up a shift moves on to the
            // next one. With 240 minutes above the result is 780, not 720, and zero minutes gives
            // the first shift's start.
            while (remToShiftEnd >= 0 && shiftID < todayShifts.Length) { remToShiftEnd -= todayShifts[shiftID].end - todayShifts[shiftID].start; ++shiftID; }

            // A negative remainder is how far back from the last subtracted shift's end the target
            // lies.
            if (remToShiftEnd < 0)
                return currDay.ToDateTime(default(TimeOnly)).AddMinutes(todayShifts[shiftID - 1].end + remToShiftEnd);

            // The day did not absorb the remainder, so what is left carries to the next day and
            // this day's exception is dropped.
            if (isException) remExceptions = remExceptions.Slice(start: 1);

            remMinutes = remToShiftEnd;
            currDay = currDay.AddDays(1);
        }
    }
    /// <summary>
    /// Starts the exception span at the first exception dated on or after day, or uses an empty
    /// span when there is none. Exceptions must be sorted by date.
    /// </summary>
    public static DateTime getStartForward(Calendar calendar, DateOnly day, int numMinutes)
    {
        int exnIdx = Array.FindIndex(calendar.exceptions, exn => exn.date >= day);
        Span<CalendarException> remExceptions = exnIdx != -1 ? new Span<CalendarException>(calendar.exceptions).Slice(exnIdx)
                                                             : Span<CalendarException>.Empty;
        return getStartForwardInternal(remExceptions, calendar.standardShifts, day, numMinutes);
    }
    #region Summing arrays
    /// <summary>
    /// Sets array[start] through array[start+length-1] to value, writing whole Vector&lt;int&gt;
    /// blocks and then the leftover elements one at a time. Example: with 8 lanes and length 20,
    /// two blocks cover 16 elements and the tail loop covers 4. A length of zero or less writes
    /// nothing.
    /// </summary>
    public static void fillSubarray(int[] array, int start, int length, int value)
    {
        int vectorLength = Vector<int>.Count;
        Vector<int> increment = new Vector<int>(value);

        int i = start;
        while (i <= start + length - vectorLength)
        {
            increment.CopyTo(array, i);
            i += vectorLength;
        }
        while (i < start + length) { array[i] = value; ++i; }
    }
    /// <summary>
    /// Lanes hold 0, 1, 2, and so on, while decreasingVector holds 0, -1, -2. Adding a broadcast
    /// start value gives the first block of a run.
    /// </summary>
    internal static Vector<int> increasingVector { get; }
    internal static int[] increasingArray { get; } = ArrayModule.ZeroCreate<int>(Vector<int>.Count);
    internal static Vector<int> decreasingVector { get; }
    internal static int[] decreasingArray { get; } = ArrayModule.ZeroCreate<int>(Vector<int>.Count);
    /// <summary>
    /// Auto-property initializers run before this body, so both arrays already hold
    /// Vector&lt;int&gt;.Count elements.
    /// </summary>
    static CalendarHelpers()
    {
        for (int i = 0; i < increasingArray.Length; i++) increasingArray[i] = i;
        increasingVector = new Vector<int>(increasingArray);
        for (int i = 0; i < decreasingArray.Length; i++) decreasingArray[i] = -i;
        decreasingVector = new Vector<int>(decreasingArray);
    }
    /// <summary>
    /// Writes startingValue, startingValue+1, and so on for length elements from array[start].
    /// Block k starts at startingValue + k*Count, and the tail continues the same sequence.
    /// Example: with 4 lanes, start 2, length 6 and startingValue 10, it writes 10–13 to
    /// array[2..5], then 14 and 15.
    /// </summary>
    public static void fillIncreasingSubarray(int[] array, int start, int length, int startingValue)
    {
        int vectorLength = Vector<int>.Count;
        Vector<int> increment = new Vector<int>(Vector<int>.Count);
        Vector<int> current = new Vector<int>(startingValue) + increasingVector;

        int i = start;
        while (i <= start + length - vectorLength)
        {
            current.CopyTo(array, i);
            current += increment;
            i += vectorLength;
        }
        while (i < start + length) { array[i] = startingValue + (i - start); ++i; }
    }
    /// <summary>
    /// Mirrors fillIncreasingSubarray, with values stepping down by 1 and each block moving down by
    /// the lane count.
    /// </summary>
    public static void fillDecreasingSubarray(int[] array, int start, int length, int startingValue)
    {
        int vectorLength = Vector<int>.Count;
        Vector<int> decrement = new Vector<int>(-1 * Vector<int>.Count);
        Vector<int> current = new Vector<int>(startingValue) + decreasingVector;

        int i = start;
        while (i <= start + length - vectorLength)
        {
            current.CopyTo(array, i);
            current += decrement;
            i += vectorLength;
        }
        while (i < start + length) { array[i] = startingValue - (i - start); ++i; }
    }
    #endregion
}
