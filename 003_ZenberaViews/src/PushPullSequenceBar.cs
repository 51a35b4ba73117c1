/*
 * Draws a thin strip for a PushPullSequence: a rounded grey track, then a horizontal line for each
 * interval, then a marker for each point. Every position is a fraction of the control's width. The
 * constructor resolves the brush and pens once, and OnRender picks among them by PushPullType.
 */
using Controls;

using Zenbera.Shared;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;

namespace Zenbera.Views;

class PushPullSequenceBar : FrameworkElement
{
  public static readonly DependencyProperty pushPullSequenceProperty =
    DependencyProperty.Register("PushPullSequence", typeof(PushPullSequence), typeof(PushPullSequenceBar),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

  public PushPullSequence PushPullSequence
  {
    get { return (PushPullSequence)GetValue(pushPullSequenceProperty); }
    set { SetValue(pushPullSequenceProperty, value); }
  }

  readonly Brush trackBrush;

  readonly Pen pushPen;
  readonly Pen thinPushPen;
  readonly Pen nonCriticalPushPen;

  readonly Pen pullPen;
  readonly Pen nonCriticalPullPen;

  readonly Pen tickPen;

  public PushPullSequenceBar()
  {
    trackBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(224, 224, 224));
    Color red = Color.FromRgb(255, 80, 80);
    pushPen = PenCache.GetPen(red, 2);
    thinPushPen = PenCache.GetPen(red, 1);
    nonCriticalPushPen = PenCache.GetPen(Color.FromRgb(128, 128, 128), 2);

    Color turquoise = Color.FromRgb(92, 202, 255);
    pullPen = PenCache.GetPen(turquoise, 2);
    nonCriticalPullPen = PenCache.GetPen(Color.FromRgb(128, 128, 128), 2);

    tickPen = PenCache.GetPen(Color.FromRgb(17, 17, 17), 1);

    // The drawing uses fixed y coordinates from 0 to 6: chevron arms reach 0 and 6, and lines sit
    // at 3. This height matches that marker geometry.
    Height = 6;
  }

  protected override void OnRender(DrawingContext dc)
  {
    base.OnRender(dc);
    if (PushPullSequence == null)
      return;

    // At the default height of 6, the track spans y 2 to 4, a band centred on the y = 3 line.
    dc.DrawRoundedRectangle(trackBrush, null,
      new Rect(0, 2, ActualWidth, ActualHeight - 4), 4, 4);

    foreach ((CoordinateInterval ci, PushPullType type) in PushPullSequence.intervals)
    {
      // Fractions are scaled to pixels and rounded. For example, Start 0.25 and Finish 0.6 on a
      // 200-wide bar give a line from 50 to 120.
      double start = Math.Round(ci.Start * ActualWidth),
             finish = Math.Round(ci.Finish * ActualWidth);

      // NonCriticalCompletion and unlisted types throw here, so that type may only appear among
      // the points.
      Pen pen = type switch
      {
        PushPullType.PullToForced or
        PushPullType.PushToForced => pushPen,

        PushPullType.NonCriticalPull or
        PushPullType.NonCriticalForced or
        PushPullType.NonCriticalPush => nonCriticalPushPen,

        PushPullType.Pull or
        PushPullType.PushToPull => pullPen,

        PushPullType.NonCriticalPushToPull or
        PushPullType.NonCriticalPullToForced or
        PushPullType.NonCriticalPushToForced => nonCriticalPullPen,

        PushPullType.NonCriticalCompletion => throw new Exception("impossible"),
        _ => throw new Exception("impossible")
      };

      dc.DrawLine(pen, new System.Windows.Point(start, 3), new System.Windows.Point(finish, 3));
    }

    // Snaps an x position to a pixel centre so the lines stay sharp. For example, 10.2 becomes
    // Math.Round(9.7) + 0.5 = 10.5.
    static double round (double ci) => Math.Round(ci - 0.5) + 0.5;
    foreach ((double ci, PushPullType type) in PushPullSequence.points)
    {
      // lpos selects the chevron direction. The first two groups draw a '>' and the rest draw a
      // '<'.
      double start = ci * ActualWidth;

      (Pen pen, bool lpos) = type switch
      {
        PushPullType.PullToForced or
        PushPullType.PushToForced => (thinPushPen, true),

        PushPullType.NonCriticalPull or
        PushPullType.NonCriticalForced or
        PushPullType.NonCriticalPush => (nonCriticalPushPen, true),

        PushPullType.Pull or
        PushPullType.PushToPull => (pullPen, false),

        PushPullType.NonCriticalPushToPull or
        PushPullType.NonCriticalPullToForced or
        PushPullType.NonCriticalPushToForced => (nonCriticalPullPen, false),

        PushPullType.NonCriticalCompletion => (tickPen, false),
        _ => throw new Exception("impossible")
      };

      // A completion is a vertical tick from y 1 to 5 rather than a chevron.
      if (type == PushPullType.NonCriticalCompletion)
      {
        double v = round(start);
        dc.DrawLine(pen, new System.Windows.Point(v, 1),
                         new System.Windows.Point(v, 5));
      }
      else if (lpos)
      {
        double v = round(start);
        // The arms run from (v - 3, 0) and (v - 3, 6) and meet at (v, 3), so the tip of the '>'
        // sits on the point.
        dc.DrawLine(pen, new System.Windows.Point(v - 3, 0),
                         new System.Windows.Point(v    , 3));
        dc.DrawLine(pen, new System.Windows.Point(v - 3, 6),
                         new System.Windows.Point(v    , 3));
      }
      else
      {
        double v = round(start);
        // This mirrors the branch above: the arms start at v + 3, so the '<' points left.
        dc.DrawLine(pen, new System.Windows.Point(v + 3, 0),
                         new System.Windows.Point(v    , 3));
        dc.DrawLine(pen, new System.Windows.Point(v + 3, 6),
                         new System.Windows.Point(v    , 3));
      }
    }
  }
}
