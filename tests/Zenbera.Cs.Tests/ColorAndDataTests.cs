/*
 * Checks the conversion from hue, saturation and value to byte RGB triples, along with the
 * binary-search, vectorised array and fill helpers. Each result is compared with hand-worked
 * numbers or with a LINQ reference computed over the same inputs. Every test builds its own
 * arrays, so the tests share no state.
 */
using System;
using System.Linq;
using System.Numerics;
using Xunit;
using Zenbera.Cs;

namespace Zenbera.Cs.Tests;

public class ColorHelpersTests
{
    [Fact]
    public void HsvToRgbConvertsEachSector()
    {
        // Hue 90 lies halfway between red at 0 and green at 120, so green is full and red is half
        // of 255; the expected 127 shows that 127.5 is rounded down.
        Assert.Equal((127, 255, 0), ColorHelpers.HsvToRgb(90, 1, 1));
        Assert.Equal((255, 0, 0), ColorHelpers.HsvToRgb(0, 1, 1));
        Assert.Equal((0, 0, 255), ColorHelpers.HsvToRgb(240, 1, 1));
    }

    [Fact]
    public void HueWrapsGreyAndBlackAndClamp()
    {
        // Hue wraps in both directions: -30 plus 360 is 330, and 725 minus 720 is 5.
        Assert.Equal(ColorHelpers.HsvToRgb(330, 1, 1), ColorHelpers.HsvToRgb(-30, 1, 1));
        Assert.Equal(ColorHelpers.HsvToRgb(5, 1, 1), ColorHelpers.HsvToRgb(725, 1, 1));
        Assert.Equal((127, 127, 127), ColorHelpers.HsvToRgb(200, 0, 0.5));
        Assert.Equal((0, 0, 0), ColorHelpers.HsvToRgb(200, 1, 0));
        // A value of 2 is outside the 0 to 1 range and must still give 255 rather than overflow a
        // byte.
        Assert.Equal((255, 255, 255), ColorHelpers.HsvToRgb(0, 0, 2));
    }
}

public class DataProcessingTests
{
    [Fact]
    public void BinarySearchesFindTheBoundary()
    {
        // The array is sorted and holds a duplicate 3; each predicate below turns from false to
        // true exactly once along it.
        int[] a = { 1, 3, 3, 5, 8, 13 };
        // x >= 4 first holds at 5, which is index 3, so the last false element is the second 3 at
        // index 2.
        Assert.Equal(3, DataProcessing.IndexOfFirstTrue<int>(a, x => x >= 4));
        Assert.Equal(2, DataProcessing.IndexOfLastFalse<int>(a, x => x >= 4));
        Assert.Equal(1, DataProcessing.IndexOfFirst<int, int>(a, x => x, 3));
        Assert.Equal(-1, DataProcessing.IndexOfFirst<int, int>(a, x => x, 4));
        Assert.Equal(4, DataProcessing.IndexOfBinarySearch<int>(a, x => x > 5));
        Assert.Equal(3, DataProcessing.LastIndexOfBinarySearch<int>(a, x => x <= 5));
    }

    [Fact]
    public void BinarySearchesReturnMinusOneWhenNothingMatchesOrEmpty()
    {
        int[] a = { 1, 2, 3 };
        Assert.Equal(-1, DataProcessing.IndexOfFirstTrue<int>(a, x => x > 9));
        Assert.Equal(-1, DataProcessing.IndexOfLastFalse<int>(a, x => x > 0));
        Assert.Equal(-1, DataProcessing.IndexOfBinarySearch<int>(Span<int>.Empty, x => true));
        Assert.Equal(-1, DataProcessing.LastIndexOfBinarySearch<int>(a, x => x > 9));
        Assert.Equal(-1, DataProcessing.IndexOfFirstTrue<int>(Span<int>.Empty, x => true));
    }

    [Fact]
    public void VectorOperationsCoverChunksAndScalarTail()
    {
        // Two full vector chunks plus 3 leftover elements, so both the vector loop and the scalar
        // tail run whatever the hardware vector width.
        int n = 2 * Vector<int>.Count + 3;
        var a = Enumerable.Range(0, n).ToArray();
        var b = Enumerable.Range(0, n).Select(i => n - i).ToArray();

        var min = new int[n];
        DataProcessing.PairwiseMin(a, b, min);
        Assert.Equal(a.Zip(b, Math.Min), min);

        // These operations overwrite their first argument, so each one starts from a fresh clone
        // of a.
        var acc = (int[])a.Clone();
        DataProcessing.PairwiseMax(acc, b);
        Assert.Equal(a.Zip(b, Math.Max), acc);
        acc = (int[])a.Clone();
        DataProcessing.Multiply(acc, b);
        Assert.Equal(a.Zip(b, (x, y) => x * y), acc);
        acc = (int[])a.Clone();
        DataProcessing.Or(acc, b);
        Assert.Equal(a.Zip(b, (x, y) => x | y), acc);

        var bytesA = Enumerable.Range(0, 2 * Vector<byte>.Count + 5).Select(i => (byte)i).ToArray();
        var bytesB = bytesA.Select(x => (byte)(x * 7)).ToArray();
        var or = (byte[])bytesA.Clone();
        DataProcessing.Or(or, bytesB);
        Assert.Equal(bytesA.Zip(bytesB, (x, y) => (byte)(x | y)), or);
        var and = (byte[])bytesA.Clone();
        DataProcessing.And(and, bytesB);
        Assert.Equal(bytesA.Zip(bytesB, (x, y) => (byte)(x & y)), and);

        Assert.Equal(n, DataProcessing.Max(b));
        Assert.Equal(0, DataProcessing.Min(a));
        Assert.Equal(n - 1, DataProcessing.MinGreaterThan(a, n - 2));
        // No element of a exceeds n, and int.MaxValue is the value expected when nothing
        // qualifies.
        Assert.Equal(int.MaxValue, DataProcessing.MinGreaterThan(a, n));

        var found = new int[n];
        DataProcessing.Find(found, a, n - 1);
        // Only the position holding n - 1 should be marked non-zero; the marked value itself is
        // not checked.
        Assert.Equal(new[] { n - 1 }, Enumerable.Range(0, n).Where(i => found[i] != 0));

        var filled = new int[n];
        DataProcessing.Fill(filled, 4);
        Assert.All(filled, x => Assert.Equal(4, x));
        var doubles = new double[n];
        DataProcessing.Fill(doubles, 1.5);
        Assert.All(doubles, x => Assert.Equal(1.5, x));
        DataProcessing.FillIncreasing(filled, 10);
        Assert.Equal(Enumerable.Range(10, n), filled);
    }

    [Fact]
    public void MaxMinAndMinGreaterThanRejectEmptyArrays()
    {
        Assert.Throws<ArgumentException>(() => DataProcessing.Max(new int[0]));
        Assert.Throws<ArgumentException>(() => DataProcessing.Min(new int[0]));
        Assert.Throws<ArgumentException>(() => DataProcessing.MinGreaterThan(new int[0], 1));
        // A single negative element must come back unchanged, which a running maximum seeded with
        // 0 would not give.
        Assert.Equal(-7, DataProcessing.Max(new[] { -7 }));
    }
}
