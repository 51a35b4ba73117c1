/*
 * Tests the debouncers and the byte-string set. The debouncer tests run their async bodies through
 * a single-threaded synchronization context. That context queues every posted continuation and
 * drains the queue on the test thread, so awaits resume on one thread as they would in a UI.
 * Results are checked for freshness, which must be false for requests that are replaced or
 * cancelled. The set tests check that equal byte sequences get the index of their first insertion.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenbera.Cs;

namespace Zenbera.Cs.Tests;

/// <summary>Runs posted work on one thread, as a UI thread's context does.</summary>
internal sealed class UiThreadContext : SynchronizationContext
{
    /// <summary>
    /// Holds posted callbacks until Run drains them on the thread that called Run.
    /// </summary>
    private readonly BlockingCollection<(SendOrPostCallback, object?)> queue = new();

    public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));

    public static T Run<T>(Func<Task<T>> body)
    {
        var previous = Current;
        var context = new UiThreadContext();
        SetSynchronizationContext(context);
        try
        {
            var task = body();
            // Closes the queue once the body's task ends in any way, which ends the loop below; it
            // runs on the thread pool rather than through this context.
            task.ContinueWith(_ => context.queue.CompleteAdding(), TaskScheduler.Default);
            foreach (var (d, state) in context.queue.GetConsumingEnumerable())
                d(state);
            // GetResult rethrows the task's own exception instead of an AggregateException, which
            // lets the failure test see InvalidOperationException directly.
            return task.GetAwaiter().GetResult();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}

public class TaskDebouncerTests
{
    [Fact]
    public void RunsTheFunctionAndDeliversAFreshResult()
    {
        var result = UiThreadContext.Run(async () => await new TaskDebouncer<int>().TryExecute(async ct => { await Task.Yield(); return 42; }));
        Assert.True(result.IsFresh);
        Assert.Equal(42, result.Value);

        // A thread-pool thread has no synchronization context; the result still arrives.
        var fromPool = Task.Run(() => new TaskDebouncer<int>().TryExecute(ct => Task.FromResult(7)));
        Assert.True(fromPool.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(7, fromPool.Result.Value);
    }

    [Fact]
    public void SupersededRequestsGetResultsThatAreNotFresh()
    {
        var (first, second, third) = UiThreadContext.Run(async () =>
        {
            var debouncer = new TaskDebouncer<string>();
            var gate = new TaskCompletionSource<bool>();
            // The gate is never completed, so the first request can finish only through its
            // cancellation token once a later request supersedes it.
            var first = debouncer.TryExecute(async ct => { await gate.Task.WaitAsync(ct); return "first"; });
            await Task.Yield();
            var second = debouncer.TryExecute(async ct => { await Task.Yield(); return "second"; });
            var third = debouncer.TryExecute(async ct => { await Task.Yield(); return "third"; });
            return (await first, await second, await third);
        });
        Assert.False(first.IsFresh);
        Assert.False(second.IsFresh);
        Assert.True(third.IsFresh);
        Assert.Equal("third", third.Value);
    }

    [Fact]
    public void CancelAndFailuresReachTheWaitingCaller()
    {
        var cancelled = UiThreadContext.Run(async () =>
        {
            var debouncer = new TaskDebouncer<int>();
            var pending = debouncer.TryExecute(async ct => { await Task.Delay(Timeout.Infinite, ct); return 1; });
            await Task.Yield();
            debouncer.Cancel();
            var result = await pending;
            await debouncer.Processing;
            return result;
        });
        Assert.False(cancelled.IsFresh);

        Assert.Throws<InvalidOperationException>(() => UiThreadContext.Run(async () =>
            await new TaskDebouncer<int>().TryExecute(async ct => { await Task.Yield(); throw new InvalidOperationException("boom"); })));
    }

    [Fact]
    public void DebouncesPerKeyAndClearsIdleKeys()
    {
        var (a1, a2, b, idle) = UiThreadContext.Run(async () =>
        {
            var byKey = new TaskDebouncerByKey<int, string>();
            // Key a's first request is slow, so the second request for a replaces it, while b's
            // request runs under its own key and stays fresh.
            var a1 = byKey.TryExecute(async ct => { await Task.Delay(50, ct); return 1; }, "a");
            var b = byKey.TryExecute(async ct => { await Task.Yield(); return 3; }, "b");
            await Task.Yield();
            var a2 = byKey.TryExecute(async ct => { await Task.Yield(); return 2; }, "a");
            var results = (await a1, await a2, await b);
            await byKey.Processing;
            // Clearing runs only after Processing completes; the test then expects key a's
            // processing task to report completed.
            byKey.ClearIdle();
            return (results.Item1, results.Item2, results.Item3, byKey.ProcessingForKey("a").IsCompleted);
        });
        Assert.False(a1.IsFresh);
        Assert.Equal((true, 2), (a2.IsFresh, a2.Value));
        Assert.Equal((true, 3), (b.IsFresh, b.Value));
        Assert.True(idle);
    }
}

public class InterviewByteStringSetTests
{
    private static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

    [Fact]
    public void EqualStringsShareOneIndex()
    {
        // Indices are handed out as 0, 1, 2 in order of first insertion, and alph, a prefix of
        // alpha, counts as a separate string.
        var set = new InterviewByteStringSet(7);
        Assert.Equal(0, set.GetOrAdd(Bytes("alpha")));
        Assert.Equal(1, set.GetOrAdd(Bytes("beta")));
        Assert.Equal(0, set.GetOrAdd(Bytes("alpha")));
        Assert.Equal(2, set.GetOrAdd(Bytes("alph")));
        Assert.Equal(3, set.Count);
    }

    [Fact]
    public void MergingAnotherSetMapsItsIndices()
    {
        var mine = new InterviewByteStringSet(1);
        mine.GetOrAdd(Bytes("x"));
        mine.GetOrAdd(Bytes("y"));
        var other = new InterviewByteStringSet(2);
        other.GetOrAdd(Bytes("y"));
        other.GetOrAdd(Bytes("z"));
        // The map gets one entry per string of other: y is already index 1 in mine, and z is added
        // as 2. A map whose length differs from other's count is rejected.
        var map = new int[2];
        mine.GetOrAdd(other, map);
        Assert.Equal(new[] { 1, 2 }, map);
        Assert.Throws<ArgumentException>(() => mine.GetOrAdd(other, new int[3]));
    }

    [Fact]
    public void GrowsPastItsBufferAndKeepsEarlierStrings()
    {
        var set = new InterviewByteStringSet(1);
        // Ten strings of 30000 bytes each differ only in their first byte, and earlier ones must
        // still be found after later ones are added.
        var big = new byte[30000];
        for (int i = 0; i < 10; i++)
        {
            big[0] = (byte)i;
            Assert.Equal(i, set.GetOrAdd(big));
        }
        big[0] = 3;
        Assert.Equal(3, set.GetOrAdd(big));
        // A newly allocated array equals the first string, whose first byte was set to 0, so it
        // maps back to index 0.
        Assert.Equal(0, set.GetOrAdd(new byte[30000]));
        Assert.Equal(10, set.Count);
    }
}
