using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenbera.Cs;

/// <summary>
/// One independent TaskDebouncer per key. Entries stay until ClearIdle removes them.
/// </summary>
public class TaskDebouncerByKey<T, TKey>
    where TKey: notnull
{
    private readonly Dictionary<TKey, TaskDebouncer<T>> debouncers;

    public TaskDebouncerByKey()
    {
        this.debouncers = new();
    }

    /// <summary>
    /// Execute a task.
    /// 
    /// On success, the Task result will be fresh and hold the value. If it is cancelled by a subsequent
    /// TryExecute call, the result will not be fresh.
    /// </summary>
    /// <param name="f">Function to execute.</param>
    /// <param name="key">Key whose executions are debounced together.</param>
    public Task<TaskDebouncer<T>.Result> TryExecute(Func<CancellationToken, Task<T>> f, TKey key)
    {
        if (debouncers.TryGetValue(key, out var debouncer))
        {
            return debouncer.TryExecute(f);
        }
        else
        {
            var newDebouncer = new TaskDebouncer<T>();
            debouncers.Add(key, newDebouncer);
            return newDebouncer.TryExecute(f);
        }
    }

    /// <summary>
    /// Obtain a combined task representing the processing of all currently queued tasks.
    /// Useful in unit tests.
    /// </summary>
    public Task Processing
    {
        // Covers only the debouncers present when the property is read, and the Processing task
        // each held at that moment.
        get { return Task.WhenAll(debouncers.Values.Select(d => d.Processing)); }
    }

    /// <summary>
    /// Obtain a task representing the processing of all queued tasks for the given key.
    /// </summary>
    public Task ProcessingForKey(TKey key)
    {
        // An unknown key counts as idle.
        return debouncers.TryGetValue(key, out var debouncer)
            ? debouncer.Processing
            : Task.CompletedTask;
    }

    /// <summary>
    /// It is not guaranteed that tasks have been cancelled/garbage collected after calling this method.
    /// Some tasks may technically cancel themselves asynchronously.
    /// </summary>
    public void ClearIdle()
    {
        // Quickly detach debouncers whose processing has completed from being tracked.
        foreach (var key in debouncers.Where(kvp => kvp.Value.Processing.IsCompleted).Select(kvp => kvp.Key).ToArray())
        {
            // A removed key gets a new debouncer on its next TryExecute.
            debouncers.Remove(key);
        }
    }
}
