/*
 * Provides span and array helpers in two groups. The first is binary searches over data ordered so
 * that a predicate changes value once. The second is element-wise and reducing operations that
 * process Vector<T>.Count elements per step and finish the leftover tail with a scalar loop.
 * IndexOfFirst is built on IndexOfFirstTrue. The pairwise methods take their element count from
 * the first span or array, so the other operands must be at least that long or indexing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Zenbera.Cs;

public static class DataProcessing
{
    /// <summary>
    /// Returns the first index where a false-then-true predicate is true, or -1. [lower, upper]
    /// always holds that index if it exists, and the final check handles the all-false and empty
    /// cases. Example with false, false, true, true: middle 1 is false so lower becomes 2; middle 2
    /// is true so upper becomes 2; the result is 2.
    /// </summary>
    public static int IndexOfFirstTrue<T>(Span<T> span, Predicate<T> increasingPredicate)
    {
        int lower = 0;
        int upper = span.Length - 1;
        while (lower < upper)
        {
            // The unsigned shift keeps the midpoint correct even if lower + upper overflows int.
            int middle = (lower + upper) >>> 1;
            if (increasingPredicate(span[middle]))
                upper = middle;
            else
                lower = middle + 1;
        }
        if (lower < span.Length && increasingPredicate(span[lower]))
            return lower;

        return -1;
    }

    /// <summary>
    /// Returns the last false index under the same false-then-true ordering, which is the index
    /// just before the first true, or -1 for all-true or empty input. Example with false, false,
    /// true: middle 1 is false so lower becomes 1; middle 2 is true so upper becomes 1; the result
    /// is 1.
    /// </summary>
    public static int IndexOfLastFalse<T>(Span<T> span, Predicate<T> increasingPredicate)
    {
        int lower = 0;
        int upper = span.Length - 1;
        while (lower < upper)
        {
            // The midpoint rounds up because the false branch sets lower = middle; rounding down
            // would loop forever when upper = lower + 1.
            int middle = lower + (upper - lower + 1) / 2;
            if (increasingPredicate(span[middle]))
                upper = middle - 1;
            else
                lower = middle;
        }

        if (lower < span.Length && !increasingPredicate(span[lower]))
            return lower;

        return -1;
    }

    /// <summary>
    /// Exact lookup in a span sorted by an increasing key. It takes the first element whose key is
    /// &gt;= value and accepts it only if the key equals value, so among duplicates the first one
    /// is returned.
    /// </summary>
    public static int IndexOfFirst<T, U>(Span<T> span, Func<T, U> increasingTransform, U value)
        where U : IComparable<U>
    {
        int index = IndexOfFirstTrue<T>(span, item => (increasingTransform(item).CompareTo(value) >= 0));
        if (index >= 0)
        {
            if (increasingTransform(span[index]).CompareTo(value) == 0)
                return index;
        }
        return -1;
    }

    /// <summary>
    /// Has the same contract as IndexOfFirstTrue. The lower == upper test makes an empty span,
    /// where upper is -1, return -1.
    /// </summary>
    public static int IndexOfBinarySearch<T>(Span<T> span, Predicate<T> cond)
    {
        int lower = 0;
        int upper = span.Length - 1;
        while (lower < upper)
        {
            int middle = (lower + upper) / 2;
            if (cond(span[middle]))
            {
                upper = middle;
            }
            else
            {
                lower = middle + 1;
            }
        }
        if (lower == upper && cond(span[lower]))
        {
            return lower;
        }
        return -1;
    }

    /// <summary>
    /// Mirror search for a true-then-false predicate, returning the last true index. The +1 rounds
    /// the midpoint up because the true branch keeps lower = middle. Example with true, true,
    /// false: middle 2 is false so upper becomes 1; middle 1 is true so lower becomes 1; the result
    /// is 1.
    /// </summary>
    public static int LastIndexOfBinarySearch<T>(Span<T> span, Predicate<T> cond)
    {
        int lower = 0;
        int upper = span.Length - 1;
        while (lower < upper)
        {
            int middle = (lower + upper) / 2 + 1;
            if (cond(span[middle]))
            {
                lower = middle;
            }
            else
            {
                upper = middle - 1;
            }
        }
        if (lower == upper && cond(span[lower]))
        {
            return lower;
        }
        return -1;
    }

    public static void FillIncreasing(int[] array, int startValue)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = startValue + i;
        }
    }

    /// <summary>
    /// ORs operand into accum in place. The loop bound stops before a partial vector, and the
    /// second loop handles the remaining elements one at a time.
    /// </summary>
    public static void Or(Span<byte> accum, ReadOnlySpan<byte> operand)
    {
        int count = Vector<byte>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<byte>(dst);
            var vb = new Vector<byte>(operand.Slice(index));
            var mul = Vector.BitwiseOr(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] |= operand[index];
        }
    }

    public static void Or(Span<int> accum, ReadOnlySpan<int> operand)
    {
        int count = Vector<int>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<int>(dst);
            var vb = new Vector<int>(operand.Slice(index));
            var mul = Vector.BitwiseOr(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] |= operand[index];
        }
    }

    public static void And(Span<byte> accum, ReadOnlySpan<byte> operand)
    {
        int count = Vector<byte>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<byte>(dst);
            var vb = new Vector<byte>(operand.Slice(index));
            var mul = Vector.BitwiseAnd(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] &= operand[index];
        }
    }

    /// <summary>
    /// Broadcasts value into every lane once and copies it out in whole-vector chunks. An array
    /// shorter than one vector is filled entirely by the scalar loop.
    /// </summary>
    public static void Fill(int[] array, int value)
    {
        int count = Vector<int>.Count;
        var valueVec = new Vector<int>(value);
        int index = 0;
        for (; index <= array.Length - count; index += count)
        {
            valueVec.CopyTo(array, index);
        }
        for (; index < array.Length; index++)
        {
            array[index] = value;
        }
    }

    public static void Fill(double[] array, double value)
    {
        int count = Vector<double>.Count;
        var valueVec = new Vector<double>(value);
        int index = 0;
        for (; index <= array.Length - count; index += count)
        {
            valueVec.CopyTo(array, index);
        }
        for (; index < array.Length; index++)
        {
            array[index] = value;
        }
    }

    /// <summary>
    /// Seeding with int.MinValue leaves real elements in charge of the result. The lanes are
    /// reduced afterwards, and then the tail is folded in. With 8 lanes and 10 elements, indices
    /// 0..7 go through the vector and indices 8..9 through the scalar loop.
    /// </summary>
    public static int Max(int[] array)
    {
        if (array.Length == 0)
        {
            throw new ArgumentException("cannot be empty", nameof(array));
        }
        int count = Vector<int>.Count;
        var maxVec = new Vector<int>(int.MinValue);
        int index = 0;
        for (; index <= array.Length - count; index += count)
        {
            Vector<int> v = new(array, index);
            maxVec = Vector.Max(maxVec, v);
        }

        int max = int.MinValue;
        for (int i = 0; i < count; i++)
        {
            max = Math.Max(max, maxVec[i]);
        }

        for (; index < array.Length; index++)
        {
            max = Math.Max(max, array[index]);
        }
        return max;
    }

    public static int Min(int[] array)
    {
        if (array.Length == 0)
        {
            throw new ArgumentException("cannot be empty", nameof(array));
        }
        int count = Vector<int>.Count;
        var minVec = new Vector<int>(int.MaxValue);
        int index = 0;
        for (; index <= array.Length - count; index += count)
        {
            Vector<int> v = new(array, index);
            minVec = Vector.Min(minVec, v);
        }

        int min = int.MaxValue;
        for (int i = 0; i < count; i++)
        {
            min = Math.Min(min, minVec[i]);
        }

        for (; index < array.Length; index++)
        {
            min = Math.Min(min, array[index]);
        }
        return min;
    }

    /// <summary>
    /// Returns the smallest element strictly greater than n. If no element qualifies, the result is
    /// int.MaxValue.
    /// </summary>
    public static int MinGreaterThan(int[] array, int n)
    {
        if (array.Length == 0)
        {
            throw new ArgumentException("cannot be empty", nameof(array));
        }
        int count = Vector<int>.Count;
        var minVec = new Vector<int>(int.MaxValue);
        var nVec = new Vector<int>(n);
        int index = 0;
        for (; index <= array.Length - count; index += count)
        {
            Vector<int> v = new(array, index);

            // Filter: only take values > n
            var mask = Vector.GreaterThan(v, nVec);
            // Lanes whose value is not above n keep their previous minimum. For example, with n=3
            // and lanes holding 2 and 5, the first lane stays int.MaxValue and the second becomes
            // 5.
            minVec = Vector.ConditionalSelect(mask, Vector.Min(minVec, v), minVec);
        }

        int min = int.MaxValue;
        for (int i = 0; i < count; i++)
        {
            min = Math.Min(min, minVec[i]);
        }

        for (; index < array.Length; index++)
        {
            min = array[index] > n ? Math.Min(min, array[index]) : min;
        }
        return min;
    }

    /// <summary>
    /// Writes min(arrayA[i], arrayB[i]) into output for every index of arrayA.
    /// </summary>
    public static void PairwiseMin(int[] arrayA, int[] arrayB, int[] output)
    {
        int n = Vector<int>.Count;
        int i = 0;

        for (; i <= arrayA.Length - n; i += n)
        {
            var a = new Vector<int>(arrayA, i);
            var b = new Vector<int>(arrayB, i);
            var result = Vector.Min(a, b);
            result.CopyTo(output, i);
        }

        // Scalar tail
        for (; i < arrayA.Length; i++)
        {
            output[i] = Math.Min(arrayA[i], arrayB[i]);
        }
    }

    /// <summary>
    /// Compares the broadcast needle against haystack for each position of output.
    /// </summary>
    public static void Find(Span<int> output, ReadOnlySpan<int> haystack, int needle)
    {
        int count = Vector<int>.Count;
        var needleVec = new Vector<int>(needle);
        int index = 0;
        for (; index <= output.Length - count; index += count)
        {
            var vb = new Vector<int>(haystack.Slice(index));
            var mul = Vector.Equals(needleVec, vb);
            mul.CopyTo(output.Slice(index));
        }
        for (; index < output.Length; index++)
        {
            output[index] = haystack[index] == needle ? 1 : 0;
        }
    }

    public static void Multiply(Span<int> accum, ReadOnlySpan<int> operand)
    {
        int count = Vector<int>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<int>(dst);
            var vb = new Vector<int>(operand.Slice(index));
            var mul = Vector.Multiply(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] *= operand[index];
        }
    }

    /// <summary>
    /// Span form of PairwiseMin that writes the minimum back into accum; PairwiseMax below uses the
    /// same structure with Max.
    /// </summary>
    public static void PairwiseMin(Span<int> accum, ReadOnlySpan<int> operand)
    {
        int count = Vector<int>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<int>(dst);
            var vb = new Vector<int>(operand.Slice(index));
            var mul = Vector.Min(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] = Math.Min(accum[index], operand[index]);
        }
    }

    public static void PairwiseMax(Span<int> accum, ReadOnlySpan<int> operand)
    {
        int count = Vector<int>.Count;
        int index = 0;
        for (; index <= accum.Length - count; index += count)
        {
            var dst = accum.Slice(index);
            var va = new Vector<int>(dst);
            var vb = new Vector<int>(operand.Slice(index));
            var mul = Vector.Max(va, vb);
            mul.CopyTo(dst);
        }
        for (; index < accum.Length; index++)
        {
            accum[index] = Math.Max(accum[index], operand[index]);
        }
    }
}
