/*
 * Draws one horizontal arrow for a DetailArrowInfo, centred in the control, with its colour and
 * direction chosen from the arrow's impact type. OnRender reads Data and HoverArrowId, computes
 * the line's span from widthFraction, and draws up to four layers in this order: a hover
 * highlight, a base line, a coloured portion sized by impactFraction, and a glyph at one end.
 * Excluded arrows take a separate dotted-gray path that returns early. Invalidated arrows are
 * drawn at half opacity through a push and pop that wrap the remaining drawing.
 */
using Zenbera.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenbera.Views
{
    /// <summary>
    /// Renders directly in OnRender with no child elements, so every visual change depends on the
    /// two render-affecting properties below.
    /// </summary>
    class ArrowDetailControl : FrameworkElement
    {
        /// <summary>
        /// Each brush matches the colour of the pen of the same name, so a glyph has the same
        /// colour as its line.
        /// </summary>
        readonly Brush redBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(255, 80, 80));
        readonly Brush yellowBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(218, 165, 32));
        readonly Brush blueBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(81, 186, 237));
        readonly Brush purpleBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(147, 112, 219));
        readonly Brush grayBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(176, 176, 176));
        readonly Brush highlightBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(248, 236, 190));

        readonly Pen redPen = PenCache.GetPen(Color.FromRgb(255, 80, 80), 2);
        readonly Pen yellowPen = PenCache.GetPen(Color.FromRgb(218, 165, 32), 2);
        readonly Pen bluePen = PenCache.GetPen(Color.FromRgb(81, 186, 237), 2);
        readonly Pen purplePen = PenCache.GetPen(Color.FromRgb(147, 112, 219), 2);
        /// <summary>
        /// Thicker than the other pens so that, drawn first, it shows as a band around the arrow
        /// line.
        /// </summary>
        readonly Pen highlightPen = PenCache.GetPen(Color.FromRgb(248, 236, 190), 6);
        readonly Pen grayPen = PenCache.GetPen(Color.FromRgb(176, 176, 176), 2);
        /// <summary>
        /// Shows the part of the span that impactFraction does not cover.
        /// </summary>
        readonly Pen backgroundGrayPen = PenCache.GetPen(Color.FromRgb(221, 221, 221), 2);
        readonly Pen dottedGrayPen = PenCache.GetPen(Color.FromRgb(176, 176, 176), thickness: 2, dashStyle: DashStyles.Dash);

        readonly Typeface arrowTypeface = TypefaceCache.GetTypeface("SansSerif", FontStyles.Normal, FontWeights.Normal);

        /// <summary>
        /// AffectsRender makes any new Data value redraw the control; a null value draws nothing.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
                                                             "Data",
                                                             typeof(DetailArrowInfo),
                                                             typeof(ArrowDetailControl),
                                                             new FrameworkPropertyMetadata(null,
                                                                                           FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// A null value matches no arrow, because comparing an int with a null int? gives false.
        /// </summary>
        public static readonly DependencyProperty hoverArrowIdProperty = DependencyProperty.Register(
                                                             "HoverArrowId",
                                                             typeof(int?),
                                                             typeof(ArrowDetailControl),
                                                             new FrameworkPropertyMetadata(null,
                                                                                           FrameworkPropertyMetadataOptions.AffectsRender));

        public DetailArrowInfo Data
        {
            get { return (DetailArrowInfo)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public int? HoverArrowId
        {
            get { return (int?)GetValue(hoverArrowIdProperty); }
            set { SetValue(hoverArrowIdProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);



            DetailArrowInfo arrow = this.Data;
            if (arrow is null)
            {
                return;
            }

            // Delay types get a head at the right end (x2); every other type, including unlisted
            // ones, gets a tail glyph at the left end (x1).
            bool showReverseArrow = arrow.impactType == ArrowImpactType.DelayPossiblyImpactful
                                 || arrow.impactType == ArrowImpactType.DelayImpactful
                                 || arrow.impactType == ArrowImpactType.DelayBfImpactful
                                 || arrow.impactType == ArrowImpactType.DelayNonImpactful;

            // Any type not listed falls back to the shared gray brush with the gray pen.
            var penAndBrush = arrow.impactType switch
            {
                ArrowImpactType.DelayPossiblyImpactful => (grayBrush, grayPen),
                ArrowImpactType.DelayImpactful => (redBrush, redPen),
                ArrowImpactType.DelayBfImpactful => (yellowBrush, yellowPen),
                ArrowImpactType.DelayNonImpactful => (grayBrush, grayPen),
                ArrowImpactType.RecoveryPossiblyImpactful => (grayBrush, grayPen),
                ArrowImpactType.RecoveryImpactful => (blueBrush, bluePen),
                ArrowImpactType.RecoveryBfImpactful => (purpleBrush, purplePen),
                ArrowImpactType.RecoveryNonImpactful => (grayBrush, grayPen),
                _ => (Brushes.Gray, grayPen)
            };

            Brush brush = penAndBrush.Item1;
            Pen pen = penAndBrush.Item2;



            // Stays zero, so arrowY equals the rounded vertical midpoint.
            var height = 0;

            var x = 0d;
            // Worked example: ActualWidth 200 and widthFraction 0.5 give width 100, so x1 = 50 and
            // x2 = 150. Math.Max turns a negative fraction into a zero-length line.
            var width = Math.Max(0, (this.ActualWidth - x) * arrow.widthFraction);
            var xCenter = 0.5 * ActualWidth;
            var x1 = xCenter - 0.5 * width;
            var x2 = xCenter + 0.5 * width;
            // Rounding puts the line on a whole pixel row.
            var y = Math.Round(0.5 * ActualHeight);

            var arrowY = y + height;

            // Drawn before the arrow so the arrow paints over it; the band reaches one pixel past
            // each end.
            if (arrow.arrowId == this.HoverArrowId)
            {
                dc.DrawLine(highlightPen, new Point(x1 - 1, arrowY), new Point(x2 + 1, arrowY));
            }

            // Returns before the opacity push, so this path needs no Pop.
            if (arrow.isExcluded)
            {
                dc.DrawLine(dottedGrayPen, new Point(x1, arrowY), new Point(x2, arrowY));
                if (showReverseArrow)
                {
                    // The offsets place the 15-size glyph over the right end of the line.
                    var arrowHead = FormattedTextCache.GetFormattedText("⮞", arrowTypeface, 15, grayBrush);
                    dc.DrawText(arrowHead, new Point(x2 - 9, arrowY - 8.5));
                }
                else
                {
                    FormattedText arrowTail = FormattedTextCache.GetFormattedText("⮜",
                                                                arrowTypeface,
                                                                15,
                                                                grayBrush);
                    dc.DrawText(arrowTail, new Point(x1 - 2, arrowY - 8.5));
                }
                return;
            }

            if (arrow.isInvalidated)
            {
                // Must be matched by the Pop at the end, so no return may be added between them.
                dc.PushOpacity(0.5);
            }

            //if arrow is larger than 99%, line only; will not have change color
            if (arrow.impactFraction > 0.99)
            {
                // Above 0.99 the whole span gets the impact colour, with no gray base line.
                dc.DrawLine(pen, new Point(x1, arrowY), new Point(x2, arrowY));
            }
            else
            {
                // The coloured part is anchored at the right end. With width 100, x2 = 150 and
                // impactFraction 0.3, the colour runs from 120 to 150 over a gray line from 50 to
                // 150.
                var colorLineWidth = width * arrow.impactFraction;
                var colorLineStart = x2 - colorLineWidth;
                dc.DrawLine(backgroundGrayPen, new Point(x1, arrowY), new Point(x2, arrowY));
                dc.DrawLine(pen, new Point(colorLineStart, arrowY), new Point(x2, arrowY));
            }

            if (showReverseArrow)
            {
                var arrowHead = FormattedTextCache.GetFormattedText("⮞",
                                                                    arrowTypeface,
                                                                    15,
                                                                    brush);
                dc.DrawText(arrowHead, new Point(x2 - 9, arrowY - 8.5));
            }
            else
            {
                FormattedText arrowTail = FormattedTextCache.GetFormattedText("⮜",
                                                                arrowTypeface,
                                                                15,
                                                                brush);
                // The glyph uses the impact brush, so it matches the colour of its line.
                dc.DrawText(arrowTail, new Point(x1 - 2, arrowY - 8.5));
            }

            if (arrow.isInvalidated)
            {
                // Undoes the half opacity pushed for invalidated arrows.
                dc.Pop();
            }
        }
    }
}
