/*
 * Converts a hue/saturation/value colour to an 8-bit-per-channel RGB triple using plain
 * arithmetic. HsvToRgb wraps the hue into [0, 360) and picks a 60-degree sector. It derives the
 * three channels from value and saturation, and Clamp pins each scaled channel to 0..255.
 */
using System;

namespace Zenbera.Cs;

/// <summary>
/// Lightweight, dependency-free colour utilities for consumers that don't
/// want to pull in System.Drawing (which doesn't work well in headless hosting
/// environments).
/// </summary>
public static class ColorHelpers
{
    /// <summary>
    /// Convert HSV to RGB (0-255 each).
    /// </summary>
    /// <param name="h">hue 0-360</param>
    /// <param name="S">saturation 0-1</param>
    /// <param name="V">value/brightness 0-1</param>
    /// <returns>RGB colour</returns>
    public static (int Red, int Green, int Blue) HsvToRgb(double h, double S, double V)
    {
        // Normalize hue to 0-360 range
        double hue = h;
        // Repeated adding or subtracting wraps any finite hue into [0, 360), so -30 becomes 330
        // and 725 becomes 5.
        while (hue < 0)
            hue += 360;
        while (hue >= 360)
            hue -= 360;

        double r,
            g,
            b;

        // A value of zero or below gives black whatever the hue; a saturation of zero or below
        // gives a grey of brightness V.
        if (V <= 0)
        {
            r = g = b = 0;
        }
        else if (S <= 0)
        {
            r = g = b = V;
        }
        else
        {
            // hf selects the sector i and f is the position inside it. Example with h=90, S=1,
            // V=1: hf=1.5, i=1, f=0.5, pv=0, qv=0.5 and tv=0.5, so case 1 yields (127, 255, 0).
            double hf = hue / 60.0;
            int i = (int)Math.Floor(hf);
            double f = hf - i;

            double pv = V * (1 - S);
            double qv = V * (1 - S * f);
            double tv = V * (1 - S * (1 - f));

            switch (i)
            {
                case 0:
                    r = V;
                    g = tv;
                    b = pv;
                    break;
                case 1:
                    r = qv;
                    g = V;
                    b = pv;
                    break;
                case 2:
                    r = pv;
                    g = V;
                    b = tv;
                    break;
                case 3:
                    r = pv;
                    g = qv;
                    b = V;
                    break;
                case 4:
                    r = tv;
                    g = pv;
                    b = V;
                    break;
                case 5:
                    r = V;
                    g = pv;
                    b = qv;
                    break;
                case 6:
                    r = V;
                    g = tv;
                    b = pv;
                    break;
                case -1:
                    r = V;
                    g = pv;
                    b = qv;
                    break;
                default:
                    r = g = b = V;
                    break;
            }
        }

        // The int cast truncates rather than rounds, so 0.5 * 255 = 127.5 becomes 127. Clamp
        // covers V or S given outside 0..1.
        return (
            Red: Clamp((int)(r * 255.0)),
            Green: Clamp((int)(g * 255.0)),
            Blue: Clamp((int)(b * 255.0))
        );
    }

    private static int Clamp(int i)
    {
        if (i < 0)
            return 0;
        if (i > 255)
            return 255;
        return i;
    }
}
