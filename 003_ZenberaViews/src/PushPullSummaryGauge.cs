/*
 * Shows a push/pull summary as an arrow-shaped scale with a bar growing from the centre. A
 * negative net draws the bar leftwards in the pull colour and a positive net draws it rightwards
 * in the push colour. When both components are non-zero, thin lines along the top show each one.
 * Changing the summary sets a child TextBlock to netText, places it on the side opposite the bar
 * and requests a redraw. ArrangeOverride repeats that placement using the arranged width rather
 * than ActualWidth. OnRender builds the outline geometry on demand. The stroke and foreground
 * callbacks keep the pen and the text colour in step with their properties.
 */
using Zenbera.Shared;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Zenbera.Views;

public class PushPullSummaryGauge : Canvas
{
  /// <summary>
  /// This property has no AffectsRender flag; its change callback calls InvalidateVisual itself.
  /// </summary>
  public static readonly DependencyProperty pushPullSummaryProperty =
    DependencyProperty.Register("PushPullSummary", typeof(PushPullSummary?), typeof(PushPullSummaryGauge),
      new FrameworkPropertyMetadata(null, onPushPullSummaryPropertyChanged));

  public PushPullSummary? PushPullSummary
  {
    get { return (PushPullSummary?)GetValue(pushPullSummaryProperty); }
    set { SetValue(pushPullSummaryProperty, value); }
  }

  static void onPushPullSummaryPropertyChanged
    (DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
    ((PushPullSummaryGauge)sender).onPushPullSummaryPropertyChanged();

  /// <summary>
  /// BarScalar multiplies every bar length. At the default of 1, a magnitude of 1 fills half the
  /// working zone, which is 93 pixels on a 200-wide gauge.
  /// </summary>
  public static readonly DependencyProperty barScalarProperty =
    DependencyProperty.Register("BarScalar", typeof(double), typeof(PushPullSummaryGauge),
      new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

  public double BarScalar
  {
    get { return (double)GetValue(barScalarProperty); }
    set { SetValue(barScalarProperty, value); }
  }

  public static readonly DependencyProperty scaleFillProperty =
    DependencyProperty.Register("ScaleFill", typeof(Brush), typeof(PushPullSummaryGauge),
      new FrameworkPropertyMetadata(BrushCache.GetSolidColorBrush(Color.FromArgb(180, 246, 245, 239)),
                                    FrameworkPropertyMetadataOptions.AffectsRender));

  public Brush ScaleFill
  {
    get { return (Brush)GetValue(scaleFillProperty); }
    set { SetValue(scaleFillProperty, value); }
  }

  /// <summary>
  /// ScaleStroke is stored as a Color rather than a Pen. Its callback rebuilds scalePen, which the
  /// constructor seeds with this same default colour.
  /// </summary>
  public static readonly DependencyProperty scaleStrokeProperty =
    DependencyProperty.Register("ScaleStroke", typeof(Color), typeof(PushPullSummaryGauge),
      new FrameworkPropertyMetadata(Color.FromArgb(255, 240, 236, 222),
                                    FrameworkPropertyMetadataOptions.AffectsRender,
                                    onScaleStrokePropertyChanged));

  public Color ScaleStroke
  {
    get { return (Color)GetValue(scaleStrokeProperty); }
    set { SetValue(scaleStrokeProperty, value); }
  }

  static void onScaleStrokePropertyChanged
    (DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
    ((PushPullSummaryGauge)sender).onScaleStrokeChanged();

  public static readonly DependencyProperty foregroundProperty =
    DependencyProperty.Register("Foreground", typeof(Brush), typeof(PushPullSummaryGauge),
      new FrameworkPropertyMetadata(BrushCache.GetSolidColorBrush(Color.FromArgb(255, 85, 85, 85)),
                                    onForegroundPropertyChanged));

  public Brush Foreground
  {
    get { return (Brush)GetValue(foregroundProperty); }
    set { SetValue(foregroundProperty, value); }
  }

  static void onForegroundPropertyChanged
    (DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
    ((PushPullSummaryGauge)sender).onForegroundChanged();

  /// <summary>
  /// The gauge is one pixel taller than ScaleHeight, so the outline running from y 0.5 to 16.5 fits
  /// inside it. ScalePadding is the gap between the centre and the value text.
  /// </summary>
  const int ScaleHeight = 16;
  const int ArrowWidth = 7;
  const int ScalePadding = 3;

  static readonly Geometry backgroundPullTri = getLeftTriGeometry(7, 16);
  static readonly Geometry backgroundPushTri = getRightTriGeometry(7, 16);

  static readonly Geometry foregroundPullTri = getLeftTriGeometry(4, 10);
  static readonly Geometry foregroundPushTri = getRightTriGeometry(4, 10);

  readonly Brush backgroundBrush;
  readonly Brush pullBrush;
  readonly Brush lightPullBrush;
  readonly Brush pushBrush;
  readonly Brush lightPushBrush;

  Pen scalePen;
  readonly Pen pullPen;
  readonly Pen pushPen;

  readonly TextBlock valueTextBlock;

  Geometry scaleOutline;

  public PushPullSummaryGauge()
  {
    Height = ScaleHeight + 1;

    backgroundBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(180, 246, 245, 239));
    pullBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(92, 202, 255));
    lightPullBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(205, 239, 255));
    pushBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(255, 80, 80));
    lightPushBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(255, 214, 214));

