/*
 * Two mirror-image converters turn an optional F# string into Visibility by whether it has a
 * value. The string itself is never read.
 */
using System;
using System.Windows;
using Markup = Microsoft.FSharp.Core.FSharpValueOption<string>;

namespace Zenbera.Views {
    class ValueSomeVisibleValueNoneCollapsed : OneWayConv<Markup, Visibility> {
        protected override Visibility Convert(Markup input) 
            => input.IsValueSome ? Visibility.Visible : Visibility.Collapsed;
    }
    /// <summary>
    /// Gives the opposite of ValueSomeVisibleValueNoneCollapsed for every input, so ValueNone gives
    /// Visible.
    /// </summary>
    class ValueNoneVisibleValueSomeCollapsed : OneWayConv<Markup, Visibility> {
        protected override Visibility Convert(Markup input) 
            => !input.IsValueSome ? Visibility.Visible : Visibility.Collapsed;
    }

}
