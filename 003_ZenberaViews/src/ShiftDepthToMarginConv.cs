/*
 * Maps a depth to a left margin: 120 for depth 5, 100 for any other.
 */
namespace Zenbera.Views;
class ShiftDepthToMarginConv : OneWayConv<int, System.Windows.Thickness> {
  /// <summary>
  /// Every result carries a bottom margin of 1.
  /// </summary>
  protected override System.Windows.Thickness Convert(int input) => input switch {
    5 => new System.Windows.Thickness(120, 0, 0, 1),
    _ => new System.Windows.Thickness(100, 0, 0, 1)
  };
}
