/*
 * Keeps one process-wide ProgressiveDataManager that owns a ProgressiveSourceStateMachine per
 * meter URL and forwards their rule activations through a single event. Startup must run before
 * AddProgressiveDataSource can succeed. The first add for a URL creates, subscribes to and starts
 * a source, and later adds for that URL return the same instance. ShutDown shuts every source
 * down, empties the list and discards the singleton, so the next GetDataManager call builds a
 * fresh one. Where the two locks are nested, the singleton lock is always taken first.
 */
namespace Signage.Progressive
{
    using System;
    using System.Collections.Generic;
    using ContentManager.DataModel;
    using ContentManager.Util;
    using static Logging;

    /// <summary>
    /// Handles all raw data received from the progressive data source.  All players receive information 
    /// through this class.
    ///</summary>
    public class ProgressiveDataManager
    {
        private static ProgressiveDataManager _singletonDataMgr;
        private static object _singletonLock = new object();
        /// <summary>
        /// Static and read or written under _singletonLock; Startup sets it.
        /// </summary>
        protected static bool _started = false;

        /// <summary>
        /// Keyed by the meter URL string, so two players with the same URL share one source and one
        /// stream of rule events.
        /// </summary>
        private SortedDictionary<string, ProgressiveSourceStateMachine> _progressiveSourceList = new SortedDictionary<string, ProgressiveSourceStateMachine>();
        private object _progressiveListLock = new object();

        public static ProgressiveDataManager GetDataManager()
        {
            // Creating the instance under the lock gives concurrent callers the same instance.
            lock (_singletonLock)
            {
                if (_singletonDataMgr == null)
                {
                    _singletonDataMgr = new ProgressiveDataManager();
                }

                return _singletonDataMgr;
            }
        }

        public bool Started
        {
            get
            {
                lock (_singletonLock)
                {
                    return _started;
                }
            }
        }

        private ProgressiveDataManager()
        {
        }

        public bool AddProgressiveDataSource(string uri, int staleMeterTimeoutMs, string bindIP, out ProgressiveSourceStateMachine stateMachine)
        {
            lock (_singletonLock)
            {
                // Returns false with a null source when the URL is null or empty or Startup has
                // not run.
                if (string.IsNullOrEmpty(uri) || !_started)
                {
                    stateMachine = null;
                    return false;
                }
                else
                {
                    lock (_progressiveListLock)
                    {
                        // For a URL that is already present, the existing source is returned, and
                        // the staleMeterTimeoutMs and bindIP passed here are not applied.
                        if (!_progressiveSourceList.TryGetValue(uri, out stateMachine))
                        {
                            stateMachine = new ProgressiveSourceStateMachine(uri, staleMeterTimeoutMs, bindIP);
                            // Subscribed before Start, so no activation raised by the new source
                            // after starting is missed.
                            stateMachine.RulesActivated += StateMachine_RulesActivated;
                            _progressiveSourceList.Add(uri, stateMachine);
                            stateMachine.Start();
                        }
                    }
                }
            }
            return true;
        }

        private void StateMachine_RulesActivated(object sender, FieldEventArgs<IEnumerable<SlotTopperRule>> e)
        {
            // Wraps the raising source together with its rules. Handlers run synchronously on the
            // thread that raised the source's event.
            OnStateMachineRulesActivated(new ProgressiveDataManagerStateMachineRulesEventArgs((ProgressiveSourceStateMachine)sender, e.Value));
        }

        public event EventHandler<ProgressiveDataManagerStateMachineRulesEventArgs> StateMachineRulesActivated;
        protected virtual void OnStateMachineRulesActivated(ProgressiveDataManagerStateMachineRulesEventArgs e)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler<ProgressiveDataManagerStateMachineRulesEventArgs> handler = StateMachineRulesActivated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public static bool Startup()
        {
            lock (_singletonLock)
            {
                if (_singletonDataMgr == null)
                {
                    _singletonDataMgr = new ProgressiveDataManager();
                }


                if (_singletonDataMgr != null)
                {
                    _started = true;
                }
            }

            return true;
        }


        public static void ShutDown()
        {
            lock (_singletonLock)
            {
                if (_singletonDataMgr != null)
                {
                    lock (_singletonDataMgr._progressiveListLock)
                    {
                        // Dispose the state machines.
                        foreach (var stateMachine in _singletonDataMgr._progressiveSourceList.Values)
                        {
                            // Each source is shut down while both locks are held, before the list
                            // is cleared.
                            stateMachine.ShutDown();
                        }

                        _singletonDataMgr._progressiveSourceList.Clear();

                        // Null the singleton.
                        _singletonDataMgr = null;
                    }
                }
            }
        }
    }

    public class ProgressiveDataManagerStateMachineRulesEventArgs : EventArgs
    {
        /// <summary>
        /// The source that raised the rules, which lets handlers tell sources apart.
        /// </summary>
        public readonly ProgressiveSourceStateMachine StateMachine;
        public readonly IEnumerable<SlotTopperRule> Rules;
        public ProgressiveDataManagerStateMachineRulesEventArgs(ProgressiveSourceStateMachine stateMachine, IEnumerable<SlotTopperRule> rules)
        {
            this.StateMachine = stateMachine;
            this.Rules = rules;
        }
    }
}