    scalePen = PenCache.GetPen(Color.FromArgb(255, 240, 236, 222), 1);
    pullPen = PenCache.GetPen(Color.FromRgb(49, 188, 255), 1);
    pushPen = PenCache.GetPen(Color.FromRgb(255, 80, 80), 1);

    // The text starts collapsed. Its colour is copied from the property default here and updated
    // afterwards by onForegroundChanged.
    TextBlock tb = new()
    {
      FontSize = 10,
      Visibility = Visibility.Collapsed,
      Foreground = this.Foreground,
    };
    Children.Add(tb);
    SetTop(tb, 1);
    valueTextBlock = tb;
  }

  void onScaleStrokeChanged ()
  {
    scalePen = PenCache.GetPen(ScaleStroke, 1);
  }

  void onForegroundChanged ()
  {
    valueTextBlock.Foreground = Foreground;
  }

  void onPushPullSummaryPropertyChanged ()
  {
    // A null summary hides the text, leaving its position as it was, and requests a redraw.
    if (PushPullSummary is not PushPullSummary info)
    {
      valueTextBlock.Visibility = Visibility.Collapsed;
      InvalidateVisual();
      return;
    }

    // When both components are zero, the text is hidden but the method still reaches
    // InvalidateVisual.
    if (info.push == 0 && info.pull == 0)
    {
      valueTextBlock.Visibility = Visibility.Collapsed;
    }
    else
    {
      valueTextBlock.Text = info.netText;

      // Canvas gives Left precedence over Right, so the opposite property is cleared first. On a
      // 200-wide gauge, net > 0 sets Right = 103, putting the text's right edge at x 97, left of
      // centre and away from the push bar. Net < 0 sets Left = 103, and net = 0 sets Left = 93.
      if (info.net > 0)
      {
        valueTextBlock.ClearValue(LeftProperty);
        SetRight(valueTextBlock, 0.5 * ActualWidth + ScalePadding);
      }
      else if (info.net < 0)
      {
        valueTextBlock.ClearValue(RightProperty);
        SetLeft(valueTextBlock, 0.5 * ActualWidth + ScalePadding);
      }
      else
      {
        valueTextBlock.ClearValue(RightProperty);
        SetLeft(valueTextBlock, 0.5 * ActualWidth - ArrowWidth);
      }
      valueTextBlock.Visibility = Visibility.Visible;
    }

    InvalidateVisual();
  }

  protected override Size ArrangeOverride (Size arrangeBounds)
  {
    // Placement is redone only when no outline exists yet or when the truncated widths differ. The
    // three cases match onPushPullSummaryPropertyChanged, but text and visibility are left
    // untouched.
    if (scaleOutline is null || (int)scaleOutline.Bounds.Width != (int)arrangeBounds.Width)
    {
      if (PushPullSummary is PushPullSummary info)
      {
        if (info.net > 0)
        {
          valueTextBlock.ClearValue(LeftProperty);
          SetRight(valueTextBlock, 0.5 * arrangeBounds.Width + ScalePadding);
        }
        else if (info.net < 0)
        {
          valueTextBlock.ClearValue(RightProperty);
          SetLeft(valueTextBlock, 0.5 * arrangeBounds.Width + ScalePadding);
        }
        else
        {
          valueTextBlock.ClearValue(RightProperty);
          SetLeft(valueTextBlock, 0.5 * arrangeBounds.Width - ArrowWidth);
        }
      }
    }

    return base.ArrangeOverride(arrangeBounds);
  }

  protected override void OnRender (DrawingContext dc)
  {
    base.OnRender(dc);

    if (PushPullSummary is not PushPullSummary info || ActualWidth <= 0)
      return;

    double barScalar = BarScalar;

    // With halfHeight 8, the outline is 17 pixels tall.
    if (scaleOutline is null || (int)scaleOutline.Bounds.Width != (int)ActualWidth)
      scaleOutline = getScaleGeometry((int)ActualWidth, ArrowWidth, ScaleHeight / 2);

    dc.DrawGeometry(ScaleFill, scalePen, scaleOutline);

    // The arrow ends are excluded from the working zone. On a 200-wide gauge the zone is 186 and
    // middle is 100. With net -0.5, netWidth = ceil(0.5 * 186 * 0.5) = 47.
    double workingZoneWidth = ActualWidth - (2 * ArrowWidth);
    double middle = Math.Round(0.5 * ActualWidth);

    double netWidth = Math.Ceiling(0.5 * workingZoneWidth * Math.Abs(info.net) * barScalar);
    if (info.pull > 0 && info.push > 0)
    {
      // In this case, we want to draw two components inside the main bar
      double pullWidth = Math.Ceiling(0.5 * workingZoneWidth * Math.Abs(info.pull) * barScalar);
      // The pull line runs left of middle and the push line runs right, both along the top edge.
      // For example, pull 0.8 and push 0.3 give lengths of 75 and 28.
      dc.DrawLine(pullPen, new Point(middle - pullWidth, 0 + 0.5), new Point(middle, 0 + 0.5));

      double pushWidth = Math.Ceiling(0.5 * workingZoneWidth * Math.Abs(info.push) * barScalar);
      dc.DrawLine(pushPen, new Point(middle, 0 + 0.5), new Point(middle + pushWidth, 0 + 0.5));
    }

    if (info.net < 0)
    {
      // The bar spans y 3 to 14 and ends at middle. With net -0.5 on a 200-wide gauge, it covers x
      // 53 to 100.
      dc.DrawRectangle(pullBrush, null, new Rect(middle - netWidth, 3, netWidth, 11));
      // Redraws the left arrow head in the pull colour to mark the winning direction.
      dc.DrawLine(pullPen, new Point(ArrowWidth + 0.5, 0 + 0.5), new Point(0 + 0.5, ScaleHeight / 2 + 0.5));
      dc.DrawLine(pullPen, new Point(0 + 0.5, ScaleHeight / 2 + 0.5), new Point(ArrowWidth + 0.5, ScaleHeight + 0.5));
    }
    else if (info.net > 0)
    {
      // This mirrors the pull branch. A net of exactly 0 draws neither a bar nor a coloured arrow
      // head.
      dc.DrawRectangle(pushBrush, null, new Rect(middle, 3, netWidth, 11));
      dc.DrawLine(pushPen, new Point(ActualWidth - ArrowWidth - 0.5, 0 + 0.5),
                           new Point(ActualWidth - 0 - 0.5, ScaleHeight / 2 + 0.5));
      dc.DrawLine(pushPen, new Point(ActualWidth - 0 - 0.5, ScaleHeight / 2 + 0.5),
                           new Point(ActualWidth - ArrowWidth - 0.5, ScaleHeight + 0.5));
    }
  }

  /// <summary>
  /// Traces an elongated hexagon with every vertex offset by half a pixel, so a 1-pixel pen lands
  /// on whole pixels. For width 200, arrowWidth 7 and halfHeight 8, the vertices are (7.5,0.5),
  /// (192.5,0.5), (199.5,8.5), (192.5,16.5), (7.5,16.5) and (0.5,8.5).
  /// </summary>
  static Geometry getScaleGeometry (int width, int arrowWidth, int halfHeight)
  {
    StreamGeometry gt = new();
    int height = halfHeight * 2 + 1; // total height of gauge

    using (StreamGeometryContext ctx = gt.Open())
    {
      ctx.BeginFigure(new Point(arrowWidth + 0.5, 0.5), true, true);
      ctx.LineTo(new Point(width - arrowWidth - 0.5, 0.5), true, false);
      ctx.LineTo(new Point(width - 0.5, halfHeight + 0.5), true, false);
      ctx.LineTo(new Point(width - arrowWidth - 0.5, height - 0.5), true, false);
      ctx.LineTo(new Point(arrowWidth + 0.5, height - 0.5), true, false);
      ctx.LineTo(new Point(0.5, halfHeight + 0.5), true, false);
      ctx.LineTo(new Point(arrowWidth + 0.5, 0.5), true, false);
    }
    gt.Freeze();
    return gt;
  }

  /// <summary>
  /// The triangle has its vertical edge on x 0 and its apex at x -width. The second argument is
  /// doubled and then has one added, so (7, 16) gives a height of 33 with the apex at y 16.5. The
  /// edges are unstroked, so only a fill shows.
  /// </summary>
  static Geometry getLeftTriGeometry (double width, double halfHeight)
  {
    StreamGeometry gt = new();
    double height = halfHeight * 2.0 + 1.0;

    using (StreamGeometryContext ctx = gt.Open())
    {
      ctx.BeginFigure(new Point(0, 0), true, true);
      ctx.LineTo(new Point(-width, 0.5 * height), false, false);
      ctx.LineTo(new Point(0, height), false, false);
    }
    gt.Freeze();
    return gt;
  }

  /// <summary>
  /// This is the right-pointing counterpart, but it takes height as given. So (7, 16) spans y 0 to
  /// 16 with the apex at (7, 8).
  /// </summary>
  static Geometry getRightTriGeometry (double width, double height)
  {
    StreamGeometry gt = new();
    using (StreamGeometryContext ctx = gt.Open())
    {
      ctx.BeginFigure(new Point(0, 0), true, true);
      ctx.LineTo(new Point(width, 0.5 * height), false, false);
      ctx.LineTo(new Point(0, height), false, false);
    }
    gt.Freeze();
    return gt;
  }
}
