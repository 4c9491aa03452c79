/*
 * Resolves deployment problems in the background, with one BackgroundWorker per player machine and
 * at most MaxWorkers of them running at once. Start resets the counters and calls
 * CheckForAvailableWorkers, which starts workers until the limit is reached. Each finished worker
 * is marked completed, which frees a slot for the next player; Completed is raised once every
 * deployment entry has a completed worker. The _workers map is shared state: a key means a worker
 * has been started for that player, and a null value means it has finished.
 * PersistResolutionBehavior works on its own and writes each selected resolution's behavior back
 * to its source content.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalvaTro.Deploy.DeploymentProblems;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using static Logging;

namespace ZalvaTro.Deploy
{
  public class ProblemResolver : IProblemResolver, IDisposable
  {
    public static readonly int MaxAllowedWorkers = 5;
    private readonly DeploymentContainer _deploymentContainer;
    /// <summary>
    /// Keyed by player machine id; entries are never removed, so a key also records that the player
    /// was already handled.
    /// </summary>
    private readonly Dictionary<Guid, BackgroundWorker> _workers = new Dictionary<Guid, BackgroundWorker>();
    private bool _hadErrors;
    private bool _isCanceled;
    private int _maxWorkers = 1;
    /// <summary>
    /// Shared by all worker threads and changed only through Interlocked.Increment; the progress
    /// percentage is computed from it.
    /// </summary>
    private int _problemCount;
    private bool _isDisposing;
    private bool _isDisposed;

    public ProblemResolver(DeploymentContainer deploymentContainer)
    {
      _deploymentContainer = deploymentContainer;
    }

    public bool HadErrors
    {
      get => _hadErrors;
    }

    public int MaxWorkers
    {
      get => _maxWorkers;
      set
      {
        // Values outside 1..MaxAllowedWorkers, or equal to the current value, are ignored. A valid
        // change starts workers at once, even before Start has been called.
        if (0 < value && value <= MaxAllowedWorkers && value != _maxWorkers)
        {
          _maxWorkers = value;

          CheckForAvailableWorkers();
        }
      }
    }

    public void PersistResolutionBehavior(IDataLookupHelper dataHelper)
    {
      var pathIterator = new PathIterator();
      var basicContext = new BasicContext(null, dataHelper);

      foreach (var factory in _deploymentContainer.Factories.Values)
      {
        foreach (var problem in factory.Problems)
        {
          if (problem.Source is Content
              && problem.SourceDynamicUrl != null)
          {
            // Reloads the source through the lookup helper by UniqueId, so the behavior is written
            // to the content the helper returns rather than to problem.Source.
            var sourceContent = dataHelper.FindContent(((BaseLevel)problem.Source).UniqueId);

            pathIterator.IteratePathsContent(
              basicContext,
              sourceContent,
              (
                DynamicUrl location,
                IPlayerContext iterContext,
                ref string specifiedPath,
                string actualPath,
                object container,
                ILevel source,
                bool processDirectories
              ) =>
              {
                if (location != null
                    && problem.SelectedResolution != null
                    && location.Equals(problem.SourceDynamicUrl))
                {
                  DeploymentBehavior behavior = problem.SelectedResolution.AssociatedBehavior;
                  // The content is only marked dirty when the behavior actually changes, so
                  // unchanged content is not saved again.
                  if (location.DeploymentBehavior != behavior)
                  {
                    location.DeploymentBehavior = problem.SelectedResolution.AssociatedBehavior;
                    sourceContent.SetDirty("Deployment behavior");
                  }
                }
              }
            );
          }
        }
      }
    }

    public void Start()
    {
      // The worker map is not cleared, so players whose workers already completed are not run
      // again. After Cancel, _isCanceled stays set and no new worker starts.
      _hadErrors = false;
      _problemCount = 0;

      CheckForAvailableWorkers();
    }

    public void Cancel()
    {
      // No need to proceed if we're already disposed or in the process of disposing
      if (!IsDisposed && !_isDisposing && !_isCanceled)
      {
        _isCanceled = true;

        foreach (var worker in _workers.Values)
        {
          worker?.CancelAsync();
        }
      }
    }

    private void StartWorker(Guid playerId)
    {
      // No need to proceed if we're already disposed or in the process of disposing
      if (!_isDisposing && !_isDisposed && !_isCanceled && !_workers.ContainsKey(playerId))
      {
        BackgroundWorker worker = new BackgroundWorker();
        // The worker is registered before RunWorkerAsync, so the loop in CheckForAvailableWorkers
        // counts it as live and the ContainsKey guard stops a duplicate worker for the same
        // player.
        _workers[playerId] = worker;

        worker.WorkerReportsProgress = true;
        worker.WorkerSupportsCancellation = true;
        worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        worker.RunWorkerAsync(playerId);

        return;
      }
    }

    public int TotalProblemCount
    {
      get
      {
        int totalProblems = 0;

        foreach (var factory in _deploymentContainer.Factories.Values)
        {
          totalProblems += factory.Problems.Count;
        }

        return totalProblems;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. Each problem reports progress twice with the same args object:
    /// once before it is resolved and once after, with HasExecuted set to true.
    /// </summary>
    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker)sender;
      Guid playerId = (Guid)e.Argument;

      int totalProblems = TotalProblemCount;

      foreach (var deploymentData in _deploymentContainer.DeploymentDataList)
      {
        if (deploymentData.FindMachine().UniqueId == playerId)
        {
          foreach (var problem in _deploymentContainer.Factories[deploymentData].Problems)
          {
            // Cancellation is checked before each problem and again after it resolves. When
            // canceled, the final "executed" report is skipped and e.Cancel marks the run as
            // canceled.
            if (worker.CancellationPending)
            {
              e.Cancel = true;
              break;
            }

            System.Threading.Interlocked.Increment(ref _problemCount);
            var problemEventArgs = new ProblemResolverProgressEventArgs(problem, false, 0);
            worker.ReportProgress(0, problemEventArgs);

            DeploymentResolution resolution = problem.SelectedResolution;
            if (resolution != null)
            {
              resolution.Resolve();

              if (!resolution.Success)
              {
                // Set from several worker threads without a lock. It is only ever set to true, and
                // Start clears it.
                _hadErrors = true;
              }
            }
            else
            {
              Logger.Warn("Problem '" + problem.ToString() + "' has no selected resolution - skipping.");
            }

            problemEventArgs.HasExecuted = true;

            if (worker.CancellationPending)
            {
              e.Cancel = true;
              break;
            }

            worker.ReportProgress(0, problemEventArgs);
          }
        }
      }
      e.Result = playerId;
    }

    public event EventHandler<ProblemResolverProgressEventArgs> ProgressChanged;
    protected virtual void OnProgressChanged(ProblemResolverProgressEventArgs e)
    {
      ProgressChanged?.Invoke(this, e);
    }

    private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      if (!((BackgroundWorker)sender).CancellationPending)
      {
        ProblemResolverProgressEventArgs eventArgs = (ProblemResolverProgressEventArgs)e.UserState;
        // Integer percentage across all players. For example, with 3 problems started out of 8,
        // the value is 300 / 8 = 37.
        eventArgs.PercentComplete = (100 * _problemCount) / TotalProblemCount;
        OnProgressChanged(eventArgs);
      }
    }

    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // When a run is canceled, reading e.Result would throw, so canceled workers are never marked
      // completed. Their entries stay non-null and count as live.
      if (!e.Cancelled && !IsDisposed && !_isDisposing)
      {
        var playerId = (Guid)e.Result;
        MarkWorkerAsCompleted(playerId);

        CheckForAvailableWorkers();
      }
    }

    /// <summary>
    /// Counts non-null entries, which includes workers that are running and workers that were
    /// canceled but never marked completed.
    /// </summary>
    private int LiveWorkerCount
    {
      get
      {
        var liveWorkerCount = 0;

        foreach (var worker in _workers.Values)
        {
          if (worker != null)
          {
            ++liveWorkerCount;
          }
        }

        return liveWorkerCount;
      }
    }

    private int CompletedWorkerCount
    {
      get
      {
        var completedWorkerCount = 0;

        foreach (var worker in _workers.Values)
        {
          if (worker == null)
          {
            ++completedWorkerCount;
          }
        }

        return completedWorkerCount;
      }
    }

    /// <summary>
    /// The total number of Players
    /// </summary>
    private int TotalWorkerCount
    {
      get => _workers.Keys.Count;
    }

    /// <summary>
    /// The greatest possible Worker count
    /// </summary>
    private int MaxPossibleLiveWorkerCount
    {
      // Limits the number of live workers to the players still left. For example, with 4
      // deployment entries, 2 completed and a limit of 5, the value is min(2, 5) = 2.
      get => Math.Min(_deploymentContainer.DeploymentDataList.Count - CompletedWorkerCount, _maxWorkers);
    }

    private void CheckForAvailableWorkers()
    {
      if (CompletedWorkerCount == _deploymentContainer.DeploymentDataList.Count)
      {
        // Finished - Raise Completed event
        OnCompleted(EventArgs.Empty);
      }
      else
      {
        // Only allow if we aren't currently disposing, disposed, and active Worker count doesn't exceed max allowed at one time
        while (!IsDisposed && !_isDisposing && LiveWorkerCount < MaxPossibleLiveWorkerCount && !_isCanceled)
        {
          // Starts at most one worker per pass, for the first player without a map entry. The
          // while condition is then checked again with the new live count.
          foreach (var deploymentData in _deploymentContainer.DeploymentDataList)
          {
            var playerId = deploymentData.FindMachine().UniqueId;

            if (!_workers.ContainsKey(playerId))
            {
              // Player id not found - create new Worker for this Player
              StartWorker(playerId);
              break;
            }
          }
        }
      }
    }

    public event EventHandler Completed;
    protected virtual void OnCompleted(EventArgs e)
    {
      Completed?.Invoke(this, e);
    }

    private void DisposeWorker(Guid playerId)
    {
      // Empty ids and null entries (completed players) are skipped, so a worker is never disposed
      // twice through this path.
      if (Guid.Empty != playerId)
      {
        if (_workers.TryGetValue(playerId, out BackgroundWorker backgroundWorker)
            && backgroundWorker != null)
        {
          backgroundWorker.CancelAsync();
          backgroundWorker.Dispose();
        }
      }
    }

    private void MarkWorkerAsCompleted(Guid playerId)
    {
      DisposeWorker(playerId);

      if (_workers.ContainsKey(playerId))
      {
        // A null value marks the player as completed. Keeping the key stops
        // CheckForAvailableWorkers from starting that player again.
        _workers[playerId] = null;
      }
    }

    public bool IsDisposed
    {
      get => _isDisposed;
    }

    public void Dispose()
    {
      // Prevent any Worker creation while disposing
      _isDisposing = true;

      foreach (var playerId in _workers.Keys)
      {
        DisposeWorker(playerId);
      }

      _isDisposed = true;
      _isDisposing = false;
    }
  }
}
