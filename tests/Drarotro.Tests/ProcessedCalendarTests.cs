/*
 * Tests ReferenceProcessedCalendar, which maps real minutes counted from Base to working minutes
 * and back, finds shift boundaries and measures the distance to the next nonworking time. A value
 * such as 480 is 08:00 on the base day and 1440 begins the next day. The third constructor
 * argument sets how far the buffers reach at first, to the end of that minute's day (0 gives
 * 1439), and queries beyond that grow them.
 */
using System;
using System.Collections.Generic;
using Drarotro;
using Drarotro.Scheduling;
using Xunit;
using static Drarotro.Tests.Calendars;

namespace Drarotro.Tests;

public class ProcessedCalendarTests
{
    /// <summary>
    /// Minute offsets of Tuesday and Thursday midnight from Base.
    /// </summary>
    private const int Tue = 1440, Thu = 3 * 1440;

    [Fact]
    public void ConvertsBetweenWorkingAndRealTime()
    {
        // Working days run 08:00-12:00 and 13:00-17:00 with Wednesday off, as the shift list below
        // shows.
        var cal = new ReferenceProcessedCalendar(7, TwoShifts(), 1440, Base);

        // Working time counts minutes worked since the first shift: 750 (12:30, in the lunch gap)
        // gives the morning's 240, and Tuesday 08:00 gives 480.
        Assert.Equal(0, cal.ToWorkingTime(480));
        Assert.Equal(240, cal.ToWorkingTime(750));
        Assert.Equal(480, cal.ToWorkingTime(Tue + 480));
        // Tuesday's last working minute is followed by the holiday, so the next start is Thursday.
        Assert.Equal(Thu + 480, cal.ToRealTimeStart(960));
        Assert.Equal(Tue + 1020, cal.ToRealTimeFinish(960));
        // Working minute 240 is both the morning finish (720) and the afternoon start (780);
        // ToRealTimeStart takes the later, ToRealTimeFinish the earlier.
        Assert.Equal(780, cal.ToRealTimeStart(240));
        Assert.Equal(720, cal.ToRealTimeFinish(240));
        // A working minute stays put; a gap minute moves to the next shift start, 750 to 780 and
        // Tuesday 18:00 past Wednesday to Thursday 08:00.
        Assert.Equal(600, cal.ShiftToNextStartOrFinish(600));
        Assert.Equal(780, cal.ShiftToNextStartOrFinish(750));
        Assert.Equal(Thu + 480, cal.ShiftToNextStartOrFinish(Tue + 1080));
        // Monday and Tuesday give 2 x 480 = 960 minutes up to Thursday 08:00; the reversed range
        // gives the negative.
        Assert.Equal(960, cal.GetWorkingMinutesBetween(480, Thu + 480));
        Assert.Equal(-960, cal.GetWorkingMinutesBetween(Thu + 480, 480));

        var shifts = new List<WorkShift>();
        // Shifts are clipped to the range, so Thursday's afternoon shift ends at the 900 bound.
        cal.GetWorkShiftsBetween(0, Thu + 900, shifts);
        Assert.Equal(new[] { new WorkShift(480, 720), new WorkShift(780, 1020), new WorkShift(Tue + 480, Tue + 720),
            new WorkShift(Tue + 780, Tue + 1020), new WorkShift(Thu + 480, Thu + 720), new WorkShift(Thu + 780, Thu + 900) }, shifts);
        Assert.Equal(7, cal.Id);
        Assert.True(cal.DomainMaxRealTime >= Thu + 900);
    }

    [Fact]
    public void MinuteZeroBeforeTheFirstShiftMovesToThatShift()
    {
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        // Minutes 0 and 1 lie before the 08:00 shift and move to 480.
        Assert.Equal(480, cal.ShiftToNextStartOrFinish(0));
        Assert.Equal(480, cal.ShiftToNextStartOrFinish(1));
        Assert.Equal(Tue + 480, cal.ShiftToNextStartOrFinish(Tue));
    }

