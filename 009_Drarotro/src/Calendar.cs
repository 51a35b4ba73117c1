using System;

namespace Drarotro;

/// <summary>
/// Working minutes [start, end) within a day (minutes after midnight), or within a longer run of
/// days when minutes are counted from the first day's midnight.
/// </summary>
public readonly record struct WorkShift(int start, int end)
{
    public int StartMinute => start;
    public int FinishMinute => end;
    public int Length => end - start;
}

/// <summary>
/// The shifts of one date, replacing the standard shifts of its weekday. A calendar keeps its
/// exceptions sorted by date, one per date.
/// </summary>
public readonly record struct CalendarException(DateOnly date, WorkShift[] shifts, bool isInherited)
{
    public DateOnly Date => date;
    public WorkShift[] Shifts => shifts;
}

/// <summary>
/// A work calendar: the standard shifts of each weekday, indexed by (int)DayOfWeek (Sunday = 0),
/// and the dated exceptions.
/// </summary>
public sealed record Calendar(WorkShift[][] standardShifts, CalendarException[] exceptions)
{
    public WorkShift[][] StandardShifts => standardShifts;
    public CalendarException[] Exceptions => exceptions;
}

public enum TimeConversionFactor
{
    HoursPerDay,
    HoursPerWeek,
    HoursPerMonth,
    HoursPerYear
}

public readonly record struct TimeConversionFactors(double hoursPerDay, double hoursPerWeek, double hoursPerMonth, double hoursPerYear);
