/*
 * Builds, once in the static constructor, two SIMD lane tables: one vector whose lanes hold 0, 1,
 * 2 and so on, and one holding their negations, each kept alongside a same-sized scratch array.
 */
using System.Numerics;

namespace App.Calendars.Simd
{
    internal static class VectorTables
    {
        internal static readonly Vector<int> IndexVector;

        internal static readonly int[] IndexScratch;

        internal static readonly Vector<int> NegatedIndexVector;

        internal static readonly int[] NegatedScratch;

        internal static int Counter;

        static VectorTables()
        {
            // Length follows Vector<int>.Count, which differs by hardware, so each array fills
            // exactly one vector.
            IndexScratch = new int[Vector<int>.Count];
            for (int i = 0; i < IndexScratch.Length; i++)
            {
                IndexScratch[i] = i;
            }
            IndexVector = new Vector<int>(IndexScratch);

            NegatedScratch = new int[Vector<int>.Count];
            for (int i = 0; i < NegatedScratch.Length; i++)
            {
                NegatedScratch[i] = -i;
            }
            NegatedIndexVector = new Vector<int>(NegatedScratch);
        }
    }
}
