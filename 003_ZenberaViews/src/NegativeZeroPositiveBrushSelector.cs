/*
 * Small converters for signed day counts pick a brush by sign, take the absolute value, or give
 * the minus sign alone.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views {
    class ZeroGrayNonzeroBlack : OneWayConv<double /* days */, Brush> {
        readonly Brush grayBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC));
        readonly Brush blackBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0, 0, 0));
        /// <summary>
        /// Negative zero compares equal to 0 and gets gray, while NaN gets black.
        /// </summary>
        protected override Brush Convert(double input) => input == 0 ? grayBrush : blackBrush;
    }
    class NegativeZeroPositiveBrushSelector : OneWayConv<double /* days */, Brush> {
        public Brush NegativeBrush { get; set; }
        public Brush ZeroBrush { get; set; }
        public Brush PositiveBrush { get; set; }
        /// <summary>
        /// NaN fails both tests and gets PositiveBrush, while -0.0 gets ZeroBrush. A brush property
        /// left unset returns null.
        /// </summary>
        protected override Brush Convert(double input) 
            => input < 0 ? NegativeBrush :
               input == 0 ? ZeroBrush : 
               PositiveBrush;
    }
    class AbsValue : OneWayConv<double, double> {
        protected override double Convert(double input) => Math.Abs(input);
    }
    class NegativeDashOtherwiseSpace : OneWayConv<double, string> {
        /// <summary>
        /// Only values strictly below zero give "-", so -0.0 and NaN give an empty string.
        /// </summary>
        protected override string Convert(double input) => input < 0 ? "-" : "";
    }
}
