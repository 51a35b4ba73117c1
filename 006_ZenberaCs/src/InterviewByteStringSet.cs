/*
 * Interns byte strings as dense integer indices. All stored bytes live in one growable buffer, and
 * the dictionary keys are offset/length references into that buffer. The class is its own equality
 * comparer, so keys are hashed and compared by the bytes they point at. GetOrAdd copies a
 * candidate to the free end of the buffer before the lookup and only keeps it if the string is
 * new.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zenbera.Cs;

/// <summary>
/// An offset and length into the owning set's buffer, so a ref is only meaningful within that one
/// set.
/// </summary>
internal readonly record struct ByteStringRef(int bufferOffset, short length);

// This is not thread safe. No concurrent reads or writes are allowed.
public class InterviewByteStringSet : System.Collections.Generic.IEqualityComparer<ByteStringRef>
{
    private readonly int id;
    private readonly Dictionary<ByteStringRef, int> indices;
    private byte[] buffer;
    private int bufferOffset;
    private const int BufferSizeIncrement = 64 * 1024; // 64 KiB
    private const int MaxBufferSize = 1024 * 1024 * 1024; // 1024 MiB

    public InterviewByteStringSet(int id)
    {
        this.id = id;
        this.indices = new Dictionary<ByteStringRef, int>(this);
        this.buffer = new byte[2 * BufferSizeIncrement];
        this.bufferOffset = 0;
    }

    public int Id
    {
        get { return this.id; }
    }

    public int GetOrAdd(ReadOnlySpan<byte> byteStr)
    {
        if (byteStr.Length > short.MaxValue)
        {
            throw new ArgumentException("byteStr.Length must not exceed short.MaxValue");
        }
        // Keeps at least 64 KiB free beyond the data. A string is at most short.MaxValue bytes, so
        // one doubling restores that margin. The buffer starts at 128 KiB and grows up to 1 GiB.
        if (this.bufferOffset + byteStr.Length + BufferSizeIncrement > this.buffer.Length)
        {
            if (2 * this.buffer.Length <= MaxBufferSize)
            {
                Array.Resize(ref this.buffer, 2 * this.buffer.Length);
            }
            else
            {
                throw new InvalidOperationException("out of space");
            }
        }

        byteStr.CopyTo(this.buffer.AsSpan(this.bufferOffset));
        var tmpRef = new ByteStringRef(this.bufferOffset, (short)byteStr.Length);

        // On a hit, idx refers to the existing index. The tentatively copied bytes are then left
        // unclaimed and are overwritten by the next add.
        ref int idx = ref CollectionsMarshal.GetValueRefOrAddDefault(this.indices, tmpRef, out bool existed);

        if (!existed)
        {
            // Success, commit new ref
            idx = this.indices.Count - 1;
            // New entries get Count - 1, so indices run 0, 1, 2 and so on in insertion order.
            this.bufferOffset += byteStr.Length;
        }
        return idx;
    }

    /// <summary>
    /// Fills output so that output[i] is this set's index for the bytes other holds at index i,
    /// adding any strings that are missing.
    /// </summary>
    public void GetOrAdd(InterviewByteStringSet other, int[] output)
    {
        if (output.Length != other.Count)
        {
            throw new ArgumentException("output.Length must be equal to other.Count");
        }
        var otherBuffer = other.buffer.AsSpan();
        foreach (var (stringRef, i) in other.indices)
        {
            output[i] = this.GetOrAdd(otherBuffer.Slice(stringRef.bufferOffset, stringRef.length));
        }
    }

    public int Count
    {
        get { return this.indices.Count; }
    }

    bool IEqualityComparer<ByteStringRef>.Equals(ByteStringRef x, ByteStringRef y)
    {
        var xSpan = this.buffer.AsSpan(x.bufferOffset, x.length);
        var ySpan = this.buffer.AsSpan(y.bufferOffset, y.length);
        return xSpan.SequenceEqual(ySpan);
    }

    int IEqualityComparer<ByteStringRef>.GetHashCode(ByteStringRef obj)
    {
        var span = this.buffer.AsSpan(obj.bufferOffset, obj.length);
        HashCode hc = new HashCode();
        hc.AddBytes(span);
        return hc.ToHashCode();
    }
}
