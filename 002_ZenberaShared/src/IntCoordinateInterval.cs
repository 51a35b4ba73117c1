/*
 * The integer counterpart of the double span, with the same closed bounds, the same emptiness rule
 * (Start above Finish), and a Cover that treats an empty side as the identity.
 */
namespace Zenbera.Shared;

using System;

[Serializable]
public readonly record struct IntCoordinateInterval(int Start, int Finish) {
  public bool IsEmpty => Start > Finish;

  public IntCoordinateInterval WithStart(int start) => new (start, Finish);
  public IntCoordinateInterval WithFinish(int finish) => new (Start, finish);
  /// <summary>
  /// Finish lands width past Start, so the span holds width + 1 integers; a width of 0 gives a
  /// single point.
  /// </summary>
  public IntCoordinateInterval WithWidthHoldStart(int width) => new (Start, Start + width);

  public bool ContainsClosed(int x) => x >= Start && x <= Finish;
  public bool ContainsOpen(int x) => x > Start && x < Finish;

  public bool IntersectsWithClosed(IntCoordinateInterval ci) => Start <= ci.Finish && Finish >= ci.Start && Start <= Finish;
  public bool IntersectsWithOpen(IntCoordinateInterval ci) => Start < ci.Finish && Finish > ci.Start && Start <= Finish;

  public IntCoordinateInterval Cover(IntCoordinateInterval ci) {
    return Start > Finish ? ci : ci.Start > ci.Finish ? this : new IntCoordinateInterval(Math.Min(Start, ci.Start), Math.Max(Finish, ci.Finish));
  }

  /// <summary>
  /// Counts the gap between the ends, not the integers held: (4, 4) gives 0, and any empty span
  /// gives -1.
  /// </summary>
  public int Width => Start > Finish ? -1 : Finish - Start;

  public static IntCoordinateInterval Empty =>
    new (int.MaxValue, int.MinValue);
}
