/*
 * Snaps a point to the center of the pixel containing it by flooring each coordinate and adding
 * 0.5, so (3.7, -2.2) becomes (3.5, -2.5).
 */
using System;
using System.Windows;

namespace Zenbera.Views;

internal static class PointExtensions
{
   public static Point ToGdiAdjustedPoint(this Point p)
   {
      return new Point(Math.Floor(p.X) + 0.5, Math.Floor(p.Y) + 0.5);
   }
}
