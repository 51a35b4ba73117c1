using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Controls;

/// <summary>
/// The dates shown across a timescale, Start at the left edge and Finish at the right, and
/// optionally the dates the chart itself covers.
/// </summary>
public sealed record TimescaleRange(DateTime Start, DateTime Finish, (DateTime Start, DateTime Finish)? ChartRange = null);

/// <summary>
/// Two bands of date labels over a range: the lower in the smallest unit (hour, day, week,
/// month, quarter, year) whose labels fit, the upper in the next larger one. Hours are used only
/// with AllowHours. With FadeLabelsOutsideRange, periods outside the chart range are drawn faint.
/// </summary>
public class TimescaleControl : FrameworkElement {
	private const double BandHeight = 20;
	private const double MinUnitWidth = 40;

	private enum Unit { Hour, Day, Week, Month, Quarter, Year }

	private static readonly Pen linePen = freeze(new Pen(new SolidColorBrush(Color.FromRgb(0xC9, 0xC9, 0xC9)), 1));
	private static readonly Brush labelBrush = Brushes.Black;
	private static readonly Brush fadedLabelBrush = freeze(new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)));

	private TimescaleRange range;
	private bool allowHours;
	private bool fadeLabelsOutsideRange = true;

	public TimescaleControl() {
		this.ClipToBounds = true;
	}

	public bool AllowHours {
		get => this.allowHours;
		set { this.allowHours = value; this.InvalidateVisual(); }
	}

	public bool FadeLabelsOutsideRange {
		get => this.fadeLabelsOutsideRange;
		set { this.fadeLabelsOutsideRange = value; this.InvalidateVisual(); }
	}

	public TimescaleRange Range {
		get => this.range;
		set { this.range = value; this.InvalidateVisual(); }
	}

	/// <summary>Moves the range to start at left, keeping its length.</summary>
	public void PanViewportLeft(DateTime left) {
		if (this.range == null) return;
		this.Range = this.range with { Start = left, Finish = left + (this.range.Finish - this.range.Start) };
	}

	protected override Size MeasureOverride(Size availableSize) => new(0, 2 * BandHeight);

	protected override void OnRender(DrawingContext dc) {
		TimescaleRange r = this.range;
		double width = this.ActualWidth;
		if (r == null || r.Finish <= r.Start || width <= 0) return;
		double pxPerMinute = width / (r.Finish - r.Start).TotalMinutes;
		Unit minor = this.allowHours ? Unit.Hour : Unit.Day;
		while (minor < Unit.Year && unitMinutes(minor) * pxPerMinute < MinUnitWidth) minor++;
		Unit major = minor switch {
			Unit.Hour => Unit.Day,
			Unit.Day or Unit.Week => Unit.Month,
			_ => Unit.Year,
		};
		this.drawBand(dc, r, pxPerMinute, major, 0, major == minor);
		this.drawBand(dc, r, pxPerMinute, minor, BandHeight, false);
		dc.DrawLine(linePen, new Point(0, BandHeight), new Point(width, BandHeight));
		dc.DrawLine(linePen, new Point(0, 2 * BandHeight), new Point(width, 2 * BandHeight));
	}

	/// <summary>
	/// Draws a tick at the start of each period and its label after it; a label that does not fit
	/// its period is left out. A year band above a year band shows nothing.
	/// </summary>
	private void drawBand(DrawingContext dc, TimescaleRange r, double pxPerMinute, Unit unit, double top, bool isEmpty) {
		if (isEmpty) return;
		double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
		var typeface = new Typeface("Segoe UI");
		for (DateTime t = floor(r.Start, unit); t < r.Finish && t.Year < 9999; t = next(t, unit)) {
			DateTime after = next(t, unit);
			double x = (t - r.Start).TotalMinutes * pxPerMinute;
			double xAfter = (after - r.Start).TotalMinutes * pxPerMinute;
			dc.DrawLine(linePen, new Point(x, top), new Point(x, top + BandHeight));
			bool isOutside = r.ChartRange is { } chart && (after <= chart.Start || t >= chart.Finish);
			var text = new FormattedText(label(t, unit, top == 0), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
					typeface, 11, this.fadeLabelsOutsideRange && isOutside ? fadedLabelBrush : labelBrush, pixelsPerDip);
			// A period cut by the left edge keeps its label in view while it fits.
			double textLeft = Math.Max(x, 0) + 3;
			if (textLeft + text.Width <= xAfter - 2) {
				dc.DrawText(text, new Point(textLeft, top + (BandHeight - text.Height) / 2));
			}
		}
	}

	private static double unitMinutes(Unit unit) => unit switch {
		Unit.Hour => 60,
		Unit.Day => 1440,
		Unit.Week => 7 * 1440,
		Unit.Month => 30.44 * 1440,
		Unit.Quarter => 91.31 * 1440,
		_ => 365.25 * 1440,
	};

	/// <summary>Weeks start on Monday.</summary>
	private static DateTime floor(DateTime t, Unit unit) => unit switch {
		Unit.Hour => new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0),
		Unit.Day => t.Date,
		Unit.Week => t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7)),
		Unit.Month => new DateTime(t.Year, t.Month, 1),
		Unit.Quarter => new DateTime(t.Year, (t.Month - 1) / 3 * 3 + 1, 1),
		_ => new DateTime(t.Year, 1, 1),
	};

	private static DateTime next(DateTime t, Unit unit) => unit switch {
		Unit.Hour => t.AddHours(1),
		Unit.Day => t.AddDays(1),
		Unit.Week => t.AddDays(7),
		Unit.Month => t.AddMonths(1),
		Unit.Quarter => t.AddMonths(3),
		_ => t.AddYears(1),
	};

	private static string label(DateTime t, Unit unit, bool isUpperBand) => unit switch {
		Unit.Hour => t.ToString("HH:mm", CultureInfo.CurrentCulture),
		Unit.Day when isUpperBand => t.ToString("ddd d MMM yyyy", CultureInfo.CurrentCulture),
		Unit.Day => t.Day.ToString(CultureInfo.CurrentCulture),
		Unit.Week => t.ToString("d MMM", CultureInfo.CurrentCulture),
		Unit.Month when isUpperBand => t.ToString("MMMM yyyy", CultureInfo.CurrentCulture),
		Unit.Month => t.ToString("MMM", CultureInfo.CurrentCulture),
		Unit.Quarter => "Q" + ((t.Month - 1) / 3 + 1),
		_ => t.Year.ToString(CultureInfo.CurrentCulture),
	};

	private static T freeze<T>(T f) where T : Freezable {
		f.Freeze();
		return f;
	}
}
