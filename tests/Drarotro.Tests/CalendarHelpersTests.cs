using System;
using Drarotro;
using Xunit;
using static Drarotro.Tests.Calendars;

namespace Drarotro.Tests;

public class CalendarHelpersTests
{
    [Fact]
    public void WalksTheCalendar()
    {
        var cal = TwoShifts();
        // 600 working minutes from Monday: 480 on Monday, 120 on Tuesday.
        Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), CalendarHelpers.getStartForward(cal, Monday, 600));
        // Tuesday's work ends the 960th minute; the next start skips the holiday.
        Assert.Equal(new DateTime(2024, 1, 4, 8, 0, 0), CalendarHelpers.getStartForward(cal, Monday, 960));

        var interval = CalendarHelpers.getCalendarIntervalShifts(cal, Monday.AddDays(1), Monday.AddDays(3));
        Assert.Equal(new[] { new WorkShift(480, 720), new WorkShift(780, 1020), new WorkShift(2880 + 480, 2880 + 720), new WorkShift(2880 + 780, 2880 + 1020) }, interval.shifts);
        Assert.Equal(3, interval.numDaysInInterval);
        Assert.Equal(1, interval.nextExceptionIdx);

        // From Monday's midnight, non-working time runs until 08:00 and the next break is at 12:00.
        Assert.Equal(0, CalendarHelpers.getNextNonworkingPeriodOffset(cal.exceptions, cal.standardShifts, Monday, false));
        Assert.Equal(720, CalendarHelpers.getNextNonworkingPeriodOffset(cal.exceptions, cal.standardShifts, Monday, true));
        Assert.Equal(480, CalendarHelpers.getNextWorkingMinOffset(cal.exceptions, cal.standardShifts, Monday, 0));

    }

    [Fact]
    public void StartForwardOnAWholeDayLandsOnTheNextStart()
    {
        Assert.Equal(new DateTime(2024, 1, 2, 8, 0, 0), CalendarHelpers.getStartForward(TwoShifts(), Monday, 480));
        // Exceptions before the start day are skipped.
        Assert.Equal(new DateTime(2024, 1, 4, 9, 0, 0), CalendarHelpers.getStartForward(TwoShifts(), Monday.AddDays(3), 60));
    }

    [Fact]
    public void FullDayCalendarBreaksOnlyAtExceptions()
    {
        var cal = FullDays(Holiday(4));
        Assert.Equal(4 * 1440, CalendarHelpers.getNextNonworkingPeriodOffset(cal.exceptions, cal.standardShifts, Monday, false));

        var partDay = FullDays(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(0, 600) }, false));
        Assert.Equal(2 * 1440 + 600, CalendarHelpers.getNextNonworkingPeriodOffset(partDay.exceptions, partDay.standardShifts, Monday, false));

        var lateStart = FullDays(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(300, 1440) }, false));
        Assert.Equal(2 * 1440, CalendarHelpers.getNextNonworkingPeriodOffset(lateStart.exceptions, lateStart.standardShifts, Monday, false));

        // Touching shifts 00-06 and 06-10 are one run: the break starts at 10:00.
        var touching = FullDays(new CalendarException(Monday.AddDays(2), new[] { new WorkShift(0, 360), new WorkShift(360, 600) }, false));
        Assert.Equal(2 * 1440 + 600, CalendarHelpers.getNextNonworkingPeriodOffset(touching.exceptions, touching.standardShifts, Monday, false));

        // Inside a run of holidays the period lasts until the holidays end, then no break follows.
        var twoHolidays = FullDays(Holiday(0), Holiday(1));
        Assert.Equal(int.MaxValue, CalendarHelpers.getNextNonworkingPeriodOffset(twoHolidays.exceptions, twoHolidays.standardShifts, Monday, true));
        Assert.Equal(0, CalendarHelpers.getNextNonworkingPeriodOffset(twoHolidays.exceptions, twoHolidays.standardShifts, Monday, false));
    }
}
