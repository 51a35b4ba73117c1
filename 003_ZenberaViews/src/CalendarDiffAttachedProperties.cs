/*
 * Four attached properties turn a sequence of label or text-fragment records on a TextBlock into
 * that TextBlock's Inlines. Each class works the same way: the Set/Get pair stores the sequence on
 * the element, and the change callback clears the Inlines and rebuilds them from the new sequence,
 * one inline or small group per item. The shift-label and day-diff formatters mark added and
 * removed items with plus and minus circle icons from FontAwesome.WPF. The two timeline classes
 * style fragments only by colour, weight and size. Brushes come from BrushCache and are held in
 * static fields shared by every element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FontAwesome.WPF;

using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
/// Renders shift labels as a list in which added and removed entries each get a coloured circle
/// icon followed by coloured text.
/// </summary>
internal class CalendarDiffShiftLabelsFormatter {
    /// <summary>
    /// The default is null and the callback does not run for it, so an element shows its existing
    /// Inlines until a value is first set; WPF raises the callback only when the stored value
    /// changes, so changing the same collection in place does not redraw.
    /// </summary>
    public static readonly DependencyProperty shiftLabelsProperty = DependencyProperty.RegisterAttached("ShiftLabels", typeof(IEnumerable<CalendarDiffShiftLabel>), typeof(CalendarDiffShiftLabelsFormatter),new FrameworkPropertyMetadata(null,onShiftLabelsChanged));
    public static void SetShiftLabels(DependencyObject textBlock, IEnumerable<CalendarDiffShiftLabel> value)
    {
        textBlock.SetValue(shiftLabelsProperty, value);
    }
    public static IEnumerable<CalendarDiffShiftLabel> GetShiftLabels(DependencyObject textBlock)
    {
        return (IEnumerable<CalendarDiffShiftLabel>)textBlock.GetValue(shiftLabelsProperty);
    }

    private static void onShiftLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On anything other than a TextBlock the value is still stored, but nothing is drawn.
        if (d is not TextBlock textBlock) return;
        var inlines = textBlock.Inlines;
        // Clearing first means a null new value, or one of another type, leaves the TextBlock
        // empty rather than showing the old labels.
        inlines.Clear();
        if (e.NewValue is IEnumerable<CalendarDiffShiftLabel> shiftLabels) {
            var first = true;
            foreach (var shiftLabel in shiftLabels) {
                // The separator depends on the label being appended, not on the previous one: a
                // normal label is preceded by a comma and space, an added or removed one by a
                // single space. For A (normal), B (added), C (normal) the result is "A", space,
                // plus icon, "B", then ", C".
                if (!first) {
                    if (shiftLabel.labelType == CalendarDiffShiftLabelType.normal) {
                        inlines.Add(", ");
                    }
                    else {
                        inlines.Add(" ");
                    }
                }
                first = false;
                switch (shiftLabel.labelType) {
                    case CalendarDiffShiftLabelType.normal: {
                        inlines.Add(shiftLabel.label);
                        break;
                    }
                    case CalendarDiffShiftLabelType.added: {
                        inlines.Add(new FontAwesome.WPF.FontAwesome() { Icon = FontAwesomeIcon.PlusCircle, Foreground = additionBrush });
                        // A thin space (U+2009) keeps the icon close to its label without the
                        // width of a full space.
                        inlines.Add("\u2009");
                        inlines.Add(new Run() { Text = shiftLabel.label, Foreground = additionBrush });

                        break;
                    }
                    case CalendarDiffShiftLabelType.removed: {
                        inlines.Add(new FontAwesome.WPF.FontAwesome() { Icon = FontAwesomeIcon.MinusCircle,Foreground = removalBrush });
                        inlines.Add("\u2009");
                        inlines.Add(new Run() { Text = shiftLabel.label, Foreground = removalBrush });
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// These are looked up once, when the class is initialised, and shared by every TextBlock that
    /// uses this property.
    /// </summary>
    static private Brush additionBrush = BrushCache.GetSolidColorBrush(Colors.DarkGreen);
    static private Brush removalBrush = BrushCache.GetSolidColorBrush(Colors.DarkRed);
}

/// <summary>
/// Renders day-diff description fragments. Only an added or removed fragment whose text is exactly
/// "+" or "-" becomes an icon. Unlike the shift-label formatter, it sets no colour, so text keeps
/// the TextBlock's own foreground.
/// </summary>
internal class CalendarDayDiffDescriptionFormatter
{
    public static readonly DependencyProperty FragmentsProperty = DependencyProperty.RegisterAttached("Fragments", typeof(IEnumerable<TextFragment>), typeof(CalendarDayDiffDescriptionFormatter),new FrameworkPropertyMetadata(null,FragmentsPropertyChanged));

    public static void SetFragments(DependencyObject textBlock, IEnumerable<TextFragment> value)
    {
        textBlock.SetValue(FragmentsProperty, value);
    }

    public static IEnumerable<TextFragment> GetFragments(DependencyObject textBlock)
    {
        return (IEnumerable<TextFragment>)textBlock.GetValue(FragmentsProperty);
    }

    private static void FragmentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock) return;
        var inlines = textBlock.Inlines;
        inlines.Clear();
        if (e.NewValue is IEnumerable<TextFragment> text) {
            foreach (var fragment in text) {
                // Emphasis values without a case here, such as DeEmphasized or Emphasized, add nothing.
                switch (fragment.emphasis) {
                    case TextFragmentEmphasis.Plain : {
                        inlines.Add(fragment.text);
                        break;
                    }
                    case TextFragmentEmphasis.removed: {
                        // The match is exact, so a removed fragment such as "-x" or " - " is added
                        // as plain text instead of an icon.
                        if (fragment.text == "-") {
                            inlines.Add(new FontAwesome.WPF.FontAwesome(){ Icon = FontAwesomeIcon.MinusCircle});
                        }
                        else {
                            inlines.Add(fragment.text);
                        }

                        break;
                    }
                    case TextFragmentEmphasis.added: {
                        if (fragment.text == "+") {
                            inlines.Add(new FontAwesome.WPF.FontAwesome() { Icon = FontAwesomeIcon.PlusCircle });
                        }
                        else {
                            inlines.Add(fragment.text);
                        }
                        break;
                    }
                }
            }
        }
    }
}

/// <summary>
/// Styles fragments of a period title. Plain fragments are added as they are. De-emphasized ones
/// get a lighter grey at size 10. Emphasized ones get medium weight and a darker grey. Added and
/// removed fragments produce nothing.
/// </summary>
internal class TimelinePeriodTitleConverter
{
    public static readonly DependencyProperty FragmentsProperty = DependencyProperty.RegisterAttached("Fragments", typeof(IEnumerable<TextFragment>), typeof(TimelinePeriodTitleConverter),new FrameworkPropertyMetadata(null,FragmentsPropertyChanged));

    public static void SetFragments(DependencyObject textBlock, IEnumerable<TextFragment> value)
    {
        textBlock.SetValue(FragmentsProperty, value);
    }

    public static IEnumerable<TextFragment> GetFragments(DependencyObject textBlock)
    {
        return (IEnumerable<TextFragment>)textBlock.GetValue(FragmentsProperty);
    }

    private static void FragmentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock) return;
        var inlines = textBlock.Inlines;
        inlines.Clear();
        if (e.NewValue is IEnumerable<TextFragment> text) {
            foreach (var fragment in text) {
                switch (fragment.emphasis) {
                    case TextFragmentEmphasis.Plain: {
                        inlines.Add(fragment.text);
                        break;
                    }
                    case TextFragmentEmphasis.DeEmphasized: {
                        inlines.Add(new Run() { Text = fragment.text , Foreground = lightBrush, FontSize = 10});
                        break;
                    }
                    case TextFragmentEmphasis.Emphasized: {
                        inlines.Add(new Run() { Text = fragment.text, FontWeight = FontWeights.Medium, Foreground = highBrush});
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// These are opaque greys: 119 per channel for de-emphasized text and 68 for emphasized text,
    /// so emphasized runs are darker.
    /// </summary>
    static private Brush lightBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255,119,119,119));
    static private Brush highBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255,68,68,68));
}

/// <summary>
/// Renders the same way as TimelinePeriodTitleConverter, except that de-emphasized runs are size 11
/// and use a darker grey (85 rather than 119).
/// </summary>
internal class TimelineEventTitleNormalConverter
{
    public static readonly DependencyProperty FragmentsProperty = DependencyProperty.RegisterAttached("Fragments", typeof(IEnumerable<TextFragment>), typeof(TimelineEventTitleNormalConverter),new FrameworkPropertyMetadata(null,FragmentsPropertyChanged));

    public static void SetFragments(DependencyObject textBlock, IEnumerable<TextFragment> value)
    {
        textBlock.SetValue(FragmentsProperty, value);
    }

    public static IEnumerable<TextFragment> GetFragments(DependencyObject textBlock)
    {
        return (IEnumerable<TextFragment>)textBlock.GetValue(FragmentsProperty);
    }

    private static void FragmentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock) return;
        var inlines = textBlock.Inlines;
        inlines.Clear();
        if (e.NewValue is IEnumerable<TextFragment> text) {
            foreach (var fragment in text) {
                switch (fragment.emphasis) {
                    case TextFragmentEmphasis.Plain: {
                        inlines.Add(fragment.text);
                        break;
                    }
                    case TextFragmentEmphasis.DeEmphasized: {
                        inlines.Add(new Run() { Text = fragment.text , Foreground = lightBrush, FontSize = 11});
                        break;
                    }
                    case TextFragmentEmphasis.Emphasized: {
                        inlines.Add(new Run() { Text = fragment.text, FontWeight = FontWeights.Medium,Foreground = highBrush});
                        break;
                    }
                }
            }
        }
    }
    static private Brush lightBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255,85,85,85));
    static private Brush highBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255,68,68,68));
}
