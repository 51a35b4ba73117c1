/*
 * Models a vertical span as a top coordinate and a non-negative height, with half-open containment
 * from TopY up to, but not including, BottomY. The operations return new values and never change
 * an existing one.
 */
using System;

namespace Zenbera.Views;
using System.Windows;

/// <summary>
/// A utility for vertical spatial distribution
/// </summary>
internal struct Interval
{
    private Interval(double topY, double height)
    {
        TopY = topY;
        Height = height;
    }

    public static Interval Create(double topY, double height)
    {
        if (height < 0)
        {
            throw new System.ArgumentException("height");
        }

        return new Interval(topY, height);
    }

    public readonly double TopY;
    public readonly double Height;
    public double CenterY => TopY + 0.5d * Height;
    public double BottomY => TopY + Height;

    /// <summary>
    /// The strict comparisons and the positive-height test mean that touching intervals, or any
    /// zero-height interval, never intersect: [0,10) and [10,20) do not.
    /// </summary>
    public bool Intersects(Interval w) {
        return Height > 0 && w.Height > 0 && w.BottomY > TopY && BottomY > w.TopY;
    }
    public bool Contains(double d) {
        return d >= TopY && d < BottomY;
    }

    public Interval Expand(double d) {
        // Shrinking by a negative d collapses the interval to its centre. For example, TopY 10,
        // Height 20 and d -15 give TopY 20 and height 0.
        var topY = Math.Min(TopY-d,CenterY);
        var height = Math.Max(Height + 2 * d, 0);

        return new Interval(topY,height);
    }

    public Interval Intersect(Interval w) {
        var relativeTopY = Math.Max(TopY, w.TopY);
        var relativeBottomY = Math.Max(relativeTopY,Math.Min(BottomY,w.BottomY));

        return new Interval(relativeTopY,relativeBottomY-relativeTopY);
    }

    /// <summary>
    /// Returns the parts of this interval that w does not cover, using a default interval for a
    /// missing part. For [0,100), w [30,50) gives [0,30) and [50,100), w [80,120) gives [0,80), w
    /// [-20,40) gives [40,100), and a covering w gives zero height at TopY.
    /// </summary>
    public (Interval,Interval) Subtract(Interval w) {
        if (Intersects(w)) {
            if (Contains(w.TopY)) {
                if (Contains(w.BottomY)) {
                    return (new Interval(TopY,w.TopY-TopY),new Interval(w.BottomY,BottomY-w.BottomY));
                }
                else {
                    return (new Interval(TopY,w.TopY-TopY),new Interval());
                }
            }
            else if (Contains(w.BottomY)) {
                if (Contains(w.TopY)) {
                    return (new Interval(TopY,w.TopY-TopY),new Interval(w.BottomY,BottomY-w.BottomY));
                }
                else {
                    return (new Interval(w.BottomY,BottomY-w.BottomY),new Interval());
                }
            }
            else {
                return (new Interval(TopY,0),new Interval());
            }
        }
        else {
            return (this,new Interval());
        }
    }
}