    [Fact]
    public void DistanceToNextNonworkingPeriod()
    {
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        // From 10:00 the morning shift has 120 minutes left until 12:00.
        Assert.Equal(120, cal.GetRealTimeDistanceToNextNonworkingPeriod(600));
        // From a gap, the distance runs to the end of the next working stretch.
        Assert.Equal(1020 - 750, cal.GetRealTimeDistanceToNextNonworkingPeriod(750));

        var full = new ReferenceProcessedCalendar(0, FullDays(Holiday(4)), 0, Base);
        // The asserted 4 * 1440 puts the first nonworking minute at day 4; with no holiday the
        // distance is int.MaxValue.
        Assert.Equal(4 * 1440, full.GetRealTimeDistanceToNextNonworkingPeriod(0));
        Assert.Equal(int.MaxValue, new ReferenceProcessedCalendar(0, FullDays(), 0, Base).GetRealTimeDistanceToNextNonworkingPeriod(100));
        // Touching shifts are one stretch: 22:00-06:00 and 06:00-10:00 work from Monday 22:00 until Tuesday 10:00.
        var crew = new ReferenceProcessedCalendar(0, EveryDay(new[] { new WorkShift(0, 360), new WorkShift(360, 600), new WorkShift(1320, 1440) }), 0, Base);
        // From 22:00, two hours to midnight plus the next day's 00:00-10:00 stretch give 120 + 600
        // = 720.
        Assert.Equal(720, crew.GetRealTimeDistanceToNextNonworkingPeriod(1320));
    }

    [Fact]
    public void DistanceBeforeTheBaseDateCountsFromTheInput()
    {
        // Sunday 14:00 before the base: Monday's first stretch of work ends at 12:00.
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        Assert.Equal(600 + 720, cal.GetRealTimeDistanceToNextNonworkingPeriodForNegative(-600));
        // For a non-negative input the ForNegative variant agrees with the plain one.
        Assert.Equal(cal.GetRealTimeDistanceToNextNonworkingPeriod(600), cal.GetRealTimeDistanceToNextNonworkingPeriodForNegative(600));
        // Touching shifts 08-12 and 12-16 are one stretch.
        var day = new ReferenceProcessedCalendar(0, EveryDay(new[] { new WorkShift(480, 720), new WorkShift(720, 960) }), 0, Base);
        Assert.Equal(480, day.GetRealTimeDistanceToNextNonworkingPeriodForNegative(480));

        var full = new ReferenceProcessedCalendar(0, FullDays(Holiday(4)), 0, Base);
        // 600 minutes to reach Base plus four full working days before the nonworking day.
        Assert.Equal(600 + 4 * 1440, full.GetRealTimeDistanceToNextNonworkingPeriodForNegative(-600));
        Assert.Equal(int.MaxValue, new ReferenceProcessedCalendar(0, FullDays(), 0, Base).GetRealTimeDistanceToNextNonworkingPeriodForNegative(-600));
    }

    [Fact]
    public void BuffersGrowOnDemandAndKeepEarlierAnswers()
    {
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        // Built with 0, the buffers first cover only the base day.
        Assert.Equal(1439, cal.DomainMaxRealTime);
        var before = cal.ToRealTimeStart(100);
        // After fifty weeks of work less the holiday, the next working minute opens week 51.
        Assert.Equal(Base.AddDays(7 * 50).AddHours(8), Base.AddMinutes(cal.ToRealTimeStart(50 * 5 * 480 - 480)));
        Assert.Equal(before, cal.ToRealTimeStart(100));
        Assert.Equal(480, cal.ToWorkingTime(1440 + 480));
    }

    [Fact]
    public void RejectsBadArguments()
    {
        // Base shifted by an hour is refused, as is a range whose end precedes its start.
        Assert.Throws<ArgumentException>(() => new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base.AddHours(1)));
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        Assert.Throws<ArgumentException>(() => cal.GetWorkShiftsBetween(10, 5, new List<WorkShift>()));
    }

    [Fact]
    public void AShiftToMidnightAtTheEndOfTheBuffersFinishesThere()
    {
        // Nights 22:00-06:00, Wednesday a holiday; the buffers end on Tuesday 23:59.
        var cal = new ReferenceProcessedCalendar(0, EveryDay(new[] { new WorkShift(0, 360), new WorkShift(1320, 1440) }, Holiday(2)), Tue, Base);
        // Tuesday 23:59 lies in the 22:00-24:00 shift at the last buffered minute, so it is
        // returned as is.
        Assert.Equal(Tue + 1439, cal.ShiftToNextStartOrFinish(Tue + 1439));
    }
}
