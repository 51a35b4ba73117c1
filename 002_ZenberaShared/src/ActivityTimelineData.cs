namespace Zenbera.Shared;

using System;
using System.Windows;
using Microsoft.FSharp.Core;
using Rendering;

/// <summary>
/// A working period of the activity's calendar, in minutes from the timeline's base date.
/// </summary>
[Serializable]
public readonly record struct CalendarWorkingInterval(int start, int finish);

/// <summary>
/// One event band of an activity's timeline, in minutes from the base date.
/// </summary>
[Serializable]
public readonly record struct ActivityTimelineInterval(int Start, int Finish, ActivityEventType EventType, ActivityEventCriticality Criticality) {
  public static ActivityTimelineInterval Create(int start, int finish, ActivityEventType eventType, ActivityEventCriticality criticality) =>
    new(start, finish, eventType, criticality);
}

/// <summary>
/// One event at a single instant of an activity's timeline.
/// </summary>
[Serializable]
public readonly record struct ActivityTimelineInstant(int Instant, ActivityEventType EventType, ActivityEventCriticality Criticality);

/// <summary>
/// What the activity timeline shows for one entry: the viewport, the calendar's working intervals,
/// the event bands and instants, and the activity's own start and finish (int.MaxValue when none),
/// all in minutes from baseDate. Equality and hash come from Rendering.ViewModelComparers, which
/// reads the fields ss to ta; the three lists match only when they view the same memory.
/// </summary>
[Serializable]
[AllowNullLiteral]
public sealed class ActivityTimelineData : IEquatable<ActivityTimelineData> {
  internal int ss;
  internal DateTime st;
  internal int su, sv;
  internal ReadOnlyMemory<CalendarWorkingInterval> sw;
  internal ReadOnlyMemory<ActivityTimelineInterval> sx;
  internal ReadOnlyMemory<ActivityTimelineInstant> sy;
  internal int sz, ta;

  public ActivityTimelineData(int entryId, DateTime baseDate, int viewportStart, int viewportFinish, ReadOnlyMemory<CalendarWorkingInterval> workingIntervals, ReadOnlyMemory<ActivityTimelineInterval> intervals, ReadOnlyMemory<ActivityTimelineInstant> instants, int activityStart, int activityFinish) {
    ss = entryId; st = baseDate; su = viewportStart; sv = viewportFinish; sw = workingIntervals; sx = intervals; sy = instants; sz = activityStart; ta = activityFinish;
  }

  public int entryId => ss;
  public DateTime baseDate => st;
  public int viewportStart => su;
  public int viewportFinish => sv;
  public ReadOnlyMemory<CalendarWorkingInterval> workingIntervals => sw;
  public ReadOnlyMemory<ActivityTimelineInterval> intervals => sx;
  public ReadOnlyMemory<ActivityTimelineInstant> instants => sy;
  public int activityStart => sz;
  public int activityFinish => ta;

  public bool Equals(ActivityTimelineData obj) => ViewModelComparers.EqualsActivityTimelineDataLoose(this, obj, null);
  public override bool Equals(object obj) => Equals(obj as ActivityTimelineData);
  public override int GetHashCode() => ViewModelComparers.HashActivityTimelineData(LanguagePrimitives.GenericEqualityComparer, this, null);
}

/// <summary>
/// Pan and zoom of the activity timeline. minDrag and maxDrag bound the visible part, as
/// fractions of the full width.
/// </summary>
[Serializable]
public readonly record struct ActivityTimelineTransform(double translation, double zoom, double minDrag, double maxDrag) {
  public static ActivityTimelineTransform Identity => new(0.0, 1.0, 0.0, 1.0);
}

/// <summary>
/// Asks for a tooltip over rect, for the event at instant of entry entryId.
/// </summary>
public sealed record ActivityTimelineToolTipRequest(Rect rect, int entryId, int instant);
