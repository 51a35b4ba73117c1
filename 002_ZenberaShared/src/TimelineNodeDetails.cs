/*
 * Defines the details object that a selected timeline node carries, one type per kind of node. The
 * records at the top get compiler-generated equality over every positional member, the callout
 * included. The classes further down keep their values in short-named internal fields that
 * Rendering.ViewModelComparers reads to order and compare them. Their hashes combine the same
 * fields with HashCode.Combine, so the callout stays out of hashing just as it stays out of
 * comparison. Where Equals is defined as CompareTo returning 0, equality and ordering cannot
 * disagree.
 */
namespace Zenbera.Shared;

using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Rendering;

// The details behind a selected timeline node. Each one carries the callout that the timeline draws
// for it (ValueNone when there is none).

public sealed record TimelinePeriodDetails(int periodNumber, FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
/// <summary>
/// Record equality compares title with the default equality of whatever object it holds, and for an
/// array or a List that is reference equality, not a comparison item by item.
/// </summary>
public sealed record ProgressIntervalEventDetails(IEnumerable<TextFragment> title, FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ScheduleRevisedEventDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
/// <summary>
/// changedToP6 takes part in record equality, so a switch to P6 and a switch away from it are
/// unequal even when their callouts match.
/// </summary>
public sealed record ForwardPassModeChangedDetails(bool changedToP6, FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record CalendarDefinitionRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record CalendarAssignmentRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record CalendarAssignmentRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActivityTypeRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActivityTypeRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ConstraintRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ConstraintRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActualStartRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActualStartRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActualFinishRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActualFinishRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record RemainingDurationRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record RemainingDurationRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record SuspendResumeRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record SuspendResumeRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record WbsAssignmentRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record WbsAssignmentRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActivityNameRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record ActivityNameRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record LagRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record LagRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record WbsNodeAddedOrRemovedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
/// <summary>
/// isAdded sets an added node apart from a removed one, so the two are unequal even when their
/// callouts are the same.
/// </summary>
public sealed record WbsNodeAddedOrRemovedDetails(bool isAdded, FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record WbsNodeNameRevisedGroupDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;
public sealed record WbsNodeNameRevisedDetails(FSharpValueOption<GeometryCalloutData> CalloutData) : ITimelineNodeDetails;

// The records below are ordered and compared by Rendering.ViewModelComparers, which reads their
// fields under the short names; their callout takes no part in that.

[Serializable]
public sealed class PeriodBeginInstantDetails : IEquatable<PeriodBeginInstantDetails>, IComparable<PeriodBeginInstantDetails>, IComparable, ITimelineNodeDetails {
  /// <summary>
  /// dp holds periodNumber, dq the data date, dr the target-date term, and ds and dt value1 and
  /// value2. All five feed the hash.
  /// </summary>
  internal int dp;
  internal DateTime dq;
  internal string dr;
  internal int ds, dt;

  public PeriodBeginInstantDetails(int periodNumber, DateTime dataDate, string targetDateTerm, int value1, int value2, FSharpValueOption<GeometryCalloutData> calloutData) {
    dp = periodNumber; dq = dataDate; dr = targetDateTerm; ds = value1; dt = value2; CalloutData = calloutData;
  }

  public int periodNumber => dp;
  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// When the other object is null, this one sorts after it and the method returns 1. Otherwise
  /// ComparePeriodBeginInstantWithPrior in ViewModelComparers decides the order.
  /// </summary>
  public int CompareTo(PeriodBeginInstantDetails obj) => obj == null ? 1 : ViewModelComparers.ComparePeriodBeginInstantWithPrior(this, obj, null);
  /// <summary>
  /// A non-null argument of another type makes the cast throw InvalidCastException. A null argument
  /// casts to a null PeriodBeginInstantDetails, so the method returns 1.
  /// </summary>
  public int CompareTo(object obj) => CompareTo((PeriodBeginInstantDetails)obj);
  /// <summary>
  /// Two instances are equal exactly when the comparison gives 0, so the callout never affects
  /// equality.
  /// </summary>
  public bool Equals(PeriodBeginInstantDetails obj) => obj != null && CompareTo(obj) == 0;
  public override bool Equals(object obj) => Equals(obj as PeriodBeginInstantDetails);
  /// <summary>
  /// Only the five compared fields are hashed. For example, two instances with the same period,
  /// date, term and values hash alike whatever their callouts are.
  /// </summary>
  public override int GetHashCode() => HashCode.Combine(dp, dq, dr, ds, dt);
}

[Serializable]
public sealed class ImproperProgressActualsGroupDetails : IEquatable<ImproperProgressActualsGroupDetails>, IComparable<ImproperProgressActualsGroupDetails>, IComparable, ITimelineNodeDetails {
  /// <summary>
  /// fb, fc, fd and fe hold value1, flag1, flag2 and value2, in that order.
  /// </summary>
  internal int fb;
  internal bool fc, fd;
  internal int fe;

  public ImproperProgressActualsGroupDetails(int value1, bool flag1, bool flag2, int value2, FSharpValueOption<GeometryCalloutData> calloutData) {
    fb = value1; fc = flag1; fd = flag2; fe = value2; CalloutData = calloutData;
  }

  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// No null check comes before this call. A null obj goes straight to
  /// CompareImproperProgressActualsGroup.
  /// </summary>
  public int CompareTo(ImproperProgressActualsGroupDetails obj) => ViewModelComparers.CompareImproperProgressActualsGroup(this, obj, null);
  /// <summary>
  /// obj is passed both uncast and cast. The cast runs before the comparer, so a non-null object of
  /// another type throws InvalidCastException at that point.
  /// </summary>
  public int CompareTo(object obj) => ViewModelComparers.CompareImproperProgressActualsGroupWithObject(this, obj, (ImproperProgressActualsGroupDetails)obj, null);
  /// <summary>
  /// The null check here means Equals(null) returns false without asking the comparer.
  /// </summary>
  public bool Equals(ImproperProgressActualsGroupDetails obj) => obj != null && CompareTo(obj) == 0;
  public override bool Equals(object obj) => Equals(obj as ImproperProgressActualsGroupDetails);
  public override int GetHashCode() => HashCode.Combine(fb, fc, fd, fe);
}

[Serializable]
public sealed class NetworkRevisedGroupDetails : IEquatable<NetworkRevisedGroupDetails>, IComparable<NetworkRevisedGroupDetails>, IComparable, ITimelineNodeDetails {
  /// <summary>
  /// gf, gg, gh and gi hold the counts of added activities, removed activities, added relationships
  /// and removed relationships, in constructor order.
  /// </summary>
  internal int gf, gg, gh, gi;

  public NetworkRevisedGroupDetails(int numAddedActivities, int numRemovedActivities, int numAddedRelationships, int numRemovedRelationships, FSharpValueOption<GeometryCalloutData> calloutData) {
    gf = numAddedActivities; gg = numRemovedActivities; gh = numAddedRelationships; gi = numRemovedRelationships; CalloutData = calloutData;
  }

  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// A null other returns 1. Otherwise CompareNetworkRevisedGroup orders the two by their counts.
  /// </summary>
  public int CompareTo(NetworkRevisedGroupDetails obj) => obj == null ? 1 : ViewModelComparers.CompareNetworkRevisedGroup(this, obj, null);
  public int CompareTo(object obj) => CompareTo((NetworkRevisedGroupDetails)obj);
  public bool Equals(NetworkRevisedGroupDetails obj) => obj != null && CompareTo(obj) == 0;
  public override bool Equals(object obj) => Equals(obj as NetworkRevisedGroupDetails);
  /// <summary>
  /// Two groups whose counts are both 2, 0, 1, 0 get the same hash, even when their callouts
  /// differ.
  /// </summary>
  public override int GetHashCode() => HashCode.Combine(gf, gg, gh, gi);
}

/// <summary>
/// This class has the same four counts as NetworkRevisedGroupDetails but is a separate type.
/// Equals(object) uses as, so an instance of the other class with equal counts is never equal to
/// this one.
/// </summary>
[Serializable]
public sealed class NetworkRevisedWithInversionGroupDetails : IEquatable<NetworkRevisedWithInversionGroupDetails>, IComparable<NetworkRevisedWithInversionGroupDetails>, IComparable, ITimelineNodeDetails {
  /// <summary>
  /// gk, gl, gm and gn hold the added and removed activity and relationship counts, in constructor
  /// order.
  /// </summary>
  internal int gk, gl, gm, gn;

  public NetworkRevisedWithInversionGroupDetails(int numAddedActivities, int numRemovedActivities, int numAddedRelationships, int numRemovedRelationships, FSharpValueOption<GeometryCalloutData> calloutData) {
    gk = numAddedActivities; gl = numRemovedActivities; gm = numAddedRelationships; gn = numRemovedRelationships; CalloutData = calloutData;
  }

  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// A null other returns 1. Otherwise CompareNetworkRevisedWithInversionGroup decides the order.
  /// </summary>
  public int CompareTo(NetworkRevisedWithInversionGroupDetails obj) => obj == null ? 1 : ViewModelComparers.CompareNetworkRevisedWithInversionGroup(this, obj, null);
  public int CompareTo(object obj) => CompareTo((NetworkRevisedWithInversionGroupDetails)obj);
  public bool Equals(NetworkRevisedWithInversionGroupDetails obj) => obj != null && CompareTo(obj) == 0;
  public override bool Equals(object obj) => Equals(obj as NetworkRevisedWithInversionGroupDetails);
  /// <summary>
  /// Only the four counts are hashed. The callout is left out.
  /// </summary>
  public override int GetHashCode() => HashCode.Combine(gk, gl, gm, gn);
}

/// <summary>
/// The four lists hold the rows that the network-revision tabs show.
/// </summary>
[Serializable]
public sealed class NetworkRevisedDetails : IEquatable<NetworkRevisedDetails>, ITimelineNodeDetails {
  /// <summary>
  /// go holds hasInversion. gp, gr, gt and gv hold the four counts, and gq, gs, gu and gw hold the
  /// matching row lists.
  /// </summary>
  internal bool go;
  internal int gp, gr, gt, gv;
  internal IEnumerable<Controls.SuperListBoxItem> gq, gs, gu, gw;

  /// <summary>
  /// Each count is stored apart from its list, and nothing here checks that a count matches the
  /// number of items in its list.
  /// </summary>
  public NetworkRevisedDetails(bool hasInversion, int numAddedActivities, IEnumerable<Controls.SuperListBoxItem> addedActivities, int numRemovedActivities, IEnumerable<Controls.SuperListBoxItem> removedActivities, int numAddedRelationships, IEnumerable<Controls.SuperListBoxItem> addedRelationships, int numRemovedRelationships, IEnumerable<Controls.SuperListBoxItem> removedRelationships, FSharpValueOption<GeometryCalloutData> calloutData) {
    go = hasInversion; gp = numAddedActivities; gq = addedActivities; gr = numRemovedActivities; gs = removedActivities;
    gt = numAddedRelationships; gu = addedRelationships; gv = numRemovedRelationships; gw = removedRelationships; CalloutData = calloutData;
  }

  public bool hasInversion => go;
  public int numAddedActivities => gp;
  public IEnumerable<Controls.SuperListBoxItem> addedActivities => gq;
  public int numRemovedActivities => gr;
  public IEnumerable<Controls.SuperListBoxItem> removedActivities => gs;
  public int numAddedRelationships => gt;
  public IEnumerable<Controls.SuperListBoxItem> addedRelationships => gu;
  public int numRemovedRelationships => gv;
  public IEnumerable<Controls.SuperListBoxItem> removedRelationships => gw;
  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// This class has no IComparable, so equality comes only from EqualsNetworkRevisedDetailsLoose,
  /// and obj is passed to it without a null check.
  /// </summary>
  public bool Equals(NetworkRevisedDetails obj) => ViewModelComparers.EqualsNetworkRevisedDetailsLoose(this, obj, null);
  public override bool Equals(object obj) => Equals(obj as NetworkRevisedDetails);
  /// <summary>
  /// LanguagePrimitives.GenericEqualityComparer from FSharp.Core is the comparer handed in for
  /// hashing the fields.
  /// </summary>
  public override int GetHashCode() => ViewModelComparers.HashNetworkRevisedDetails(LanguagePrimitives.GenericEqualityComparer, this, null);
}

[Serializable]
public sealed class CalendarDefinitionRevisedDetails : IEquatable<CalendarDefinitionRevisedDetails>, ITimelineNodeDetails {
  /// <summary>
  /// ha holds calendarName. hb to hg hold value1 to value6 and hi holds value7. hh and hj hold
  /// items1 and items2.
  /// </summary>
  internal string ha;
  internal int hb, hc, hd, he, hf, hg, hi;
  internal IEnumerable<Controls.SuperListBoxItem> hh, hj;

  /// <summary>
  /// The arguments follow the field order: hh comes after value6 and before value7, and hj comes
  /// last before the callout.
  /// </summary>
  public CalendarDefinitionRevisedDetails(string calendarName, int value1, int value2, int value3, int value4, int value5, int value6, IEnumerable<Controls.SuperListBoxItem> items1, int value7, IEnumerable<Controls.SuperListBoxItem> items2, FSharpValueOption<GeometryCalloutData> calloutData) {
    ha = calendarName; hb = value1; hc = value2; hd = value3; he = value4; hf = value5; hg = value6; hh = items1; hi = value7; hj = items2; CalloutData = calloutData;
  }

  public FSharpValueOption<GeometryCalloutData> CalloutData { get; }

  /// <summary>
  /// The null check comes first, so Equals(null) returns false before
  /// EqualsCalendarDefinitionRevisedLoose runs.
  /// </summary>
  public bool Equals(CalendarDefinitionRevisedDetails obj) => obj != null && ViewModelComparers.EqualsCalendarDefinitionRevisedLoose(this, obj, null);
  public override bool Equals(object obj) => Equals(obj as CalendarDefinitionRevisedDetails);
  /// <summary>
  /// The hash is built by HashCalendarDefinitionRevised with the FSharp.Core generic equality
  /// comparer.
  /// </summary>
  public override int GetHashCode() => ViewModelComparers.HashCalendarDefinitionRevised(LanguagePrimitives.GenericEqualityComparer, this, null);
}
