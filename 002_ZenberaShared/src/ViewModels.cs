namespace Zenbera.Shared;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Rendering;

/// <summary>
/// The activity behind a network vertex. Order and equality come from
/// Rendering.ViewModelComparers, which reads the fields bf to br.
/// </summary>
[Serializable]
[AllowNullLiteral]
public sealed class ActivityViewModel : IEquatable<ActivityViewModel>, IComparable<ActivityViewModel>, IComparable {
  internal string bf, bg, bh, bi;
  internal DateTime bj, bk;
  internal bool bl, bm;
  internal int bn, bo;
  internal byte bp, bq;
  internal bool br;

  public ActivityViewModel(string text1, string text2, string text3, string text4, DateTime date1, DateTime date2, bool flag1, bool flag2, int value1, int value2, byte kind1, byte kind2, bool flag3) {
    bf = text1; bg = text2; bh = text3; bi = text4; bj = date1; bk = date2; bl = flag1; bm = flag2; bn = value1; bo = value2; bp = kind1; bq = kind2; br = flag3;
  }

  public int CompareTo(ActivityViewModel obj) => obj == null ? 1 : ViewModelComparers.CompareViewModelFull(this, obj, null);
  public int CompareTo(object obj) => CompareTo((ActivityViewModel)obj);
  public bool Equals(ActivityViewModel obj) =>
    obj != null && string.Equals(bf, obj.bf) && string.Equals(bg, obj.bg) && string.Equals(bh, obj.bh) && ViewModelComparers.EqualsViewModelFull(this, obj, null);
  public override bool Equals(object obj) => Equals(obj as ActivityViewModel);
  public override int GetHashCode() => HashCode.Combine(bf, bg, bh, bi, bj, bk);
}

/// <summary>
/// A chain of activities shown together in the network view.
/// </summary>
[AllowNullLiteral]
public sealed class ActivityChainViewModel { }

/// <summary>
/// The screen the main window shows (an F# union of four cases without fields).
/// </summary>
[Serializable]
public sealed class Screen {
  private Screen(int tag) => Tag = tag;

  public int Tag { get; }
  public static Screen Blank { get; } = new(0);
  public static Screen Report { get; } = new(1);
  public static Screen Gantt { get; } = new(2);
  public static Screen Network { get; } = new(3);
  public bool IsBlank => Tag == 0;
  public bool IsReport => Tag == 1;
  public bool IsGantt => Tag == 2;
  public bool IsNetwork => Tag == 3;
}

/// <summary>
/// The sections of the report, one for each report page.
/// </summary>
public enum ReportSection {
  ProjectOverview,
  PeriodOverview,
  PeriodProgressOverTime,
  PeriodProgressSimple,
  CumulativeAcceleration,
  ActivityHistograms
}

public enum ActivityStatus : byte { Unstarted, InProgress, Complete }

public enum ActivityTimeSeries { ActivityCount, PendingFwdConflCount, NewFwdConflCount, RealizedFwdConflCount, FailedFwdConflCount }

public enum SelectedActivityDetailsSubView { DetailsEditing, DetailsRO, Dependencies }

public enum RevisionKind {
  StructureChanged, StructureInverted, CalendarDefinitionRevised, CalendarReassigned, ActivityTypeChanged, ConstraintChanged,
  ActualStartImproperlyChanged, ActualFinishImproperlyChanged, ForecastDurationChanged, SuspendResumeChanged,
  ExternalEarlyStartChanged, ExternalPredecessorModified, ActivityWbsNodeChanged, ActivityNameChanged, LagChanged, WbsNodeNameChanged
}

/// <summary>
/// The activity fields the Gantt can be sorted by.
/// </summary>
public enum ActivitySortField { Id, Name, Start, Finish, EarlyStart, EarlyFinish, LateStart, LateFinish, TotalFloat, RemainingDuration, OriginalDuration }

public enum ActivityFocusBehavior { ZoomToSelectedTimelineInterval, PanToSelectedTimelineInterval }

public sealed record ActivateActivityCommandOptions(FSharpValueOption<int> activityId, ActivityFocusBehavior focusBehavior);

/// <summary>
/// Arguments of the select and find commands; FocusOnActivity also scrolls the views to it.
/// </summary>
public sealed class SelectActivityArgs {
  public SelectActivityArgs(int activityId) => ActivityId = activityId;
  public int ActivityId { get; }
  public bool FocusOnActivity { get; set; }
}

public sealed class FindActivityArgs {
  public FindActivityArgs(int activityId) => ActivityId = activityId;
  public int ActivityId { get; }
  public bool FocusOnActivity { get; set; }
}

/// <summary>
/// The size a collapsible pane had before it was collapsed (null until it is known), and whether
/// it is collapsed now.
/// </summary>
[Serializable]
public sealed record ScreenPaneState(double? uncollapsedLength, bool isCollapsed);

