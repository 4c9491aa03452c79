/*
 * Loads the odometer's bitmap font, attaches the player to a progressive metering source and waits
 * for the first level reading. It runs as a loop over ProcessStateIDs driven by the
 * PlayerStateMachine base, and the steps go strictly in order: LoadOdometerFont,
 * AddProgressiveDataSource, RetrieveMeterValues, EndState. The shared ProgressiveDataManager
 * supplies a ProgressiveSourceStateMachine keyed by the content's meter URL, and the player's
 * rules are handed to it once. Level info for the layout's first progressive is copied into
 * _levelInfo, which backs JackpotValue and IsJackpotHit.
 */
namespace Signage.Progressive
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ContentManager.DataModel;
    using ContentManager.Util;
    using ZalvaTro.Download;
    using ZalvaTro.Download.Cache;
    using ZalvaTro.Download.Context;
    using static Logging;
    using Signage;
    using Signage.Assets;

    /// <summary>
    /// Odometer Player State Machine
    /// </summary>
    public class OdometerPlayerStateMachine : PlayerStateMachine
    {
        /// <summary>
        /// Result of one step: Working retries on the next loop pass, Complete advances to the next
        /// state, and Fail requests exit.
        /// </summary>
        private enum StepStatus
        {
            Fail = -1,
            Working = 0,
            Complete = 1
        }

        /// <summary>
        /// Process State IDs
        /// </summary>
        private enum ProcessStateIDs
        {
            /// <summary>
            /// Values are stored directly in _currentState, so this numbering fixes both the step
            /// order and the names that GetCurrentStateInner reports.
            /// </summary>
            LoadOdometerFont = 0,
            AddProgressiveDataSource = 1,
            RetrieveMeterValues = 2,
            EndState = 3
        }

        /// <summary>
        /// Managers all raw data received from the progressive data source.
        /// </summary>
        private ProgressiveDataManager _dataManager;

        /// <summary>
        /// player content
        /// </summary>
        private readonly SlotTopperContent _content;

        /// <summary>
        /// player context
        /// </summary>
        private readonly IPlayerContext _context;

        /// <summary>
        /// player rules
        /// </summary>
        private IEnumerable<Rule> _rules;

        /// <summary>
        /// The state machine that fetches and dispatches progressive metering data.
        /// </summary>
        private ProgressiveSourceStateMachine _stateMachine;

        /// <summary>
        /// Level information retrieved for the first progressive of the layout.
        /// </summary>
        private ProgressiveSourceStateMachine.ProgressiveLevelInfo _levelInfo;

        /// <summary>
        /// cached asset for the odometer font image
        /// </summary>
        private ZalvaTro.Download.Cache.CachedDocument _odometerFont;

        /// <summary>
        /// flag indicating whether the first meter retrieval has completed
        /// </summary>
        protected bool _isFirstRetrievalComplete;

        public ZalvaTro.Download.Cache.CachedDocument OdometerFont { get { return _odometerFont; } }

        public ulong JackpotValue
        {
            get
            {
                // Zero until level info has been retrieved.
                var jackpotValue = (ulong)0;
                if (_levelInfo != null)
                {
                    jackpotValue = (ulong)_levelInfo.Amount;
                }
                return jackpotValue;
            }

        }
        public bool IsJackpotHit
        {
            get
            {
                var jackpotHit = false;
                if (_levelInfo != null)
                {
                    jackpotHit = _levelInfo.HitPending;
                }
                return jackpotHit;
            }
        }
        public bool IsFirstRetrivalComplete { get { return _isFirstRetrievalComplete; } }
       

        public OdometerPlayerStateMachine(SlotTopperContent content, IPlayerContext context, IEnumerable<Rule> rules)
        {
            _content = content;
            _context = context;
            _rules = rules;
            // Only the process-wide data manager is fetched here; the source itself is requested
            // inside the loop once the font has loaded.
            _dataManager = ProgressiveDataManager.GetDataManager();
        }

        /// <summary>
        /// This function returns the current state of the state machine.
        /// </summary>
        /// <param name="stateID"></param>
        /// <param name="stateDescription"></param>
        protected override void GetCurrentStateInner(out int stateID, out string stateDescription)
        {
            stateID = _currentState;
            stateDescription = "Unknown";
            try
            {
                // The name comes from ProcessStateIDs; if the lookup throws, the description stays
                // "Unknown".
                string name = Enum.GetName(typeof(ProcessStateIDs), _currentState);
                stateDescription = name;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// List of processes to load the odometer font, add the progressive data source and retrieve the meter values.
        /// </summary>
        protected override void MainProcessLoop()
        {
            if (ProcessStates == null)
            {
                // ProcessStates comes from the base class, and the loop refuses to start without
                // it.
                throw new Exception("Process States were uninitialized. State machine cannot start.");
            }

            while (!_exitRequest)
            {
                // Reset at the top of each pass, so the wait at the bottom lasts the full interval
                // unless the event is set during this pass.
                _exitRequestEvent.Reset();

                switch (_currentState)
                {
                    case (int)ProcessStateIDs.LoadOdometerFont:
                        var retVal = LoadOdometerFont();
                        // A Working result means the font document came back null; the state is
                        // left unchanged, so the next pass retries the download. Fail requests
                        // exit before any data source is added.
                        if (retVal == StepStatus.Complete)
                        {
                            _currentState = (int)ProcessStateIDs.AddProgressiveDataSource;
                        }
                        else if (retVal == StepStatus.Fail)
                        {
                            RequestExit();
                        }
                        break;

                    case (int)ProcessStateIDs.AddProgressiveDataSource:
                        // Fails when the meter URL converts to a null or empty string or
                        // ProgressiveDataManager.Startup has not run, and the machine then goes to
                        // EndState and exits. The timeout is passed in whole milliseconds, so a
                        // StaleMeterTimeout of 30 seconds gives 30000.
                        if (!_dataManager.AddProgressiveDataSource(DynamicUrlUtil.ToUrlString(_content.MeterUrl, null), (int)_content.StaleMeterTimeout.TotalMilliseconds, string.Empty, out _stateMachine))
                        {
                            _currentState = (int)ProcessStateIDs.EndState;
                            Logger.Error(string.Format("Encountered error while trying to add progressive data source: \"{0}\"", DynamicUrlUtil.ToUrlString(_content.MeterUrl, null)));
                            break;
                        }

                        if (_stateMachine != null)
                        {
                            // Rules are handed over only once; clearing _rules drops this object's
                            // reference to them.
                            _stateMachine.AddRules(_rules);
                            _rules = null;
                        }

                        // From here on the loop polls every 100 ms for level data.
                        _threadSleepInterval = 100;
                        _currentState = (int)ProcessStateIDs.RetrieveMeterValues;
                        break;

                    case (int)ProcessStateIDs.RetrieveMeterValues:
                        if (_stateMachine != null)
                        {
                            // Only the first progressive's level is read; First() throws on an
                            // empty list, which is why OdometerPlayer cancels starting when the
                            // layout has no progressives.
                            _stateMachine.GetLevelInfo(_content.Layout.Progressives.First().Level, out _levelInfo);

                            // Until the source has info for that level, _levelInfo stays null and
                            // this state repeats every 100 ms. Once it is set, the first retrieval
                            // is flagged and the machine moves to EndState.
                            if (_levelInfo != null)
                            {
                                _isFirstRetrievalComplete = true;
                                _currentState = (int)ProcessStateIDs.EndState;
                            }
                        }

                        break;

                    case (int)ProcessStateIDs.EndState:
                        RequestExit();
                        break;
                }

                // Waits up to _threadSleepInterval milliseconds between passes and returns early
                // if the exit event is signalled.
                _exitRequestEvent.WaitOne(_threadSleepInterval);
            }
        }

        private StepStatus LoadOdometerFont()
        {
            var status = StepStatus.Working;
            try
            {
                // An empty font location is replaced on the content object itself with the default
                // image name, so later reads of the content see the default too.
                if (_content != null && DynamicUrl.IsNullOrEmpty(_content.BitmapFontLocation))
                {
                    _content.BitmapFontLocation = new DynamicUrl("odometer-gray.png");
                    Logger.Warn("Odometer Font location field is blank \"odometer-gray.png\" will be used by default");
                }

                // The document is retrieved once and synchronously on the state machine's thread;
                // any exception thrown in this block gives Fail.
                var fontFile = Settings.DownloadService.RequestCachedDocument(_content.BitmapFontLocation, _context, StrategyInfo.Image).RetrieveOnceSync();
                if (fontFile != null)
                {
                    _odometerFont = fontFile;
                    status = StepStatus.Complete;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error while trying to load the Odometer Font File.", ex);
                status = StepStatus.Fail;
            }

            return status;
        }

        public void Close()
        {
            // Does nothing if the font was never loaded.
            var odometerFont = _odometerFont;
            if (odometerFont != null)
            {
                odometerFont.Release();
            }
        }
    }
}
