using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Zenbera.Cs;

/// <summary>
/// Runs only the latest submitted function. Fields are read and written without locks.
/// </summary>
public class TaskDebouncer<T>
{
    private Func<CancellationToken, Task<T>>? fWaiting = null;
    private TaskCompletionSource<Result>? tcsWaiting = null;
    private bool isProcessing = false;
    private CancellationTokenSource? cts = null;
    private readonly Result emptyResult = new Result(false, default); // value unimportant, IsFresh == false

    public struct Result(bool isFresh, [AllowNull] T value)
    {
        public readonly bool IsFresh = isFresh;

        [MaybeNull, AllowNull]
        public readonly T Value = value;
    }

    /// <summary>
    /// On success, the Task result will be fresh and hold the value. If it is cancelled by a subsequent
    /// TryExecute call, the result will not be fresh.
    /// </summary>
    public Task<Result> TryExecute(Func<CancellationToken, Task<T>> f)
    {
        // A request that is still waiting is superseded by this one.
        if (tcsWaiting != null)
        {
            // The superseded caller gets a result that is not fresh.
            tcsWaiting.SetResult(emptyResult);
        }

        fWaiting = f;

        // RunContinuationsAsynchronously is critical here because processTasks may hang onto the CPU for some time
        // while, by default, F# or Task async/await provide no guarantees about running continuation asynchronously.
        // Kept in a local: cancelling below can run the processing loop inline, which takes and clears tcsWaiting.
        var tcs = tcsWaiting = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);

        if (isProcessing)
        {
            // Cancel the currently running task if applicable, and return a task that will
            // return the result of the next function.
            if (cts != null)
            {
                cts.Cancel();
            }
        }
        else
        {
            isProcessing = true;
            // Start processing tasks. Yield to give the caller a chance to decide what it should do before the
            // result/cancellation of this first task.
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(
                param => Processing = this.processTasks(),
                null
            );
        }

        return tcs.Task;
    }

    public Task Processing { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// The running function only stops if it observes its token.
    /// </summary>
    public void Cancel()
    {
        if (tcsWaiting != null)
        {
            tcsWaiting.SetResult(emptyResult);
            fWaiting = null;
            tcsWaiting = null;
        }
        if (isProcessing && cts != null)
        {
            cts.Cancel();
        }
    }


    private async Task processTasks()
    {
        // Each pass takes the newest request. One that arrives during the await is picked up by
        // the next pass.
        while (tcsWaiting != null && fWaiting != null)
        {
            // Guard against poor usage between await points
            var tcs = tcsWaiting;
            var f = fWaiting;
            fWaiting = null;
            tcsWaiting = null;
            using (CancellationTokenSource cts = new())
            {
                this.cts = cts;
                try
                {
                    T result = await f(cts.Token);

                    // A non-null tcsWaiting means a newer request came in during the await, so
                    // this result is stale.
                    if (tcsWaiting == null && !cts.IsCancellationRequested)
                    {
                        // Only deliver the result if nothing else has arrived. This can still result in
                        // the behaviour of a task being cancelled due to overlapping executions.
                        tcs.SetResult(new Result(true, result));
                    }
                    else
                    {
                        tcs.SetResult(emptyResult);
                    }
                }
                // A cancelled task yields an empty result
                catch (OperationCanceledException)
                {
                    tcs.SetResult(emptyResult);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }
        }

        // Cleared after draining so that the next TryExecute starts a new processing run.
        this.cts = null;
        this.isProcessing = false;
    }
}