/// <summary>
/// The selected activity's details, formatted for display.
/// </summary>
public sealed record SelectedActivityInfoValues(
  string ActivityId, string ActivityName, string ActivityType, string CalendarName,
  string OriginalDuration, string ActualDuration, string RemainingDuration, string AtCompleteDuration, string AtCompleteDurationP6, string DurationPercent,
  string RemainingStart, string RemainingFinish, string ActualStart, string EffectiveActualStart, string ActualFinish, string EffectiveActualFinish,
  string Suspend, string Resume, string PrimaryConstraintType, string PrimaryConstraintDate, string SecondaryConstraintType, string SecondaryConstraintDate,
  string ExternalEarlyStart);

/// <summary>
/// How the selected activity's details changed over the periods.
/// </summary>
public sealed class SelectedActivityInfoTrends { }

/// <summary>
/// Hands the selected activity's details to the view that shows them. Listeners run on the
/// caller's thread; with none attached, an update is dropped.
/// </summary>
public class SelectedActivityDetailsController {
  public event Action<SelectedActivityInfoTrends> TrendsChanged;
  public void UpdateTrends(SelectedActivityInfoTrends newTrends) => TrendsChanged?.Invoke(newTrends);

  public event Action<SelectedActivityInfoValues> CurrentInfoChanged;
  public void UpdateCurrentInfo(SelectedActivityInfoValues newInfo) => CurrentInfoChanged?.Invoke(newInfo);
}

/// <summary>
/// The schedule's settings and key dates, formatted for display.
/// </summary>
public sealed record ScheduleInfoValues(string ProjectPlannedStart, string DataDate, string ProjectFinish, string IgnoreExternalRelationships, string ProgressedSchedulingMode, string StartToStartLagMode, string LagCalendarMode);

/// <summary>
/// How the schedule's values changed over the periods.
/// </summary>
public sealed class ScheduleInfoTrends { }

/// <summary>
/// One arrow of the arrow detail strip. widthFraction is of the strip's width; impactFraction is
/// of the arrow's own length.
/// </summary>
public sealed record DetailArrowInfo(int arrowId, ArrowImpactType impactType, double impactFraction, double widthFraction, bool isExcluded, bool isInvalidated);

public sealed record CalendarDiffShiftLabel(string label, CalendarDiffShiftLabelType labelType);

/// <summary>
/// A row standing for rows left out; the initial elision stands before the first shown row.
/// </summary>
public sealed record Elision(bool isInitialElision);

public sealed record ArrowClickedArgs(int arrowId, int? rowId, ArrowClickType clickType);

/// <summary>
/// Asks the Gantt to bring the bar of a row into view.
/// </summary>
public sealed record BarFocusArgs(int rowId);

public enum SuperSearchProvidedHandleTypes { ItemIds, OrderIndices }

/// <summary>
/// Filters a list for a search text. The result names the text and item set it was made for, so
/// a late answer can be told from a current one.
/// </summary>
public interface ISuperSearchBoxProvider {
  ValueTask<(IEnumerable<int> handles, int numMatched, SuperSearchProvidedHandleTypes handleType, string searchText, long itemSetId)> GetFilteredInHandles(string searchText, long itemSetId);
}

/// <summary>
/// A column of the activity histograms table. seriesIdx says which series a Series column shows;
/// other kinds give 0, so columns of the same other kind are equal.
/// </summary>
public sealed record ActivityHistogramsTableColumn(ActivityHistogramsTableColumnKind kind, int seriesIdx);

public sealed record ActivityHistogramsTableColumnInfo(ActivityHistogramsTableColumn col, string label);

public readonly record struct ActivityHistogramsTableCell(int rowId, ActivityHistogramsTableColumn column, object data);

public interface IActivityHistogramsDataRepository {
  IEnumerable<ActivityHistogramsTableCell> GetTableCells(IReadOnlyList<int> rows, IReadOnlyList<ActivityHistogramsTableColumn> columns);
  void OnRowsHidden(IReadOnlyList<int> rowIds);
}

public sealed record ActivityTimeSeriesReorderedEventArgs(int oldIndex, int newIndex);

/// <summary>
/// A link from a row's bar to another row's bar; fromFinish and toFinish name the bar ends it
/// joins. A null successorRowId is a successor outside the schedule.
/// </summary>
public readonly record struct GanttLink(int? successorRowId, bool fromFinish, bool toFinish, LinkStyle style);

/// <summary>
/// What the Gantt draws for one row; the geometry pass reads it. X values are minutes from the
/// session's base date (XIS); an interval whose Start is past its Finish is absent. An inactive
/// row stands where its activity was, and activeRowId is the row where it is now.
/// </summary>
public sealed record RowGeometry(
  int rowId,
  RowType rowType,
  int laneShadingProfileIdx,
  BarType barType,
  BarShade shade,
  IntCoordinateInterval actualXIS,
  IntCoordinateInterval forecastXIS,
  bool isPhantom,
  bool isDrivingTarget,
  bool isSplit,
  bool isDoubleBounder,
  int? futureActualStartXIS,
  int? futureActualFinishXIS,
  string label,
  bool hasExternalPredecessor,
  int? activeRowId,
  GanttLink[] links,
  List<CriticalInterval> forecastCriticalIntervals,
  ActivityTimelineInterval[] historyIntervals,
  ActivityTimelineInstant[] historyInstants);

