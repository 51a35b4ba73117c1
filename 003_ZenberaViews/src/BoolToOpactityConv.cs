/*
 * Two converters each map a bool to one of two configured doubles.
 */
namespace Zenbera.Views;
class BoolToOpacityConv : OneWayConv<bool, double> {
  /// <summary>
  /// An unset property stays at the double default of 0.
  /// </summary>
  public double True { get; set; }
  public double False { get; set; }

  protected override double Convert(bool input) => !input ? False : True;
}

class BoolToFontSizeConv : OneWayConv<bool, double> {
  public double True { get; set; }
  public double False { get; set; }

  protected override double Convert(bool input) => !input ? False : True;
}
