namespace Zenbera.Views;

/// <summary>
/// Which of the successor panel and the icon panel an <see cref="ActivityViewControl"/> shows.
/// </summary>
public enum IconMode
{
    SuccessorIcon,
    Icon,
    SuccessorContinuation,
    SuccessorRelationship,
}

/// <summary>
/// How a small time-series chart draws its values.
/// </summary>
public enum MiniChartMode
{
    Line,
    Bar,
}

/// <summary>
/// What the charts of the project finish, remaining duration and compression write under their x
/// axis: the dates of the range, the period numbers, or the rotated start dates of the first and
/// the hovered period.
/// </summary>
public enum CurCumChartXAxisMode
{
    Dates,
    Numbers,
    HoverStats,
}

/// <summary>
/// Default draws each period's delay and recovery bars out to their totals; HighFrequency draws
/// the primary parts only and shows the secondary part as a step at the period's end.
/// </summary>
public enum CurCumChartSeriesMode
{
    Default,
    HighFrequency,
}
