/*
 * Unwraps an optional F# string, giving its value for ValueSome and an empty string for ValueNone.
 */
using System;
using System.Windows;
using Markup = Microsoft.FSharp.Core.FSharpValueOption<string>;

namespace Zenbera.Views {
    class ValueOptionStringConverter : OneWayConv<Markup, string> {
        protected override string Convert(Markup input) 
            => input.IsValueSome ? input.Value : ""; 
    }

}
