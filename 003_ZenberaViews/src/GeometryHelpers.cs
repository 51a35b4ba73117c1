using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;
using Zenbera.Shared;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;

namespace Zenbera.Views;

public static class GeometryHelpers
{
    /// <summary>
    /// Moves the point to the centre of its pixel, so a one-pixel line drawn through it is crisp.
    /// </summary>
    public static Point RoundToHalf(Point p) => p.ToGdiAdjustedPoint();

    /// <summary>
    /// For a matrix without rotation or skew (scale and translation only), whose image of a
    /// rectangle is again an axis-aligned rectangle.
    /// </summary>
    public static Rect TransformIfRectPreserving(Matrix m, Rect r) => Rect.Transform(r, m);

    public static Rect TransformIfRectPreserving(Matrix m, IntRect r) => Rect.Transform(new Rect(r.Left, r.Top, r.Width, r.Height), m);

    public static CoordinateInterval GetIntervalX(this Rect r) => new(r.Left, r.Right);
}

public static class IntervalHelpers
{
    public static CoordinateInterval OffsetBy(CoordinateInterval interval, int offset) => new(interval.Start + offset, interval.Finish + offset);

    /// <summary>
    /// Maps both ends through the matrix as x coordinates.
    /// </summary>
    public static CoordinateInterval TransformAsX(Matrix m, CoordinateInterval interval) =>
        new(m.Transform(new Point(interval.Start, 0)).X, m.Transform(new Point(interval.Finish, 0)).X);
}

/// <summary>
/// System.Drawing shapes, built around a centre so that they can be drawn with a translation.
/// </summary>
public static class SdHelpers
{
    public static GraphicsPath GetDiamond(PointF center, float size)
    {
        float h = size / 2;
        GraphicsPath path = new();
        path.AddPolygon(new[] { new PointF(center.X, center.Y - h), new PointF(center.X + h, center.Y), new PointF(center.X, center.Y + h), new PointF(center.X - h, center.Y) });
        return path;
    }

    public static GraphicsPath GetDiamondTopHalf(PointF center, float size)
    {
        float h = size / 2;
        GraphicsPath path = new();
        path.AddPolygon(new[] { new PointF(center.X - h, center.Y), new PointF(center.X, center.Y - h), new PointF(center.X + h, center.Y) });
        return path;
    }

    /// <summary>
    /// A pin through the centre: a bar a sixth of the size wide, the size high.
    /// </summary>
    public static GraphicsPath GetConstraintMarker(PointF center, float size)
    {
        float w = size / 6;
        GraphicsPath path = new();
        path.AddRectangle(new RectangleF(center.X - w / 2, center.Y - size / 2, w, size));
        return path;
    }

    public static PointF ToTruncatedPointF(Point p) => new((int)p.X, (int)p.Y);
}
