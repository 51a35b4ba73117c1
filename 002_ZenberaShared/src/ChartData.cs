namespace Zenbera.Shared;

using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Rendering;

/// <summary>
/// One run of text with its emphasis. Equal texts with equal emphasis are equal, so arrays of
/// fragments compare and hash by content under F# structural equality.
/// </summary>
[Serializable]
public sealed record TextFragment(string text, TextFragmentEmphasis emphasis);

/// <summary>
/// A change split into its progress part (primary) and its revision part (secondary).
/// </summary>
[Serializable]
public readonly record struct CurDeltaBreakdown(int primary, int secondary) : IStructuralEquatable {
  public int Total => primary + secondary;

  public bool Equals(object obj, IEqualityComparer comp) => obj is CurDeltaBreakdown other && Equals(other);
  public int GetHashCode(IEqualityComparer comp) => GetHashCode();
}

[Serializable]
public readonly record struct PushPullSummary(double push, double pull, double net, string netText);

/// <summary>
/// Interval ends and points are fractions of the bar's width.
/// </summary>
[Serializable]
public sealed record PushPullSequence((CoordinateInterval, PushPullType)[] intervals, (double, PushPullType)[] points);

/// <summary>
/// One point of the compression chart, at time t. Order, equality and hash come from
/// Rendering.ViewModelComparers, which reads the fields rq to sa.
/// </summary>
[Serializable]
public sealed class CompressionSeriesValues : IEquatable<CompressionSeriesValues>, IComparable<CompressionSeriesValues>, IComparable {
  internal int rq, rs, ru;
  internal bool rr, rt;
  internal long rv, rx, rz;
  internal double rw, ry, sa;

  public CompressionSeriesValues(int t, bool flag1, int value1, bool flag2, int value2, long count1, double compressionPrimary, long count2, double compressionSecondary, long count3, double compressionTertiary) {
    rq = t; rr = flag1; rs = value1; rt = flag2; ru = value2; rv = count1; rw = compressionPrimary; rx = count2; ry = compressionSecondary; rz = count3; sa = compressionTertiary;
  }

  public int t => rq;
  public double compressionPrimary => rw;
  public double compressionSecondary => ry;

  public int CompareTo(CompressionSeriesValues obj) {
    if (obj == null) return 1;
    int result = rq.CompareTo(obj.rq);
    return result != 0 ? result : ViewModelComparers.CompareCompressionSeriesValues(this, obj, null);
  }
  public int CompareTo(object obj) => CompareTo((CompressionSeriesValues)obj);
  public bool Equals(CompressionSeriesValues obj) => obj != null && rq == obj.rq && rr == obj.rr && ViewModelComparers.EqualsCompressionSeriesValues(this, obj, null);
  public override bool Equals(object obj) => Equals(obj as CompressionSeriesValues);
  public override int GetHashCode() => ViewModelComparers.HashCompressionSeriesValues(LanguagePrimitives.GenericEqualityComparer, this, null);
}

/// <summary>
/// The chart's points, in ascending t.
/// </summary>
[Serializable]
public sealed record CompressionChartData(CompressionSeriesValues[] values);

[Serializable]
public sealed record ProjectRemDurIntervalValues(TextFragment[] periodFragments, int periodId, int tStart, int tFinish, int cumStart, int cumFinish, CurDeltaBreakdown curPositiveDelta, CurDeltaBreakdown curNegativeDelta, int curNetDelta);

/// <summary>
/// The remaining-duration chart: one entry per period, in time order.
/// </summary>
[Serializable]
public sealed record ProjectRemDurChartData(DateTime baseDate, bool isProjectFinish, ProjectRemDurIntervalValues[] intervalValues);
