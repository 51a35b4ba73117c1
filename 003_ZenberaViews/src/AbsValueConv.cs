/*
 * Gives the absolute value of a double or int, and null for anything else.
 */
using System;

namespace Zenbera.Views;
class AbsValueConv : OneWayConv<object, object> {
  protected override object Convert(object input) => input switch {
    double n => Math.Abs(n),
    int n => Math.Abs(n),
    _ => null,
  };
}
