/*
 * Round-trips a calendar through CompactCalendar and checks value equality, per-date shift lookup,
 * standard-day and exception queries, and the half-hour packing of CompactDayWorkShifts.
 * Construction and every lookup take the same base date, because exception days come back as
 * offsets from it (DaysAfterBaseDate).
 */
using System;
using Drarotro;
using Drarotro.Scheduling;
using Xunit;
using static Drarotro.Tests.Calendars;

namespace Drarotro.Tests;

public class CompactCalendarTests
{
    /// <summary>
    /// Shared base for packing and every lookup; with it, the asserted offset puts
    /// Monday.AddDays(2) nine days after ExBase.
    /// </summary>
    private static readonly DateOnly ExBase = new(2023, 12, 25);

    [Fact]
    public void PacksAndUnpacksACalendar()
    {
        // Two exceptions: a working one with a single 09:00-11:30 shift (540-690), and the
        // Holiday(4) exception.
        var cal = TwoShifts(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(540, 690) }, false), Holiday(4));
        var compact = new CompactCalendar(cal, ExBase);

        var (standard, exceptions) = compact.Decompact(ExBase);
        Assert.Equal(cal.standardShifts, standard);
        Assert.Equal(cal.exceptions.Length, exceptions.Length);
        for (int i = 0; i < exceptions.Length; i++)
        {
            Assert.Equal(cal.exceptions[i].date, exceptions[i].date);
            Assert.Equal(cal.exceptions[i].shifts, exceptions[i].shifts);
        }

        var same = new CompactCalendar(TwoShifts(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(540, 690) }, false), Holiday(4)), ExBase);
        // Equality is by content: a calendar rebuilt from identical input is equal with an equal
        // hash, while dropping an exception or moving its finish from 690 to 720 makes it unequal.
        Assert.True(compact.Equals(same));
        Assert.Equal(compact.GetHashCode(), same.GetHashCode());
        Assert.False(compact.Equals(new CompactCalendar(TwoShifts(Holiday(4)), ExBase)));
        Assert.False(compact.Equals(new CompactCalendar(TwoShifts(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(540, 720) }, false), Holiday(4)), ExBase)));

        var (shifts, isException) = compact.GetCompactShiftsOnDate(Monday.AddDays(2), ExBase);
        Assert.True(isException);
        Assert.Equal(new[] { new WorkShift(540, 690) }, shifts.DecompactShifts());
        Assert.Equal(9, shifts.DaysAfterBaseDate);
        (shifts, isException) = compact.GetCompactShiftsOnDate(Monday.AddDays(3), ExBase);
        // Dates with no exception fall back to the standard week, so Item2 is false here and for
        // the date twenty days on.
        Assert.False(isException);
        Assert.Equal(Day, shifts.DecompactShifts());
        Assert.False(compact.GetCompactShiftsOnDate(Monday.AddDays(20), ExBase).Item2);
    }

    [Fact]
    public void LooksUpStandardDaysAndExceptions()
    {
        var compact = new CompactCalendar(TwoShifts(), ExBase);
        Assert.True(compact.HasStandardWorkShifts(DayOfWeek.Monday, Day));
        Assert.True(compact.HasStandardWorkShifts(DayOfWeek.Sunday, Array.Empty<WorkShift>()));
        Assert.False(compact.HasStandardWorkShifts(DayOfWeek.Saturday, Day));
        Assert.True(compact.HasException(new DateOnly(2024, 1, 3), Array.Empty<WorkShift>(), ExBase));
        Assert.False(compact.HasException(new DateOnly(2024, 1, 3), Day, ExBase));
        Assert.False(compact.HasException(new DateOnly(2024, 1, 4), Array.Empty<WorkShift>(), ExBase));
    }

    [Fact]
    public void ShiftsPackToHalfHoursAndTouchingShiftsMerge()
    {
        // Shifts are held at half-hour granularity: the finish 965 comes back as 960, and the
        // touching 480-720 and 720-960 read back as one 480-960 shift.
        var day = new CompactDayWorkShifts(0, new[] { new WorkShift(480, 720), new WorkShift(720, 965) });
        Assert.Equal(new[] { new WorkShift(480, 960) }, day.DecompactShifts());
        // A whole 0-1440 day survives the round trip, so the day's last slot is kept.
        Assert.Equal(new[] { new WorkShift(0, 1440) }, new CompactDayWorkShifts(0, new[] { new WorkShift(0, 1440) }).DecompactShifts());
        // Built from a day offset alone, the value holds no shifts.
        Assert.Empty(new CompactDayWorkShifts(3).DecompactShifts());
        // The day sorts before the shift bits.
        Assert.True(new CompactDayWorkShifts(1).CompareTo(day) > 0);
        // FromExceptionShifts stores the date as its offset from the base (4 here);
        // FromStandardDayShifts yields day 0 whatever the weekday.
        Assert.Equal(CompactDayWorkShifts.FromExceptionShifts(ExBase.AddDays(4), Day, ExBase), new CompactDayWorkShifts(4, Day));
        Assert.True(CompactDayWorkShifts.FromStandardDayShifts(DayOfWeek.Friday, Day) == new CompactDayWorkShifts(0, Day));
    }
}
