/*
 * Takes the smallest or largest of three to eight doubles by nesting Math.Min and Math.Max in
 * pairs, with the wider helpers built on the narrower ones (Min6 is two Min3 calls, Max8 two Max4
 * calls), so a NaN anywhere makes the result NaN. memcpy passes count as both the destination
 * capacity and the byte count to Buffer.MemoryCopy.
 */
using System;

namespace Zenbera.Views;

public static class MathHelpers
{
    public static double Min3(double a, double b, double c) => Math.Min(a, Math.Min(b, c));

    public static double Min6(double a, double b, double c, double d, double e, double f) => Math.Min(Min3(a, b, c), Min3(d, e, f));

    public static double Min8(double a, double b, double c, double d, double e, double f, double g, double h) => Math.Min(Min6(a, b, c, d, e, f), Math.Min(g, h));

    public static double Max4(double a, double b, double c, double d) => Math.Max(Math.Max(a, b), Math.Max(c, d));

    public static double Max6(double a, double b, double c, double d, double e, double f) => Math.Max(Max4(a, b, c, d), Math.Max(e, f));

    public static double Max8(double a, double b, double c, double d, double e, double f, double g, double h) => Math.Max(Max4(a, b, c, d), Max4(e, f, g, h));
}

public static unsafe class NativeMethods
{
    /// <summary>
    /// Copies count bytes from src to dst; the two blocks must not overlap.
    /// </summary>
    public static void memcpy(byte* dst, byte* src, int count) => Buffer.MemoryCopy(src, dst, count, count);
}
