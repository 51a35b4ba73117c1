using System;
using System.Windows;

namespace Zenbera.Views;

/// <summary>
/// A pixel position in one of the integer coordinate spaces (RS, SS, TS).
/// </summary>
public readonly record struct IntPoint(int X, int Y)
{
    public static IntPoint Truncate(Point p) => new((int)p.X, (int)p.Y);

    public IntPoint WithX(int x) => new(x, Y);

    public System.Drawing.PointF ToPointF() => new(X, Y);

    public System.Drawing.PointF ToPointF(float dx, float dy) => new(X + dx, Y + dy);

    public static IntPoint operator +(IntPoint p, IntVector v) => new(p.X + v.X, p.Y + v.Y);

    public static IntPoint operator -(IntPoint p, IntVector v) => new(p.X - v.X, p.Y - v.Y);

    public static IntVector operator -(IntPoint p1, IntPoint p2) => new(p1.X - p2.X, p1.Y - p2.Y);
}

/// <summary>
/// An offset between two <see cref="IntPoint"/>s.
/// </summary>
public readonly record struct IntVector(int X, int Y)
{
    public Vector ToVector() => new(X, Y);

    public static IntVector operator -(IntVector v1, IntVector v2) => new(v1.X - v2.X, v1.Y - v2.Y);
}

/// <summary>
/// A closed range of pixels: (10, 12) holds 10, 11 and 12.
/// </summary>
public readonly record struct IntInterval(int Start, int Finish)
{
    public bool IsEmpty => Start > Finish;

    public bool IntersectsWith(IntInterval other) => Start <= other.Finish && Finish >= other.Start && Start <= Finish;

    public static IntInterval Empty => new(int.MaxValue, int.MinValue);
}

/// <summary>
/// A pixel rectangle. Like <see cref="Rect"/>, Right and Bottom lie just past the last column and
/// row: a rectangle at 0 of width 100 has Right 100.
/// </summary>
public readonly record struct IntRect
{
    public IntRect(int left, int top, int width, int height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public int Left { get; }
    public int Top { get; }
    public int Width { get; }
    public int Height { get; }
    public int Right => Left + Width;
    public int Bottom => Top + Height;
    public IntPoint TopLeft => new(Left, Top);

    /// <summary>
    /// The columns the rectangle covers, as a closed range (Left to Right - 1).
    /// </summary>
    public IntInterval IntervalX => new(Left, Right - 1);
    public IntInterval IntervalY => new(Top, Bottom - 1);

    public IntRect SetTopLeft(IntPoint topLeft) => new(topLeft.X, topLeft.Y, Width, Height);

    public IntRect SetWidthHoldLeft(int width) => new(Left, Top, width, Height);

    public bool IntersectsWith(IntRect r) => Left < r.Right && r.Left < Right && Top < r.Bottom && r.Top < Bottom;

    /// <summary>
    /// The smallest rectangle holding both.
    /// </summary>
    public IntRect ExpandToCover(IntRect r)
    {
        int left = Math.Min(Left, r.Left);
        int top = Math.Min(Top, r.Top);
        return new(left, top, Math.Max(Right, r.Right) - left, Math.Max(Bottom, r.Bottom) - top);
    }

    /// <summary>
    /// How far the point lies outside the rectangle along the farther axis; 0 on or inside it.
    /// </summary>
    public int MaxSingleCoordDistanceTo(IntPoint p)
    {
        int dx = Math.Max(0, Math.Max(Left - p.X, p.X - (Right - 1)));
        int dy = Math.Max(0, Math.Max(Top - p.Y, p.Y - (Bottom - 1)));
        return Math.Max(dx, dy);
    }

    public System.Drawing.Rectangle ToSdRect() => new(Left, Top, Width, Height);

    public static IntRect Truncate(Rect r) => new((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);

    /// <summary>
    /// Rounds each edge, so rectangles that meet still meet afterwards.
    /// </summary>
    public static IntRect Round(Rect r)
    {
        int left = (int)Math.Round(r.Left);
        int top = (int)Math.Round(r.Top);
        return new(left, top, (int)Math.Round(r.Right) - left, (int)Math.Round(r.Bottom) - top);
    }

    public static IntRect operator +(IntRect r, IntVector v) => new(r.Left + v.X, r.Top + v.Y, r.Width, r.Height);

    public static IntRect operator -(IntRect r, IntVector v) => new(r.Left - v.X, r.Top - v.Y, r.Width, r.Height);
}

/// <summary>
/// How a <see cref="TiledRenderControl"/> keeps its viewport within the scene bounds.
/// </summary>
public enum BoundsEnforcementMode
{
    ViewportFullyContained,
    ViewportHalfContained,
}
