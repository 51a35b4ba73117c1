/*
 * Picks one of four configured strings from the sign of a double or int input.
 */
namespace Zenbera.Views;
class SignToStringConv : OneWayConv<object, string> {
  public string PositiveString { get; set; }
  public string NegativeString { get; set; }
  public string ZeroString { get; set; }
  public string ElseString { get; set; }

  /// <summary>
  /// ElseString covers non-numeric input and also a double NaN, since NaN fails all three
  /// comparisons.
  /// </summary>
  protected override string Convert(object input) => input switch {
    double a => a > 0 ? PositiveString : a < 0 ? NegativeString : a == 0 ? ZeroString : ElseString,
    int a => a > 0 ? PositiveString : a < 0 ? NegativeString : a == 0 ? ZeroString : ElseString,
    _ => ElseString
  };
}
