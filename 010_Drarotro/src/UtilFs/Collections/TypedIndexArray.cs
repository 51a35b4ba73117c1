using System;
using System.Collections;
using System.Collections.Generic;

namespace UtilFs.Collections
{
    /// <summary>
    /// An array indexed by ids of one kind (activity ids, relationship ids, ...); callers index
    /// the wrapped array directly through rawArrayUnsafe.
    /// </summary>
    public readonly struct TypedIndexArray<T> : IEnumerable<T>
    {
        public readonly T[] rawArrayUnsafe;

        public TypedIndexArray(T[] rawArrayUnsafe)
        {
            this.rawArrayUnsafe = rawArrayUnsafe;
        }

        public static TypedIndexArray<T> Empty => new TypedIndexArray<T>(Array.Empty<T>());

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)rawArrayUnsafe).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => rawArrayUnsafe.GetEnumerator();
    }
}
