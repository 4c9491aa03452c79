/*
 * Reads progressive jackpot meter values from either an XML file or UDP datagrams, keeps the
 * latest amount, hit and communication status for each level, and raises RulesActivated when
 * stored slot topper rules match. MainProcessLoop runs a state machine. It parses the URI once,
 * then either rereads the file with a 3.3 second pause between reads and a one-minute back-off
 * after repeated failures, or binds a UdpClient to a local adapter and checks for stale meters
 * about every 50 ms. Datagrams arrive on a callback thread, which updates the shared level
 * dictionary under _levelInfoLock and wakes the loop. Both paths end in CheckForRulesEvents, which
 * reads rules and levels together and publishes cloned matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using ContentManager.Util;
using ZalvaTro.Download;

namespace Signage.Progressive;

public class ProgressiveSourceStateMachine : PlayerStateMachine
{
    /// <summary>
    /// Holds the most recent information for a single Progressive level
    /// </summary>
    public class ProgressiveLevelInfo
    {
        /// <summary>
        /// Set to the machine's URI string when the level is first created by either reader and not
        /// changed afterwards.
        /// </summary>
        public string uriSource;

        public string LevelName;
        /// <summary>
        /// Holds the last meter amount. While a hit is pending it holds the hit amount instead, and
        /// it drops to 0 whenever the level is marked NoComms.
        /// </summary>
        public double Amount;
        public DateTime LastUpdateTime;	// when the amount of the level was last updated. This is for timeout detection
        public DateTime MeterTimeStamp; // when the meter was last updated. Used to detect a dead meter.

        public bool HitPending;
        public DateTime CurrentHitTime; // The time of a jackpot, set up when a hit is pending
        public DateTime LastHitTime; // The last published jackpot hit event. Used to avoid duplicate events.
        public bool NoComms;        // If the timeout has occured, this is flag is true
        public bool AlreadyNoComms; // If the timeout occured and the no comms slot topper was played, set this to true so we don't play it again
        public bool AboveThreshold; // If the level event is 'Level Goes Above' set this to true when the event fires. 
        // Reset it to false when it goes below the threshold. This way it doesn't fire repeatedly.
    }

    /// <summary>
    /// RetrieveUDPMeterValues returns Working to keep the loop in the UDP polling state.
    /// SetUpUDPRetrieval returns only Fail or Complete.
    /// </summary>
    enum StepStatus
    {
        Fail = -1,
        Working = 0,
        Complete = 1
    }

    #region Process States

    /// <summary>
    /// Values are stored as plain ints in _currentState, and GetCurrentStateInner maps them back to
    /// these names.
    /// </summary>
    enum ProcessStateIDs
    {
        DetermineURITypeAndSetTimeouts = 0,
        RetrieveFileBasedMeterValues = 1,
        FileRetrievalRepeatedFailureDelay = 2,
        SetUpUDPValueRetrieval = 3,
        RetrieveUDPBasedMeterValues = 4,
        ShutDownUDPRetrieval = 5,
        EndState = 6
    }

    #endregion

    #region Class Variables

    /// <summary>
    /// Keyed by level name. Written by the file reader on the loop thread and by ReceiveCallback on
    /// a socket thread, so every access goes through _levelInfoLock.
    /// </summary>
    SortedDictionary<string, ProgressiveLevelInfo> _levelInfoDictionary = new SortedDictionary<string, ProgressiveLevelInfo>();
    private object _levelInfoLock = new object();

    List<SlotTopperRule> _rules = new List<SlotTopperRule>();
    private object _rulesLock = new object();

    /// <summary>
    /// Age after which a level whose meter timestamp has not changed is treated as lost contact.
    /// </summary>
    private TimeSpan _timeoutInterval;
    TimeSpan _fileRetrievalInterval = TimeSpan.FromMilliseconds( 3300 );
    /// <summary>
    /// Counts consecutive failed file reads. Any successful read resets it to 0.
    /// </summary>
    private int _retrievalFailureCount;
    /// <summary>
    /// The address parsed from a udp URI. When it is a multicast address, it is the group that is
    /// joined and later dropped.
    /// </summary>
    private IPAddress _srcIpAddress;
    private bool _isMulticastAddress;
    /// <summary>
    /// Starts as the local adapter endpoint used for Bind. Each EndReceive then overwrites it with
    /// the sender's endpoint.
    /// </summary>
    private IPEndPoint _endPoint;
    private UdpClient _udpClient;
    /// <summary>
    /// Default port. IsURIUDP replaces it only when the URI carries a port that parses as a ushort.
    /// </summary>
    private ushort _uDPPort = 14001;

    /// <summary>
    /// Volatile because Start sets it from the caller's thread while MainProcessLoop reads it on
    /// its own.
    /// </summary>
    volatile bool _working = false;
    string _URIString = string.Empty;

    /// <summary>
    /// An empty value means the first usable adapter address is taken. GetEthernetInformation
    /// overwrites it with the address it finally chose.
    /// </summary>
    string _networkBindAddress = "";

    private UnicastIPAddressInformation _iPInfo;

	#endregion

	#region Public Interface

    public ProgressiveSourceStateMachine(string uri, int staleMeterTimeoutMs, string bindIP)
    {
        _URIString = uri;
        // A timeout of 0 falls back to 20 seconds. Other values, negative ones included, are used
        // as given.
        if (staleMeterTimeoutMs == 0)
            staleMeterTimeoutMs = 20000;

        _timeoutInterval = TimeSpan.FromMilliseconds(staleMeterTimeoutMs);
        if (!string.IsNullOrEmpty(bindIP))
            _networkBindAddress = bindIP;
    }

    /// <summary>
    /// Returns the live instance stored in the dictionary, not a copy. Its fields can change on the
    /// reader threads after the lock is released.
    /// </summary>
    public bool GetLevelInfo( string levelName, out ProgressiveLevelInfo levelInfo )
    {
        lock (_levelInfoLock)
        {
            return _levelInfoDictionary.TryGetValue(levelName, out levelInfo);
        }
    }

    /// <summary>
    /// Skips any incoming rule that Equals one already held, including rules added earlier in the
    /// same call. Each new rule is cast to SlotTopperRule, so a rule of another type throws
    /// InvalidCastException partway through, and the rules already added stay. The method always
    /// returns true.
    /// </summary>
    public bool AddRules(IEnumerable<ContentManager.DataModel.Rule> rules)
    {
        lock(_rulesLock)
        {
            // We only need to check the jackpot rules. Find out if one or more of the rules being passed
            // in are already in our collection.
            foreach (var rule in rules)
            {
                var found = false;
                foreach(var progRule in _rules)
                {
                    if (progRule.Equals(rule))
                    {
                        found = true;
                        break;
                    }
                }

                if(!found)
                    _rules.Add((SlotTopperRule) rule);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the current processor state for logging.
    /// </summary>
    protected override void GetCurrentStateInner(out int stateID, out string stateDescription)
    {
        stateID = _currentState;
        stateDescription = "Unknown";

        try
        {
            // We use the name of the enum to avoid version problems with the engine host
            var stateName = Enum.GetName(typeof (ProcessStateIDs), _currentState);
            // Enum.GetName gives null rather than throwing for a value outside ProcessStateIDs, so
            // the description can end up null.
            stateDescription = stateName;
        }
        catch (Exception)
        {
        }
    }

    public override bool Start()
    {
        // MainProcessLoop checks this flag on each pass, so it has to be true before the base
        // class starts the loop.
        _working = true;
        return base.Start();
    }

    protected override void MainProcessLoop()
    {
        if (ProcessStates == null)
			{
            throw new Exception("Process States were uninitialized. State machine cannot start.");
			}

        while (_working)
        {
            // Reset at the top of each pass, so that a Set from ReceiveCallback cuts short only
            // the wait at the bottom of this same pass.
            _exitRequestEvent.Reset();
            switch (_currentState)
            {
                case ( int )ProcessStateIDs.DetermineURITypeAndSetTimeouts:
                {
                    _threadSleepInterval = 20;

                    // Reading IsURIUDP also stores the source address, the multicast flag and the
                    // port used by the UDP setup.
                    if (IsURIUDP)
                    {
                        _currentState = ( int )ProcessStateIDs.SetUpUDPValueRetrieval;
                        break;
                    }
                    _currentState = ( int )ProcessStateIDs.RetrieveFileBasedMeterValues;
                    break;
                }

                case ( int )ProcessStateIDs.RetrieveFileBasedMeterValues:
                {
                    _threadSleepInterval = ( int )_fileRetrievalInterval.TotalMilliseconds;

                    if (RetrieveFileBasedMeterValues())
                    {
                        _retrievalFailureCount = 0;
                    }
                    else
                    {
                        _retrievalFailureCount++;

                        // The count is not reset by the delay state. After one back-off, a single
                        // further failure sends the loop back to the delay until a successful read
                        // clears the count.
                        if (_retrievalFailureCount >= 10)
                        {
                            _currentState = ( int )ProcessStateIDs.FileRetrievalRepeatedFailureDelay;
                        }
                    }

                    if (_exitRequest)
                    {
                        _currentState = ( int )ProcessStateIDs.EndState;
                    }
                    break;
                }

                case ( int )ProcessStateIDs.FileRetrievalRepeatedFailureDelay:
                {
                    // The log text states a different attempt count and delay than the values used
                    // by this state.
                    LogRepeateRetrievalFailure();

                    // Set all the meters to 'no comms'
                    lock(_levelInfoLock)
                    {
                        foreach (var levelInfo in _levelInfoDictionary.Values)
                        {
                            levelInfo.NoComms = true;
                            levelInfo.Amount = 0;
                        }
                    }

                    // Waits one minute once, then goes back to normal reads at the usual interval.
                    _threadSleepInterval = ( int )TimeSpan.FromMinutes( 1 ).TotalMilliseconds;
                    _currentState = ( int )ProcessStateIDs.RetrieveFileBasedMeterValues;

                    if (_exitRequest)
                    {
                        _currentState = ( int )ProcessStateIDs.EndState;
                    }
                    break;
                }

                case ( int )ProcessStateIDs.SetUpUDPValueRetrieval:
                {
                    // The sleep interval carries over from the first state (20 ms). A failure goes
                    // through shutdown, so any partly created client is closed before the loop
                    // ends.
                    var status = SetUpUDPRetrieval();

                    if (status == StepStatus.Fail)
                    {
                        _currentState = ( int )ProcessStateIDs.ShutDownUDPRetrieval;
                        break;
                    }

                    if (status == StepStatus.Complete)
                    {
                        _currentState = ( int )ProcessStateIDs.RetrieveUDPBasedMeterValues;
                    }
                    break;
                }

                case ( int )ProcessStateIDs.RetrieveUDPBasedMeterValues:
                {
                    // This timeout scan runs about every 50 ms. The wait ends sooner whenever
                    // ReceiveCallback signals that a datagram arrived.
                    _threadSleepInterval = 50;

                    if (RetrieveUDPMeterValues() == StepStatus.Fail)
                    {
                        _currentState = ( int )ProcessStateIDs.ShutDownUDPRetrieval;
                    }

                    if (_exitRequest)
                    {
                        _currentState = ( int )ProcessStateIDs.ShutDownUDPRetrieval;
                        // A zero wait lets the shutdown state run straight away on the next pass.
                        _threadSleepInterval = 0;
                    }
                    break;
                }

                case ( int )ProcessStateIDs.ShutDownUDPRetrieval:
                {
                    ShutdownUDPRetrieval();

                    _currentState = ( int )ProcessStateIDs.EndState;
                    break;
                }

                case ( int )ProcessStateIDs.EndState:
                {
                    // Clearing _working ends the while loop after this pass's final wait.
                    RequestExit();
                    _working = false;
                    break;
                }
            }
            // Sleeps for the interval chosen by the current state, unless the event is set first.
            _exitRequestEvent.WaitOne(_threadSleepInterval);
        }

    }

    bool IsURIUDP
	{
        get
        {
            try
            {
                string typeString = _URIString.ToUpper();
                typeString = typeString.Trim();
                // "udp://10.0.0.96:9001/"
                var found = false;

                if (typeString.StartsWith("UDP://"))
                {
                    var firstSlashes = typeString.IndexOf("//");
                    if (firstSlashes > -1)
                    {
                        var colon = typeString.IndexOf(":", firstSlashes + 1);
                        string ipAddress;
                        if (colon > -1)
                            ipAddress = typeString.Substring(firstSlashes + 2, colon - (firstSlashes + 2));
                        else
                        {
                            // Without a port a trailing "/" is dropped. An address without the
                            // trailing slash is used as it is.
                            ipAddress = typeString.Substring(firstSlashes + 2);
                            if (ipAddress.Length > 1 && ipAddress.EndsWith("/"))
                                ipAddress = ipAddress.Substring(0, ipAddress.Length - 1);
                        }

                        _srcIpAddress = IPAddress.Parse(ipAddress);
                        var bytes = _srcIpAddress.GetAddressBytes();
                        if (bytes[0] > 223 && bytes[0] < 240)
                            _isMulticastAddress = true;

                        found = true;

                        if (colon > -1)
                        {
                            ushort uPort;
                            string portString = typeString.Substring(colon + 1).Replace("/", string.Empty);
                            if (ushort.TryParse(portString, out uPort))
                                _uDPPort = uPort;
                        }
                    }
                    else
                        found = false;
                }
                return found;
            }
            catch (Exception)
            {
                // A failure such as IPAddress.Parse throwing on a bad address makes the URI count
                // as non-UDP, so the loop then tries it as a file path.
                return false;
            }
        }
    }

    void LogRepeateRetrievalFailure()
    {
        Logging.Logger.Error("Unable to connect to jackpot meter XML file source after 3 attempts. Delaying 1 minute before attempting again.");
    }

    StepStatus SetUpUDPRetrieval()
	{
        try
        {
            // Fills _iPInfo with the local adapter address chosen from _networkBindAddress.
            // Without one there is nothing to bind to.
            if (GetEthernetInformation() == false)
            {
                return StepStatus.Fail;
            }

            // The socket binds to the local adapter's address and port, not to the source address
            // from the URI.
            _endPoint = new IPEndPoint(_iPInfo.Address, _uDPPort);
            _udpClient = new UdpClient();
            // ReuseAddress is set before Bind so the port can be shared with other sockets bound
            // to the same address and port.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udpClient.Client.Bind(_endPoint);

            // The machine itself is passed as the async state. ReceiveCallback reads the client
            // and endpoint back from it.
            _udpClient.BeginReceive(ReceiveCallback, this);

            if (_isMulticastAddress)
                _udpClient.JoinMulticastGroup(_srcIpAddress);

            return StepStatus.Complete;
        }
        catch (Exception excep)
        {
            Logging.Logger.Error(string.Format("Unexpected error in Odometer state machine while trying to bind to Adapter: {0}\tPort: {1} ", _iPInfo.Address, _uDPPort), excep);
            return StepStatus.Fail;
        }
    }

    void ShutdownUDPRetrieval()
        {
        try
        {
            // Leaves the multicast group before closing. Closing ends the pending receive, and
            // ReceiveCallback then sees an ObjectDisposedException and does not re-arm.
            if (_isMulticastAddress && _udpClient != null && _srcIpAddress != null)
            {
                _udpClient.DropMulticastGroup(_srcIpAddress);
            }

            if (_udpClient != null)
            {
                _udpClient.Close();
            }
        }
        catch (Exception excep)
        {
            Logging.Logger.Error("Unexpected error in Odometer state machine while trying to shut down the ethernet client adapter or port.", excep);
        }
    }

    void CheckForRulesEvents()
    {
        // Matches are gathered here and published after both locks are released, so handlers never
        // run while a lock is held.
        var activeRules = new List<SlotTopperRule>();

        // Locks are taken in the order _rulesLock then _levelInfoLock. Other code that takes both
        // must keep this order to avoid deadlock.
        lock (_rulesLock)
        {
            foreach (var rule in _rules)
            {
                // A rule with Levels "Any" is checked against every known level. It yields at most
                // one activation per event type in a pass, however many levels match.
                if (rule.Levels == "Any")
                {
                    // Loop through each level for which we have info
                    bool addedHitRule = false;
                    bool addedAboveRule = false;
                    bool addedNoCommsRule = false;
                    // The dictionary can be updated in another thread context so we have to lock it.
                    lock(_levelInfoLock)
                    {
                        // ToList iterates a snapshot of the values, not the live dictionary view.
                        foreach (var levelInfo in _levelInfoDictionary.Values.ToList())
                        {
                            // The rule either says Level was hit or Level Goes Above X value or Level Communication down
                            // We only add one copy of a rule per batch of levels.
                            switch (rule.RuleEvent)
                            {
                                case SlotTopperRuleEvent.JackpotHit:
                                    // A hit fires once per hit timestamp. Example: CurrentHitTime
                                    // T, LastHitTime earlier, Amount 5000, MinimumValue 1000 gives
                                    // one activation, and LastHitTime becomes T, so later passes
                                    // with the same T stay quiet. Every level that qualifies is
                                    // marked as consumed, even after the first activation.
                                    if (levelInfo.HitPending && levelInfo.LastHitTime != levelInfo.CurrentHitTime && levelInfo.Amount >= rule.MinimumValue)
                                    {
                                        if (!addedHitRule)
                                        {
                                            CloneAndAddRule(rule, activeRules);
                                            addedHitRule = true;
                                        }
                                        levelInfo.LastHitTime = levelInfo.CurrentHitTime;
                                    }
                                    break;

                                case SlotTopperRuleEvent.MeterThresholdHit:
                                    if (levelInfo.Amount >= rule.MinimumValue)
                                    {
                                        // Only the level that fires is marked AboveThreshold. If
                                        // levels A and B both cross in the same pass, A fires now
                                        // and B, still unmarked, fires on the next call.
                                        if (!levelInfo.AboveThreshold && !addedAboveRule)
                                        {
                                            CloneAndAddRule(rule, activeRules);
                                            levelInfo.AboveThreshold = true;
                                            addedAboveRule = true;
                                        }
                                    }
                                    else
                                        levelInfo.AboveThreshold = false;
                                    break;

                                case SlotTopperRuleEvent.LostContact:
                                    // Fires once per outage. AlreadyNoComms stays set until a
                                    // reader sees a new meter timestamp for that level and clears
                                    // both flags.
                                    if (levelInfo.NoComms && !levelInfo.AlreadyNoComms && !addedNoCommsRule)
                                    {
                                        CloneAndAddRule(rule, activeRules);
                                        levelInfo.AlreadyNoComms = true;
                                        addedNoCommsRule = true;
                                    }
                                    break;
                            }
                        } // foreach levelInfo
                    }// lock
                } // Applies to all levels
                else
                {
                    // Just this level. 
                    // See if we even have any information about this level
                    ProgressiveLevelInfo levelInfo;
                    lock (_levelInfoLock)
                    {
                        // A rule naming a level that has not been reported yet is skipped without
                        // any activation.
                        if (!_levelInfoDictionary.TryGetValue(rule.Levels, out levelInfo))
                            continue;
                       
                        if (levelInfo == null)
                            continue;
                        switch (rule.RuleEvent)
                        {
                            case SlotTopperRuleEvent.JackpotHit:
                                if (levelInfo.HitPending && levelInfo.LastHitTime != levelInfo.CurrentHitTime && levelInfo.Amount >= rule.MinimumValue)
                                {
                                    CloneAndAddRule(rule, activeRules);
                                    levelInfo.LastHitTime = levelInfo.CurrentHitTime;
                                }
                                break;

                            case SlotTopperRuleEvent.MeterThresholdHit:
                                if (levelInfo.Amount >= rule.MinimumValue)
                                {
                                    if (!levelInfo.AboveThreshold)
                                    {
                                        CloneAndAddRule(rule, activeRules);
                                        levelInfo.AboveThreshold = true;
                                    }
                                }
                                else
                                    levelInfo.AboveThreshold = false;
                                break;

                            case SlotTopperRuleEvent.LostContact:

                                if (levelInfo.NoComms && !levelInfo.AlreadyNoComms)
                                {
                                    CloneAndAddRule(rule, activeRules);
                                    levelInfo.AlreadyNoComms = true;
                                }
                                break;
                        }
                    }
                } // one level
            } // Foreach rule
        } // Lock

        // Listeners are called only when at least one rule matched. The call runs on whichever
        // thread called this method: the loop thread or the socket callback thread.
        if (activeRules.Count > 0)
        {
            // Send the event
            OnRulesActivated(new FieldEventArgs<IEnumerable<ContentManager.DataModel.SlotTopperRule>>(activeRules));
        }
    }

    /// <summary>
    /// Each activation gets its own clone, so the listener never receives the stored rule object
    /// itself.
    /// </summary>
    private static void CloneAndAddRule(SlotTopperRule rule, List<SlotTopperRule> activeRules)
    {
        // Duplicate on second evaluation of the rule and we end up with multiple activations
        // of the same rule. So clone this rule and use it instead.
        var cloned = (SlotTopperRule) rule.Clone();
        activeRules.Add(cloned);
    }


    public event EventHandler<FieldEventArgs<IEnumerable<ContentManager.DataModel.SlotTopperRule>>> RulesActivated;

    protected virtual void OnRulesActivated(FieldEventArgs<IEnumerable<ContentManager.DataModel.SlotTopperRule>> e)
    {
        // Copying the delegate first means a listener that unsubscribes between the null check and
        // the call cannot cause a null invocation.
        var handler = RulesActivated;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    public void ReceiveCallback(IAsyncResult ar)
    {
        try
        {
            // The machine was passed as the async state in BeginReceive, so its client and
            // endpoint are read back from it.
            var us = (ProgressiveSourceStateMachine) ar.AsyncState;
            // Each datagram is expected to hold one complete ProgressiveJackpots XML document. A
            // payload that is not valid XML ends in the catch block.
            var ms = new MemoryStream(us._udpClient.EndReceive(ar, ref us._endPoint));
            var xs = new XmlSerializer(typeof(ProgressiveJackpots));
            TextReader reader = new StreamReader(ms);
            var result = (ProgressiveJackpots) xs.Deserialize(reader);
            if (result != null)          
            {
                lock (us._levelInfoLock)
                {
                    foreach (var info in result.MeterUpdates)
                    {
                        ProgressiveLevelInfo levelInfo;
                        // A level is created the first time it is named. LastUpdateTime starts
                        // now, so the staleness timer runs from first sight.
                        if (!_levelInfoDictionary.TryGetValue(info.Level, out levelInfo))
                        {
                            levelInfo = new ProgressiveLevelInfo();
                            levelInfo.uriSource = _URIString;
                            levelInfo.LevelName = info.Level;
                            _levelInfoDictionary.Add(info.Level, levelInfo);
                            levelInfo.LastUpdateTime = DateTime.Now;
                        }

                        // A changed meter timestamp means fresh data. The amount is taken, the
                        // no-comms flags clear, and this re-arms the LostContact rules for the
                        // level.
                        if (info.TimeStamp != levelInfo.MeterTimeStamp)
                        {
                            levelInfo.NoComms = false;
                            levelInfo.AlreadyNoComms = false;
                            levelInfo.Amount = info.Amount;
                            levelInfo.MeterTimeStamp = info.TimeStamp;
                            levelInfo.LastUpdateTime = DateTime.Now;
                        }
                        else
                        {
                            // Meter hasn't been updated in a while. Perhaps it's dead or something.
                            if (DateTime.Now - levelInfo.LastUpdateTime > _timeoutInterval)
                            {
                                // The same timestamp repeated for longer than _timeoutInterval
                                // marks the level as lost, even though datagrams still arrive.
                                levelInfo.NoComms = true;
                                levelInfo.Amount = 0;
                            }
                        }

                        // Check to see if this level has a jackpot awarded
                        var jackpot = result.FindJackpotHit(levelInfo.LevelName);
                        // The hit is applied after the meter update, so while a hit is listed its
                        // amount replaces the meter amount. A level with no hit in this datagram
                        // loses HitPending.
                        if (jackpot != null)
                        {
                            levelInfo.HitPending = true;
                            levelInfo.Amount = jackpot.Amount;
                            levelInfo.CurrentHitTime = jackpot.TimeStamp;
                        }
                        else
                        {
                            levelInfo.HitPending = false;
                        }

                    }
                }
            }
            // Rules are checked on this socket thread. Setting the event then wakes the main loop
            // early from its wait.
            CheckForRulesEvents();
            us._exitRequestEvent.Set();
            // Receiving is re-armed here on success. After a failure the catch block re-arms it,
            // unless the client has been closed.
            us._udpClient.BeginReceive(ReceiveCallback, us);
        }
        catch (Exception exc)
        {
            Logging.Logger.Error("Unexpected exception while trying to retrieve the UDP progressive data", exc);
            // After a failure, receiving is re-armed unless the client was disposed. A failure to
            // re-arm is ignored, which stops reception.
            if (!(exc is ObjectDisposedException) && _udpClient != null)
            {
                try
                {
                    _udpClient.BeginReceive(ReceiveCallback, this);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    bool RetrieveFileBasedMeterValues()
    {
        try
        {
            // Guards against a udp URI being opened as a file path.
            if(IsURIUDP)
                return false;

            var xs = new XmlSerializer(typeof (ProgressiveJackpots));
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            var fs = new FileStream( _URIString, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            TextReader reader = new StreamReader(fs);
            var result = (ProgressiveJackpots) xs.Deserialize(reader);
            reader.Close();
            fs.Close();
            if (result != null)
            {
                lock (_levelInfoLock)
                {
                    // Same per-level update as ReceiveCallback: create the level on first sight,
                    // take fresh amounts, time out repeated timestamps, then apply any pending
                    // hit.
                    foreach (var info in result.MeterUpdates)
                    {
                        ProgressiveLevelInfo levelInfo;
                        if (!_levelInfoDictionary.TryGetValue(info.Level, out levelInfo))
                        {
                            levelInfo = new ProgressiveLevelInfo();
                            levelInfo.uriSource = _URIString;
                            levelInfo.LevelName = info.Level;
                            _levelInfoDictionary.Add(info.Level, levelInfo);
                            levelInfo.LastUpdateTime = DateTime.Now;
                        }

                        if (info.TimeStamp != levelInfo.MeterTimeStamp)
                        {
                            levelInfo.NoComms = false;
                            levelInfo.AlreadyNoComms = false;
                            levelInfo.Amount = info.Amount;
                            levelInfo.MeterTimeStamp = info.TimeStamp;
                            levelInfo.LastUpdateTime = DateTime.Now;
                        }
                        else
                        {
                            // Meter hasn't been updated in a while. Perhaps it's dead or something.
                            if (DateTime.Now - levelInfo.LastUpdateTime > _timeoutInterval)
                            {
                                levelInfo.NoComms = true;
                                levelInfo.Amount = 0;
                            }
                        }

                        // Check to see if this level has a jackpot awarded
                        var jackpot = result.FindJackpotHit(levelInfo.LevelName);
                        if (jackpot != null)
                        {
                            levelInfo.HitPending = true;
                            levelInfo.Amount = jackpot.Amount;
                            levelInfo.CurrentHitTime = jackpot.TimeStamp;
                        }
                        else
                        {
                            levelInfo.HitPending = false;
                        }
                    }
                }
            }

            // Runs even when deserialization gave no result, so threshold and lost-contact state
            // set by the delay state still get evaluated.
            CheckForRulesEvents();

            return true;
        }
        catch (IOException exc)
        {
            var message = string.Format("IO exception while trying to retrieve the file based progressive data. The URI String was: {0}", _URIString);
            Logging.Logger.Error(message, exc);
            return false;
        }
        catch (Exception exc)
        {
            // Malformed XML also lands here, since XmlSerializer reports it as an exception.
            Logging.Logger.Error("Unexpected exception while trying to retrieve the file based progressive data", exc);
            return false;
        }
    }

    StepStatus RetrieveUDPMeterValues()
    {
        try
        {
            _exitRequestEvent.Reset();

            // Look for timeout information
            lock (_levelInfoLock)
            {
                // ReceiveCallback touches only the levels named in a datagram. This scan catches
                // levels that stopped appearing, or all levels when no datagrams arrive at all.
                foreach (var levelInfo in _levelInfoDictionary.Values)
                {
                    // Meter hasn't been updated in a while. Perhaps it's dead or something.
                    if (DateTime.Now - levelInfo.LastUpdateTime > _timeoutInterval)
                    {
                        if (levelInfo.NoComms)
                            levelInfo.AlreadyNoComms = true; // We've already generated this event, cuz this is the third time through here and the last time this was true
                        levelInfo.NoComms = true;
                        // HitPending is cleared so a stale hit on a dead meter cannot fire a
                        // JackpotHit rule.
                        levelInfo.HitPending = false;
                        levelInfo.Amount = 0;
                    }
                }
            }

            // Runs on every UDP poll, so threshold and lost-contact changes found by this scan are
            // published without waiting for a datagram.
            CheckForRulesEvents();

            return StepStatus.Working;
        }
        catch (Exception)
        {
            return StepStatus.Fail;
        }
    }

    /// <summary>
        /// Retrieve the current ethernet information for this machine. Looks for the first active ethernet
        /// or wireless adapter address that matches the bind address, falling back to the best partial match.
        /// </summary>
        /// <returns>True if an adapter address to bind to was found.</returns>
        bool GetEthernetInformation()
        {
            // Scans every adapter and unicast address for an exact match to the bind address,
            // while keeping the best partial match in case none is exact.
            var found = false;
            string bestMatchAddr = null;
            UnicastIPAddressInformation bestMatchInfo = null;
            int bestMatchVal = -1;
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (interfaces.Length > 0)
            {
                var adapterIndex = 0;

                // We want the first active ethernet adapter
                while (!found && adapterIndex < interfaces.Count())
                {
                    var ipProperties = interfaces[adapterIndex].GetIPProperties();

                    if (ipProperties != null)
                    {
                        int addressIndex = 0;

                        // Only Ethernet and Wi-Fi adapters that are up are considered. Other
                        // adapter types and downed adapters are skipped.
                        if (interfaces[adapterIndex].NetworkInterfaceType == NetworkInterfaceType.Ethernet || interfaces[adapterIndex].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            if (interfaces[adapterIndex].OperationalStatus == OperationalStatus.Up)
                            {
                                while (addressIndex < ipProperties.UnicastAddresses.Count())
                                {
                                    // _iPInfo is overwritten with each address examined, so after
                                    // an exact match it already holds the chosen address.
                                    _iPInfo = ipProperties.UnicastAddresses[addressIndex];
                                    if (_iPInfo != null)
                                    {
                                        if (IPAddress.Any.Equals(_iPInfo.IPv4Mask) != true)
                                        {
                                            var curIpBytes = _iPInfo.Address.GetAddressBytes();
                                            // With no bind address configured, the first usable
                                            // address wins. It is written back so later calls look
                                            // for an exact match to it.
                                            if (_networkBindAddress.Length == 0)
                                            {
                                                _networkBindAddress = _iPInfo.Address.ToString();
                                                found = true;
                                                break;
                                            }
                                            else
                                            {
                                                if (_iPInfo.Address.ToString() == _networkBindAddress)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    IPAddress bindAddr;
                                                    if (IPAddress.TryParse(_networkBindAddress, out bindAddr)) //bindby address (what channel to use)
                                                    {
                                                        // Determine best match adapter.
                                                        var bindIpBytes = bindAddr.GetAddressBytes();//get the bytes from requested channel addr
                                                        for (var i = 0; i < 4; i++)
                                                        {
                                                            if (curIpBytes[i] == bindIpBytes[i])//compare each byte for requested IP
                                                            {
                                                                if (i > bestMatchVal)
                                                                {
                                                                    bestMatchAddr = _iPInfo.Address.ToString();
                                                                    bestMatchInfo = _iPInfo;
                                                                    bestMatchVal = i;
                                                                    break;
                                                                }
                                                            }
                                                            else if (bestMatchVal == 0 && i == 0 && bestMatchAddr == null)
                                                            {
                                                                bestMatchAddr = bindAddr.ToString();
                                                                bestMatchInfo = _iPInfo;
                                                            }
                                                            else
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A null entry in the address list ends the search at once
                                        // and returns the current result, without applying any
                                        // partial match.
                                        return found;
                                    }
                                    addressIndex++;
                                }
                            }
                        }
                    }
                    adapterIndex++;
                }
            }
            // When there is no exact match, the best partial match replaces the configured bind
            // address. The method returns true, and _iPInfo is set to the chosen address, which
            // the socket binds to.
            if (found == false && bestMatchAddr != null)
            {
                _networkBindAddress = bestMatchAddr;
                _iPInfo = bestMatchInfo;
                found = true;
            }
            return found;
        }
	#endregion

}
