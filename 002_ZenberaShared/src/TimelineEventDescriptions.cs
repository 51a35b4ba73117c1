namespace Zenbera.Shared;

using System;
using Rendering;

/// <summary>
/// Marks a record that describes one timeline event. The views turn each kind into sentences.
/// </summary>
public interface ITimelineEventDescription { }

public sealed record EngineEventDescription(bool isSwitchToSdaMode) : ITimelineEventDescription;

public sealed record StructureChangedDescription() : ITimelineEventDescription;

public sealed record CalendarEditedDescription(string prevCalendarName, string nextCalendarName, int numAffectedActivities) : ITimelineEventDescription;

public sealed record CalendarReassignedDescription(string prevCalendarName, string nextCalendarName) : ITimelineEventDescription;

public sealed record ActivityTypeChangedDescription(string prevType, string nextType) : ITimelineEventDescription;

/// <summary>
/// The field name isNextConstrainted is spelled as its readers spell it.
/// </summary>
public sealed record ConstraintChangedDescription(bool isPrevConstrained, bool isNextConstrainted, string prevConstraint, string nextConstraint) : ITimelineEventDescription;

/// <summary>
/// A null date text means the activity had no suspend (or resume) date on that side.
/// </summary>
public sealed record SuspendResumeChangedDescription(string beforeSuspend, string beforeResume, string afterSuspend, string afterResume) : ITimelineEventDescription;

public sealed record ActualDateImproperlyChangedDescription(bool isStartDate, DateTime? beforeDate, DateTime? afterDate, DateTime prevSnapshotDate, DateTime currSnapshotDate) : ITimelineEventDescription;

public sealed record ActivityWbsNodeChangedDescription(string prevWbsCode, string prevWbsName, string nextWbsCode, string nextWbsName) : ITimelineEventDescription;

public sealed record NameChangedDescription(string prevName, string nextName) : ITimelineEventDescription;

public sealed record LagChangedDescription(bool isPrevLagged, bool isNextLagged, string prevLag, string nextLag) : ITimelineEventDescription;

/// <summary>
/// Order and hash come from Rendering.ViewModelComparers, which reads the fields oo to ou.
/// </summary>
[Serializable]
public sealed class ForecastDurationChangedDescription : IEquatable<ForecastDurationChangedDescription>, IComparable<ForecastDurationChangedDescription>, IComparable, ITimelineEventDescription {
  internal bool oo;
  internal string op, oq, os, ot;
  internal int ou;

  public ForecastDurationChangedDescription(bool isStarted, string prevSnapshotDate, string nextSnapshotDate, string prevDur, string nextDur, int durDelta) {
    oo = isStarted; op = prevSnapshotDate; oq = nextSnapshotDate; os = prevDur; ot = nextDur; ou = durDelta;
  }

  public bool isStarted => oo;
  public string prevSnapshotDate => op;
  public string nextSnapshotDate => oq;
  public string prevDur => os;
  public string nextDur => ot;
  public int durDelta => ou;

  public int CompareTo(ForecastDurationChangedDescription obj) {
    if (obj == null) return 1;
    int result = oo.CompareTo(obj.oo);
    return result != 0 ? result : ViewModelComparers.CompareForecastDurationChanged(this, obj, null);
  }
  public int CompareTo(object obj) => CompareTo((ForecastDurationChangedDescription)obj);
  public bool Equals(ForecastDurationChangedDescription obj) => obj != null && CompareTo(obj) == 0;
  public override bool Equals(object obj) => Equals(obj as ForecastDurationChangedDescription);
  public override int GetHashCode() => ViewModelComparers.HashForecastDurationChanged(this, null);
}
