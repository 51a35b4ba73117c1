/*
 * Builds the analysis target phrase from an optional F# string: ValueSome "X" gives "finish date
 * of X", and ValueNone gives "project finish date".
 */
using System;
using System.Windows;
using Markup = Microsoft.FSharp.Core.FSharpValueOption<string>;

namespace Zenbera.Views {
    class AnalysisTargetText : OneWayConv<Markup, string> {
        protected override string Convert(Markup input) 
            => input.IsValueSome ? $"finish date of {input.Value}" : "project finish date";
    }
}
