/*
 * Hides a number when it equals its type's extreme MinValue or MaxValue and shows it otherwise.
 */
using System;
using System.Windows;

namespace Zenbera.Views {
    class MinOrMaxIntCollapsedElseVisibleConverter : OneWayConv<int, Visibility> {
        protected override Visibility Convert(int input) 
            => input == int.MinValue || input == int.MaxValue 
                ? Visibility.Collapsed
                : Visibility.Visible;
    }
    /// <summary>
    /// double.MinValue is the most negative finite double, not the smallest positive one. NaN and
    /// the infinities compare unequal to both limits, so they stay Visible.
    /// </summary>
    class MinOrMaxDoubleCollapsedElseVisibleConverter : OneWayConv<double, Visibility> {
        protected override Visibility Convert(double input) 
            => input == double.MinValue || input == double.MaxValue 
                ? Visibility.Collapsed
                : Visibility.Visible;
    }

}
