/*
 * Keeps a numeric Value dependency property, a slider and a text box in step, clamping every
 * change to the range 0 to MaxValue. A change from any one of the three is pushed to the other two
 * through the update...WithoutCallback helpers. Each helper lowers a per-target flag while it
 * writes, so the write does not re-enter that target's handler and echo back. Values set from
 * outside and MaxValue changes re-clamp and redraw the UI. Slider moves and typed text write Value
 * directly, and leaving the text box corrects empty or too-large text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Zenbera.Views
{
    public partial class DurationPicker : UserControl
    {
        /// <summary>
        /// Each flag stays true except while the matching helper writes to its target; a handler
        /// that sees false skips its work.
        /// </summary>
        private bool callbackOnSliderChange = true;
        private bool callbackOnValueChange = true;
        private bool callbackOnTextBoxChange = true;

        public DurationPicker()
        {
            InitializeComponent();
            // Snapping to ticks one apart makes the slider move in whole steps from 0; Maximum is
            // taken from MaxValue whenever the UI is refreshed.
            Slider.Minimum = 0;
            Slider.IsSnapToTickEnabled = true;
            Slider.TickFrequency = 1;
        }

        public static readonly DependencyProperty maxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(DurationPicker), new FrameworkPropertyMetadata(0.0, onMaxValueChanged));
        public double MaxValue
        {
            get { return (double)GetValue(maxValueProperty); }
            set { SetValue(maxValueProperty, value); }
        }

        private static void onMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((DurationPicker)sender).onMaxValueChanged();
        }

        public static readonly DependencyProperty stepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(DurationPicker), new FrameworkPropertyMetadata(0.0, onStepChanged));
        public double Step
        {
            get { return (double)GetValue(stepProperty); }
            set { SetValue(stepProperty, value); }
        }

        private static void onStepChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty unitsLabelProperty =
            DependencyProperty.Register("UnitsLabel", typeof(string), typeof(DurationPicker), new FrameworkPropertyMetadata("", onUnitsLabelChanged));
        public string UnitsLabel
        {
            get { return (string)GetValue(unitsLabelProperty); }
            set { SetValue(unitsLabelProperty, value); }
        }

        private static void onUnitsLabelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((DurationPicker)sender).onUnitsLabelChanged();
        }

        public static readonly DependencyProperty valueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(DurationPicker), new FrameworkPropertyMetadata(0.0, onValueChanged));
        public double Value
        {
            get { return (double)GetValue(valueProperty); }
            set { SetValue(valueProperty, value); }
        }

        private static void onValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((DurationPicker)sender).onValueChanged();
        }

        /// <summary>
        /// The property-changed callback runs synchronously inside SetValue, so resetting the flag
        /// right after the assignment suppresses only this one write.
        /// </summary>
        private void updateValuePropertyWithoutCallback(double value)
        {
            callbackOnValueChange = false;
            Value = value;
            callbackOnValueChange = true;
        }

        private void updateTextBoxWithoutCallback(double value)
        {
            callbackOnTextBoxChange = false;
            TextBox.Text = value.ToString();
            callbackOnTextBoxChange = true;
        }

        /// <summary>
        /// Maximum is set before Value so the new value is not coerced against the old maximum; any
        /// ValueChanged raised by lowering Maximum is suppressed as well.
        /// </summary>
        private void updateSliderWithoutCallback(double maxValue, double value)
        {
            callbackOnSliderChange = false;
            Slider.Maximum = maxValue;
            Slider.Value = value;
            callbackOnSliderChange = true;
        }

        private void updateUIWithoutCallbacks(double maxValue, double value)
        {
            updateSliderWithoutCallback(maxValue, value);
            updateTextBoxWithoutCallback(value);
        }

        private void onMaxValueChanged()
        {
            // With Value 12 and a new MaxValue of 10, the adjusted value is 10, the UI shows 10,
            // and Value is rewritten only because clamping changed it.
            double adjustedValue = Math.Min(Math.Max(Value, 0), MaxValue);
            updateUIWithoutCallbacks(MaxValue, adjustedValue);
            if (adjustedValue != Value)
                updateValuePropertyWithoutCallback(adjustedValue);
        }

        private void onUnitsLabelChanged()
        {
            TextBlock.Text = UnitsLabel;
        }

        private void onValueChanged()
        {
            // Writes made by this control lower the flag, so only values set from outside, through
            // bindings or code, are clamped and shown here; with the default MaxValue of 0 every
            // value clamps to 0.
            if (callbackOnValueChange)
            {
                double adjustedValue = Math.Min(Math.Max(Value, 0), MaxValue);
                updateUIWithoutCallbacks(MaxValue, adjustedValue);
                if (Value != adjustedValue)
                    updateValuePropertyWithoutCallback(adjustedValue);
            }
        }

        private void onValueSubjectPulse()
        {
            // The slider already snaps to whole numbers within its range, so its value is copied
            // to the text box and Value without further clamping.
            double value = Slider.Value;
            updateTextBoxWithoutCallback(value);
            updateValuePropertyWithoutCallback(value);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only user moves reach this branch, because programmatic slider updates lower
            // callbackOnSliderChange.
            if (callbackOnSliderChange)
            {
                updateTextBoxWithoutCallback(Slider.Value);
                onValueSubjectPulse();
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true rejects the typed characters; the decision parses the
            // current text with the new characters appended.
            e.Handled = !double.TryParse(TextBox.Text + e.Text, out double value) && value >= 0;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse, such as an empty box, leaves the slider and Value
            // unchanged. Typing 25 with MaxValue 20 moves the slider and Value to 20, while the
            // box keeps showing 25 until focus is lost.
            if (callbackOnTextBoxChange && double.TryParse(TextBox.Text, out double value))
            {
                double adjustedValue = Math.Min(Math.Max(value, 0), MaxValue);
                updateSliderWithoutCallback(MaxValue, adjustedValue);
                updateValuePropertyWithoutCallback(adjustedValue);
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box resets the slider, text and Value to 0, and a number above MaxValue is
            // replaced by MaxValue, so the text matches the clamped value once editing ends.
            if (TextBox.Text == "")
            {
                updateUIWithoutCallbacks(MaxValue, 0);
                updateValuePropertyWithoutCallback(0);
            }
            else if (double.TryParse(TextBox.Text, out double value) && value > MaxValue)
            {
                updateUIWithoutCallbacks(MaxValue, MaxValue);
                updateValuePropertyWithoutCallback(MaxValue);
            }
        }
    }
}
