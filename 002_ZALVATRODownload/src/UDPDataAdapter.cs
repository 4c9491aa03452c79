using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using static Logging;

namespace ZalvaTro.Download
{
    public class UDPDataAdapter : PlayerStateMachine, IDataAdapter
    {
        /// <summary>
        /// State ids for MainProcessLoop; _currentState holds them as ints, and
        /// GetCurrentStateInner turns the value back into one of these names.
        /// </summary>
        protected enum ProcessStateIDs
        {
            DetermineURITypeAndSetTimeouts = 0,
            SetUpUDPDataRetrieval,
            RetrieveUDPData,
            ShutDownUDPRetrieval,
            EndState
        }

        /// <summary>
        /// Result of one step: Working leaves the loop in the same state for another pass, Complete
        /// advances to the next state, and Fail routes to shutdown.
        /// </summary>
        protected enum StepStatus
        {
            Fail = -1,
            Working = 0,
            Complete = 1
        }

        /// <summary>
        /// Latest received datagram. Each receive replaces it with a new array rather than filling
        /// it in place, and it stays null until the first datagram arrives.
        /// </summary>
        private byte[] _payload;
        private string _adapterName = String.Empty;
        private DateTime _lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Port used when the source string has no port or its port text does not parse as a
        /// ushort; otherwise IsUriUdp overwrites it.
        /// </summary>
        private ushort _uDPPort = 14001;
        private string _URIString = String.Empty;
        /// <summary>
        /// Local address to bind to. When empty, GetEthernetInformation fills it with the first
        /// usable interface address; when it is set but not present on any interface, the closest
        /// prefix match replaces it.
        /// </summary>
        private string _networkBindAddress = "";

        private IPAddress _srcIpAddress;
        /// <summary>
        /// True when the first IPv4 byte is 224 through 239; it makes setup join the multicast
        /// group and shutdown drop it.
        /// </summary>
        private bool _isMulticastAddress;
        /// <summary>
        /// Local endpoint used for Bind; EndReceive later writes each sender's address into it
        /// through its ref parameter.
        /// </summary>
        private IPEndPoint _endPoint;
        private UdpClient _udpClient;
        /// <summary>
        /// Loop flag read by the state-machine thread and written by Start and EndState, hence
        /// volatile.
        /// </summary>
        volatile bool _working;
        /// <summary>
        /// Address record used as the bind address once GetEthernetInformation has chosen it;
        /// during the search it holds whichever entry is being examined.
        /// </summary>
        private UnicastIPAddressInformation _iPInfo;

        #region Public Methods
        /// <summary>
        /// Accepts the source only when IsUriUdp parses it, which also stores its address,
        /// multicast flag and port; a rejected source clears both the URI and Name and returns
        /// false.
        /// </summary>
        public bool SetSource(string source)
        {
            _URIString = source;

            if (!IsUriUdp)
            {
                _URIString = String.Empty;
                _adapterName = String.Empty;
                return false;
            }

            _adapterName = _URIString;
            return true;
        }

        /// <summary>
        /// Hands out the stored array itself, so the caller sees the same bytes until the next
        /// datagram replaces the reference. With no datagram yet it returns false, a null payload
        /// and the byte-array type name as the description.
        /// </summary>
        public bool GetPayload(out string payloadDescription, out object payload, out DateTime lastUpdateTime)
        {
            if (_payload == null)
            {
                payloadDescription = (new byte[1]).GetType().ToString();
                payload = null;
                lastUpdateTime = _lastUpdateTime;
                return false;
            }
            payloadDescription = _payload.GetType().ToString();
            payload = _payload;
            lastUpdateTime = _lastUpdateTime;
            return true;
        }

        /// <summary>
        /// Same as GetPayload but returns a Clone of the array, so the caller can change it without
        /// touching the adapter's copy.
        /// </summary>
        public bool GetPayloadCopy(out string payloadDescription, out object payload, out DateTime lastUpdateTime)
        {
            if (_payload == null)
            {
                payloadDescription = (new byte[1]).GetType().ToString();
                payload = null;
                lastUpdateTime = _lastUpdateTime;
                return false;
            }
            payloadDescription = _payload.GetType().ToString();
            payload = _payload.Clone();
            lastUpdateTime = _lastUpdateTime;
            return true;
        }