public interface IGanttDataRepository {
  IReadOnlyList<RowGeometry> GetRowGeometry(IReadOnlyList<int> rowIds);
  IEnumerable<GanttTableCell> GetTableCells(IReadOnlyList<int> rows, IReadOnlyList<GanttColumnKind> columns);
}

/// <summary>
/// One bar, diamond or anchor of the arrows-analysis Gantt, in minutes from the base date.
/// </summary>
public readonly record struct GanttBar2(int startXIS, int finishXIS, bool isActual, BarType2 barType, ColorScheme colorScheme, bool isTransparent);

/// <summary>
/// An impact arrow drawn in a row. It points right when finish is at or after start, and
/// styleIntervalXIS (empty for none) is the part drawn in the style's colour.
/// </summary>
public readonly record struct GanttArrow2(int arrowId, int startXIS, int finishXIS, ArrowAlignment alignment, ArrowStyle style, CoordinateInterval styleIntervalXIS, bool isDimmed);

/// <summary>
/// A dependency line from this row at fromXIS to the bar of toRowId at toXIS.
/// </summary>
public readonly record struct GanttLink2(int fromXIS, int toRowId, int toXIS, LinkStyle2 style);

public sealed record GanttRowGeometry2(int rowId, int laneShadingProfileIdx, GanttBar2[] bars, GanttArrow2[] arrows, GanttLink2[] links, string label);

public readonly record struct GanttTableCell(int rowId, GanttColumnKind column, object data);

public interface IGanttDataRepository2 {
  CoordinateInterval GetXBounds();
  CoordinateInterval GetViewportX();
  double GetViewportTopY();
  IEnumerable<GanttTableCell> GetTableCells(IReadOnlyList<int> rows, IReadOnlyList<GanttColumnKind> columns);
  IReadOnlyList<GanttRowGeometry2> GetRowGeometry(IReadOnlyList<int> rowIds);
  /// <summary>
  /// The instants, in minutes from the base date, of the previous and the current data date;
  /// null when there is none.
  /// </summary>
  int? GetPreviousInstant();
  int? GetCurrentInstant();
}

/// <summary>
/// The shaded (non-working) intervals of one calendar on the Gantt, in minutes (XIS).
/// </summary>
public sealed record LaneShadingExceptionalDay(int dayStartXIS, IEnumerable<CoordinateInterval> shadedIntervalsXIS);

/// <summary>
/// regularDailyShadedIntervals is indexed by DayOfWeek and offset by each day's start; the
/// exceptional days replace it on their dates; exceptionalLargeShadedIntervalsXIS is ordered by
/// Start.
/// </summary>
public sealed record LaneShadingProfile(CoordinateInterval[][] regularDailyShadedIntervals, LaneShadingExceptionalDay[] exceptionalDays, CoordinateInterval[] exceptionalLargeShadedIntervalsXIS);

public readonly record struct CriticalInterval(int Start, int Finish, bool IsNearCritical);

/// <summary>
/// One annotation drawn beside a timeline callout.
/// </summary>
public sealed class GeometryAnnotation { }

/// <summary>
/// A callout drawn on the timeline for a node, with its annotations.
/// </summary>
public sealed record GeometryCalloutData(Guid id, Guid targetId, int index, double scale, GeometryAnnotation[] annotations);

/// <summary>
/// Formatting helpers shared by the views.
/// </summary>
public static class Helpers {
  public static DateTime minToDateTime(DateTime baseDate, int minutes) => baseDate.AddMinutes(minutes);

  /// <summary>
  /// The P6 date form without a leading zero, such as 5-Mar-24.
  /// </summary>
  public static string getP6DateStringNoLeadingZero(DateTime date) => date.ToString("d-MMM-yy");

  public static string getP6DateTimeStringNoLeadingZero(DateTime date) => date.ToString("d-MMM-yy H:mm");

  /// <summary>
  /// A duration in hours: durHrs when given, else networkDayHours.
  /// </summary>
  public static string getDurationString(FSharpValueOption<double> durHrs, int networkDayHours) {
    double hours = durHrs.IsSome ? durHrs.Value : networkDayHours;
    return hours.ToString("0.#") + "h";
  }

  public static string getSortFieldsLabel(ActivitySortField field) =>
    System.Text.RegularExpressions.Regex.Replace(field.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
}

/// <summary>
/// The views import it with `using static`; they call none of its members.
/// </summary>
public static class ProgressUtils { }
