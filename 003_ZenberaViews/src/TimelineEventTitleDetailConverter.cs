/*
 * Fills an event body TextBlock with inlines built from emphasis-tagged fragments each time the
 * attached Fragments property gets a new value.
 */
using Zenbera.Shared;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenbera.Views;

/// <summary>
/// Generates inline text blocks for an event body.
/// </summary>
internal class TimelineEventTitleDetailConverter
{
    /// <summary>
    /// The default value is null, so a block that is never assigned keeps whatever inlines it
    /// already has. The callback runs only when a value is set.
    /// </summary>
    public static readonly DependencyProperty FragmentsProperty =
        DependencyProperty.RegisterAttached("Fragments", typeof(IEnumerable<TextFragment>), typeof(TimelineEventTitleDetailConverter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(FragmentsPropertyChanged)));

    // We can use the same brush all the time
    static Brush lightBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 80, 80, 80));

    public static void SetFragments(DependencyObject textBlock, IEnumerable<TextFragment> value) => textBlock.SetValue(FragmentsProperty, value);
    public static IEnumerable<TextFragment> GetFragments(DependencyObject textBlock) => (IEnumerable<TextFragment>)textBlock.GetValue(FragmentsProperty);

    private static void FragmentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // We should only ever receive these. It's a custom attached property for exactly this purpose.
        if (d is not TextBlock t) { return; }

        var il = t.Inlines;
        il.Clear();

        // The fragments are enumerated once per change, so a lazily evaluated sequence is consumed
        // here.
        if (e.NewValue is IEnumerable<TextFragment> fragments)
        {
            // Create all the runs
            foreach (var f in fragments)
            {
                switch (f.emphasis)
                {
                    case TextFragmentEmphasis.Plain:
                        // Plain fragments take their font, size and color from the TextBlock
                        // itself.
                        il.Add(f.text);
                        break;

                    case TextFragmentEmphasis.DeEmphasized:
                        // For example, if the block uses size 14, de-emphasized text drops to 12
                        // in the dark gray brush while plain text stays at 14.
                        il.Add(new Run()
                        {
                            Text = f.text,
                            Foreground = lightBrush,
                            FontSize = 12,
                        });
                        break;

                    case TextFragmentEmphasis.Emphasized:
                        // No Foreground is set, so emphasized text keeps the block's color and
                        // differs only by its Medium weight.
                        il.Add(new Run()
                        {
                            Text = f.text,
                            FontWeight = FontWeights.Medium,
                        });
                        break;
                }
            }
        }
    }
}