        public string Name
        {
            get { return _adapterName; }
        }

        public override bool Start()
        {
            // _working must be true before the loop begins, or MainProcessLoop's while condition
            // ends the loop at once.
            _working = true;

            return base.Start();
        }

        //Get Current State (override for the StateMachine class)
        protected override void GetCurrentStateInner(out int stateID, out string stateDescription)
        {
            stateID = _currentState;
            stateDescription = "Unknown";

            try
            {
                // Maps the int state to its ProcessStateIDs name; the catch keeps "Unknown" should
                // the lookup throw.
                string stateName = Enum.GetName(typeof(ProcessStateIDs), _currentState);
                stateDescription = stateName;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs one state per pass and then waits on _exitRequestEvent for up to
        /// _threadSleepInterval milliseconds. ReceiveCallback sets that event, so a new datagram
        /// can end the wait early.
        /// </summary>
        protected override void MainProcessLoop()
        {
            if (ProcessStates == null)
            {
                throw new Exception("Process States were uninitialized. State machine cannot start.");
            }
            while (_working)
            {
                // Cleared at the top of each pass so that only a signal raised during this pass
                // shortens the following wait.
                _exitRequestEvent.Reset();

                switch (_currentState)
                {
                    case (int)ProcessStateIDs.DetermineURITypeAndSetTimeouts:
                        // Re-parses the source on every pass and stays here until it is a UDP URI;
                        // a non-UDP source leaves this state only on an exit request.
                        if (IsUriUdp)
                        {
                            _currentState = (int)ProcessStateIDs.SetUpUDPDataRetrieval;
                        }
                        else if (_exitRequest)
                        {
                            _currentState = (int)ProcessStateIDs.EndState;
                        }
                        break;
                    case (int)ProcessStateIDs.SetUpUDPDataRetrieval:
                        {
                            // SetUpUDPRetrieval returns only Fail or Complete; a Working result
                            // would leave the state unchanged and retry on the next pass.
                            StepStatus retVal = SetUpUDPRetrieval();
                            switch (retVal)
                            {
                                case StepStatus.Fail:
                                    _currentState = (int)ProcessStateIDs.ShutDownUDPRetrieval;
                                    break;
                                case StepStatus.Complete:
                                    _currentState = (int)ProcessStateIDs.RetrieveUDPData;
                                    break;
                            }
                        }
                        break;

                    case (int)ProcessStateIDs.RetrieveUDPData:
                        // While receiving, the loop wakes at least every 250 ms to check for an
                        // exit request.
                        _threadSleepInterval = 250;

                        if (RetrieveUDPData() == StepStatus.Fail)
                        {
                            _currentState = (int)ProcessStateIDs.ShutDownUDPRetrieval;
                        }
                        // Checked after the step so that an exit request wins over the retrieval
                        // result; the zero interval lets shutdown run on the next pass without
                        // waiting.
                        if (_exitRequest)
                        {
                            _currentState = (int)ProcessStateIDs.ShutDownUDPRetrieval;
                            _threadSleepInterval = 0;
                        }
                        break;

                    case (int)ProcessStateIDs.ShutDownUDPRetrieval:
                        // close down Ethernet port for UDP Retrieval
                        ShutdownUDPRetrieval();
                        _currentState = (int)ProcessStateIDs.EndState;
                        break;

                    case (int)ProcessStateIDs.EndState:
                        // The loop still makes one final wait after this before the while test
                        // ends it.
                        RequestExit();
                        _working = false;
                        break;
                }


                // Call inherited WaitOne method
                _exitRequestEvent.WaitOne(_threadSleepInterval);
            }
        }

        protected bool IsUriUdp     // checks switch for "udp://" at the beginning of the URL
        {
            get
            {
                try
                {
                    bool isUDP = false;

                    string udpSwitch = _URIString.ToUpper();
                    udpSwitch = udpSwitch.Trim();
                    if (udpSwitch.StartsWith("UDP://"))
                    {
                        // find the first //
                        int index = udpSwitch.IndexOf("//");
                        if (index > -1)
                        {

                            // find first colon after //
                            int index2 = udpSwitch.IndexOf(":", index + 1);
                            string tmpString;
                            if (index2 > -1)
                            {
                                // we found the colon, so just take the address before it
                                tmpString = udpSwitch.Substring(index + 2, index2 - (index + 2));
                            }
                            else
                            {
                                // no colon, so we just have an address
                                tmpString = udpSwitch.Substring(index + 2);

                                // account for trailing slash in string
                                if (tmpString.EndsWith("/"))
                                {
                                    tmpString = tmpString.Substring(0, tmpString.Length - 1);
                                }
                            }

                            // check for multicast address
                            _srcIpAddress = IPAddress.Parse(tmpString);
                            byte[] ipNum = _srcIpAddress.GetAddressBytes();
                            _isMulticastAddress = false;
                            if (ipNum[0] > 0xdf && ipNum[0] < 0xf0)
                            {
                                _isMulticastAddress = true;
                            }

                            isUDP = true;

                            // Trailing slashes are removed before the port is parsed; a missing or
                            // unparsable port keeps _uDPPort as it was.
                            if (index2 > -1 && ushort.TryParse(udpSwitch.Substring(index2 + 1).Replace("/", string.Empty), out ushort port))
                            {
                                _uDPPort = port;
                            }
                        }
                        else
                        {
                            isUDP = false;
                        }
                    }

                    return isUDP;
                }
                catch (Exception)
                {

                    // Any parse error, such as a host that is not a literal IP address, makes the
                    // source count as not UDP.
                    return false;
                }
            }
        }

        /// <summary>
        /// Data arrives through ReceiveCallback, not here; this step only resets the wake event and
        /// reports Working, so the loop stays in RetrieveUDPData.
        /// </summary>
        private StepStatus RetrieveUDPData()
        {
            try
            {
                // Initialize Exit Event
                _exitRequestEvent.Reset();

                return StepStatus.Working;
            }
            catch (Exception)
            {
                return StepStatus.Fail;
            }
        }

        // get a list of active interfaces, then do a basic compare of the interface to the binding address in the player config
        protected bool GetEthernetInformation()
        {
            // Returns true with _iPInfo and _networkBindAddress set to the chosen local address.
            // Only interfaces that are up and are Ethernet or 802.11 are searched, and the first
            // exact match of the bind address ends the search; failing that, the best prefix
            // candidate is used.
            bool addressFound = false;
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();   // get all nics on the client

            // Get NIC information
            if (nics.Length == 0)
            {
                return addressFound;
            }
            // enumerate through all of the NIC's that have been found
            int idx = 0;
            IPInterfaceProperties ipAdapterProps;
            string subscribeString = null;
            UnicastIPAddressInformation subscribeInfo = null;
            int highestMatchingByteAt = -1;
            // The outer loop stops once addressFound is true; it is only set just before a break
            // out of the address loop.
            for (; !addressFound && idx < nics.Count(); idx++)
            {
                ipAdapterProps = nics[idx].GetIPProperties();
                if (ipAdapterProps != null)
                {
                    int idy = 0;
                    // only Ethernet and wireless interfaces that are up are considered
                    if (nics[idx].NetworkInterfaceType != NetworkInterfaceType.Ethernet && nics[idx].NetworkInterfaceType != NetworkInterfaceType.Wireless80211 || nics[idx].OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    // check all the unicast information of this NIC
                    for (; idy < ipAdapterProps.UnicastAddresses.Count(); idy++)
                    {
                        // A null entry ends the whole search at once, without the prefix fallback
                        // below.
                        _iPInfo = ipAdapterProps.UnicastAddresses[idy];
                        if (_iPInfo == null)
                        {
                            return addressFound;
                        }

                        if (IPAddress.Any.Equals(_iPInfo.IPv4Mask))
                        {
                            continue;
                        }

                        // With no configured bind address, the first usable address is taken and
                        // remembered, so later calls look for that exact address.
                        if (_networkBindAddress.Length == 0)
                        {
                            _networkBindAddress = _iPInfo.Address.ToString();
                            addressFound = true;
                            break;
                        }

                        if (_iPInfo.Address.ToString() == _networkBindAddress)
                        {
                            addressFound = true;
                            break;
                        }


                        if (IPAddress.TryParse(_networkBindAddress, out IPAddress bindAddress))
                        {
                            var iPInfoBytes = _iPInfo.Address.GetAddressBytes();
                            var networkBindAddressBytes = bindAddress.GetAddressBytes();
                            for (int currentByte = 0; currentByte < 4; currentByte++)
                            {
                                if (iPInfoBytes[currentByte] == networkBindAddressBytes[currentByte])
                                {
                                    if (currentByte <= highestMatchingByteAt)
                                    {
                                        continue;
                                    }
                                    subscribeString = _iPInfo.Address.ToString();
                                    subscribeInfo = _iPInfo;
                                    highestMatchingByteAt = currentByte;
                                    break;
                                }

                                if (highestMatchingByteAt != 0 || currentByte != 0 || subscribeString != null)
                                {
                                    break;
                                }

                                // no matches, default to first sample
                                subscribeString = bindAddress.ToString();
                                subscribeInfo = _iPInfo;
                            }
                        }
                    }

                }
            }
            // When the fallback is used, _iPInfo is set to the address it chose, and
            // SetUpUDPRetrieval binds to _iPInfo.
            if (!addressFound)
            {
                if (subscribeString != null)
                {
                    _networkBindAddress = subscribeString;
                    _iPInfo = subscribeInfo;
                    addressFound = true;
                }
            }
            return addressFound;
        }

        protected StepStatus SetUpUDPRetrieval()
        {
            try
            {
                // Fails the step before any socket is created when no usable local address was
                // found.
                if (!GetEthernetInformation())
                {
                    return StepStatus.Fail;
                }
                // created endpoint to listen to, do not use localhost, as it will not work with multicast addresses
                _endPoint = new IPEndPoint(_iPInfo.Address, (int)_uDPPort);
                _udpClient = new UdpClient();           // create new UDP client
                _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);   // very important, allows UDP clients to bind
                // ReuseAddress only affects binds made after it is set, so it must come before
                // this call; the socket listens on the chosen interface address.
                _udpClient.Client.Bind(_endPoint);              // bind to the ethernet port

                // create the callback method to start receiving the udp transmissions
                _udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                // The group is joined after the first BeginReceive is posted; _srcIpAddress is the
                // group address parsed from the source string.
                if (_isMulticastAddress)
                {
                    _udpClient.JoinMulticastGroup(_srcIpAddress);
                }

                return StepStatus.Complete;
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error in UDPDataAdapter while trying to bind to Adapter: {_iPInfo.Address.ToString()}\tPort: {_uDPPort.ToString()} ", ex);
                return StepStatus.Fail;
            }
        }

        /// <summary>
        /// Drops the multicast membership before closing the socket. Closing completes any pending
        /// receive, whose callback then ends on ObjectDisposedException instead of posting another
        /// receive. Errors are only logged, so the state machine still moves on to EndState.
        /// </summary>
        protected void ShutdownUDPRetrieval()
        {
            try
            {
                // Drop Multicast Group (if any)
                if (_isMulticastAddress && _udpClient != null && _srcIpAddress != null && _udpClient != null)
                {
                    _udpClient.DropMulticastGroup(_srcIpAddress);
                }
                // Shutdown UDPClient
                if (_udpClient != null)
                {
                    _udpClient.Close();
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error in Odometer state machine while trying to shut down the ethernet client adapter or port.", ex);
            }
        }

        /// <summary>
        /// Completion callback for BeginReceive. AsyncState carries the adapter, so each call ends
        /// the pending receive, stores the datagram and its local arrival time, wakes the loop and
        /// posts the next receive, which keeps one receive outstanding at a time.
        /// </summary>
        protected virtual void ReceiveCallback(IAsyncResult ar)
        {
            try
            {

                UDPDataAdapter clientAdapter = (UDPDataAdapter)ar.AsyncState;

                // EndReceive also overwrites _endPoint with the sender's endpoint.
                _payload = clientAdapter._udpClient.EndReceive(ar, ref clientAdapter._endPoint);
                _lastUpdateTime = DateTime.Now;
                clientAdapter._exitRequestEvent.Set();          // this must be set so that the thread wakes up if a new message is available, must be here so we dont spin and waste too much CPU

                clientAdapter._udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), clientAdapter);
            }
            catch (ObjectDisposedException)
            {
                return; // ignore, the client was closed during shutdown
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while trying to retrieve the UDP multicast data", ex);
                // A failed receive is re-armed, so later datagrams are still read.
                try
                {
                    _udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

    }
}
