/*
 * A one-dimensional span of doubles, used to test points and overlaps, including against the
 * horizontal or vertical extent of a Rect, and to merge spans or turn them into integer spans. A
 * span whose Start exceeds Finish counts as empty, and Cover treats an empty side as the identity.
 */
namespace Zenbera.Shared;

using System;
using System.Windows;

[Serializable]
public readonly record struct CoordinateInterval(double Start, double Finish) {
  public bool IsEmpty => Start > Finish;
  public double Center => 0.5 * (Start + Finish);

  public CoordinateInterval WithStart(double start) => new (start, Finish);
  public CoordinateInterval WithFinish(double finish) => new (Start, finish);

  public bool ContainsClosed(double x) => x >= Start && x <= Finish;
  public bool ContainsOpen(double x) => x > Start && x < Finish;
  public bool ContainsHalfOpen(double x) => x >= Start && x < Finish;

  public bool IntersectsWithClosed(CoordinateInterval ci) {
    // The last term makes an empty receiver never intersect, whatever ci is.
    return Start <= ci.Finish && Finish >= ci.Start && Start <= Finish;
  }

  public bool IntersectsWithOpen(CoordinateInterval ci) {
    return Start < ci.Finish && Finish > ci.Start && Start <= Finish;
  }

  public bool IntersectsInXClosed(Rect r) => IntersectsWithClosed(new CoordinateInterval(r.Left, r.Right));
  public bool IntersectsInYClosed(Rect r) => IntersectsWithClosed(new CoordinateInterval(r.Top, r.Bottom));

  public bool IntersectsInXOpen(Rect r) => IntersectsWithOpen(new CoordinateInterval(r.Left, r.Right));
  public bool IntersectsInYOpen(Rect r) => IntersectsWithOpen(new CoordinateInterval(r.Top, r.Bottom));

  public CoordinateInterval Cover(CoordinateInterval ci) {
    // Empty operands are skipped, not widened; for example, (1, 3) covered with (2, 6) gives (1,
    // 6).
    return Start > Finish ? ci : ci.Start > ci.Finish ? this : new CoordinateInterval(Math.Min(Start, ci.Start), Math.Max(Finish, ci.Finish));
  }
  /// <summary>
  /// Rounds inward, so (2.3, 5.7) becomes (3, 5); a span holding no integer, like (2.2, 2.8),
  /// yields the empty (3, 2).
  /// </summary>
  public IntCoordinateInterval ToLargestContainedIntInterval() => new ((int)Math.Ceiling(Start), (int)Math.Floor(Finish));
  /// <summary>
  /// The casts drop the fraction toward zero and Finish is lowered by one, so (2.7, 5.3) becomes
  /// (2, 4).
  /// </summary>
  public IntCoordinateInterval Truncate() => new ((int)Start, (int)Finish - 1);
  public double Width => Finish - Start;

  public bool Equals(CoordinateInterval other) => Start == other.Start && Finish == other.Finish;
  public override int GetHashCode() => (Start, Finish).GetHashCode();

  public static CoordinateInterval Empty =>
    new (double.MaxValue, double.MinValue);
}
