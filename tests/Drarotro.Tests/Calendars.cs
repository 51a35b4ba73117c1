using System;
using Drarotro;

namespace Drarotro.Tests;

/// <summary>Calendars the tests share. Real time counts minutes from Monday 2024-01-01 00:00.</summary>
internal static class Calendars
{
    internal static readonly DateOnly Monday = new(2024, 1, 1);
    internal static readonly DateTime Base = new(2024, 1, 1);

    internal static WorkShift[] Day => new[] { new WorkShift(480, 720), new WorkShift(780, 1020) };

    /// <summary>Mon-Fri 08:00-12:00 and 13:00-17:00, weekend off, Wednesday 2024-01-03 a holiday.</summary>
    internal static Calendar TwoShifts(params CalendarException[] exceptions) => new(
        new[] { Array.Empty<WorkShift>(), Day, Day, Day, Day, Day, Array.Empty<WorkShift>() },
        exceptions.Length > 0 ? exceptions : new[] { new CalendarException(new DateOnly(2024, 1, 3), Array.Empty<WorkShift>(), false) });

    /// <summary>Every day worked round the clock, apart from the exceptions.</summary>
    internal static Calendar FullDays(params CalendarException[] exceptions)
    {
        var std = new WorkShift[7][];
        for (int i = 0; i < 7; i++) std[i] = new[] { new WorkShift(0, 1440) };
        return new Calendar(std, exceptions);
    }

    /// <summary>The same shifts every day, apart from the exceptions.</summary>
    internal static Calendar EveryDay(WorkShift[] day, params CalendarException[] exceptions) => new(new[] { day, day, day, day, day, day, day }, exceptions);

    internal static CalendarException Holiday(int daysAfterMonday) => new(Monday.AddDays(daysAfterMonday), Array.Empty<WorkShift>(), false);
}
