/*
 * A base class for typed one-way converters, plus small converters whose outputs are settable
 * properties, so markup picks the strings or font weights.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenbera.Views
{
    internal abstract class OneWayConv<TIn, TOut> : IValueConverter
    {
        protected abstract TOut Convert(TIn input);
        /// <summary>
        /// The typed overload runs only when the value is a TIn; anything else, including null,
        /// gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TIn vm ? (object)Convert(vm) : null;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new InvalidOperationException($"a one-way converter is being used to convert back value {value} with param {parameter}");
    }

    internal class BoolToStringConv : OneWayConv<bool, string>
    {
        public string TrueString { get; set; }
        public string FalseString { get; set; }
        protected override string Convert(bool input) => input ? TrueString : FalseString;
    }
    internal class NullableStringConv : OneWayConv<string, string>
    {
        public string NullString { get; set; }
        protected override string Convert(string input) => input ?? NullString;
    }
    internal class ZeroNonzeroFontWeightConv : OneWayConv<object, FontWeight>
    {
        public FontWeight Zero { get; set; }
        public FontWeight Nonzero { get; set; }
        /// <summary>
        /// Only boxed double and int are tested: 0.0 or 0 gives Zero, 3 gives Nonzero, a long gives
        /// Normal; null never reaches here because OneWayConv returns null first.
        /// </summary>
        protected override FontWeight Convert(object input) => input is double d ? (d == 0 ? Zero : Nonzero) : input is int n ? n == 0 ? Zero : Nonzero : FontWeights.Normal;
    }
}
