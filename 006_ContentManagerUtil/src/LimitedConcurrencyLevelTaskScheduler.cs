using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.Util;

/// <summary>
/// Runs queued tasks on the thread pool, never more than the given number at the same time; tasks
/// start in the order they were queued.
/// </summary>
public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
{
    private readonly LinkedList<Task> _queue = new LinkedList<Task>();
    private readonly int _maxDegreeOfParallelism;
    private int _runningWorkers;

    [ThreadStatic]
    private static LimitedConcurrencyLevelTaskScheduler _workerOf;

    public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
    {
        if (maxDegreeOfParallelism < 1)
            throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
        _maxDegreeOfParallelism = maxDegreeOfParallelism;
    }

    public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

    protected override void QueueTask(Task task)
    {
        lock (_queue)
        {
            _queue.AddLast(task);
            if (_runningWorkers >= _maxDegreeOfParallelism)
                return;
            _runningWorkers++;
        }
        ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
    }

    /// <summary>
    /// One worker: takes tasks off the queue until it is empty, then gives its slot back.
    /// </summary>
    private void RunQueuedTasks()
    {
        _workerOf = this;
        try
        {
            while (true)
            {
                Task next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _runningWorkers--;
                        return;
                    }
                    next = _queue.First.Value;
                    _queue.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }
        finally
        {
            _workerOf = null;
        }
    }

    /// <summary>
    /// Inline execution is allowed only on a thread that is already one of this scheduler's workers,
    /// so the limit holds.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        if (_workerOf != this)
            return false;
        if (taskWasPreviouslyQueued && !TryDequeue(task))
            return false;
        return TryExecuteTask(task);
    }

    protected override bool TryDequeue(Task task)
    {
        lock (_queue)
            return _queue.Remove(task);
    }

    protected override IEnumerable<Task> GetScheduledTasks()
    {
        var lockTaken = false;
        try
        {
            Monitor.TryEnter(_queue, ref lockTaken);
            if (!lockTaken)
                throw new NotSupportedException();
            return _queue.ToArray();
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(_queue);
        }
    }
}
