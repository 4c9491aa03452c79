using ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Base for every screen driver. The constructor opens the serial port and starts a worker
    /// thread. Callers only queue operations, and the worker runs them in order through the
    /// abstract monitorSet* methods and polls readStatus when the queue is idle.
    /// </summary>
    public abstract class MonitorControl
    {
        /// <summary>
        /// Locks for data and operation queue
        /// </summary>
        protected System.Threading.Mutex m_dataLock;
        /// <summary>
        /// m_queueLock guards only m_opQueue. Cached status fields are read under m_dataLock, so
        /// queueing a command never waits on a status read.
        /// </summary>
        protected System.Threading.Mutex m_queueLock;
        /// <summary>
        /// Created to help with monitor object creation
        /// </summary>
        protected static System.Threading.Mutex m_createLock = new System.Threading.Mutex();
        /// <summary>
        /// Starts processing loop, notified when an object is added to the m_opQueue list
        /// </summary>
        protected System.Threading.Semaphore m_processSemaphore;

                //enum to hold monitor class operations
        protected enum MonitorControlOp { MonNoOp, MonPowerOp, MonVolOp, MonOSDOp, MonInputOp, MonAutoSetupOp, MonOpFinish = 100 }
        //delegate to hold operation functions (int parm)
        public delegate void doOp(int a_parm);
        //class to hold an operation and its data
        protected class monitorOperation
        {
            /// <summary>
            /// Operation to perform
            /// </summary>
            public MonitorControlOp m_op { get; set; }
            /// <summary>
            /// operation data (like the new power value)
            /// </summary>
            public int m_opData { get; set; }
            /// <summary>
            /// monitorOperation constructor
            /// </summary>
            public monitorOperation(MonitorControlOp a_op, int a_opData)
            {
                // The op code picks the handler in fillOpList. MonOpFinish has no handler and only
                // ends the worker loop.
                m_op = a_op;
                // Meaning depends on the op: 0 or 1 for power and on-screen display, a percent for
                // volume, or the integer value of a MonitorVideoInput.
                m_opData = a_opData;
            }
        };

        /// <summary>
        /// operation queue
        /// </summary>
        protected List<monitorOperation> m_opQueue;

        /// <summary>
        /// logging object
        /// </summary>
        protected EventLog m_EventLog;
        
        /// <summary>
        /// Monitor serial port object to talk to the device
        /// </summary>
        protected MonitorSerialPort m_serialPort;
        /// <summary>
        /// processing thread, processes queued operations
        /// </summary>
        protected System.Threading.Thread m_processThread;

        /// <summary>
        /// function callback, used to notifiy application on change
        /// </summary>
        protected System.Action m_callback;
        /// <summary>
        /// Serial port information variables
        /// </summary>
        protected string m_portName;
        /// <summary>
        /// These values are copied onto the port once, in the constructor, before it is opened.
        /// Changing them later does not reconfigure the port.
        /// </summary>
        protected int m_baudRate;
        protected int m_dataBits;
        protected System.IO.Ports.StopBits m_stopBits;
        protected System.IO.Ports.Parity m_parity;
        protected int m_readTimeout;
        /// <summary>
        /// log directory
        /// </summary>
        protected string m_logDir;

        /// <summary>
        /// Status and monitor internals
        /// </summary>
        protected volatile bool m_noStatus;
        /// <summary>
        /// The worker reads and clears this each pass, so a change set between passes is still seen
        /// once.
        /// </summary>
        protected volatile bool m_statusChanged;
        /// <summary>
        /// Stored as given with no range check. Drivers that address a screen by ID read it from
        /// here.
        /// </summary>
        protected volatile int m_setID;
        protected volatile bool m_connected;
        protected volatile bool m_power;
        protected volatile int m_volPercent;
        /// <summary>
        /// Held as the enum cast to int in the queue, and cast back by the driver's
        /// monitorSetInput.
        /// </summary>
        protected volatile MonitorVideoInput m_monitorInput;
        protected volatile string m_serialNumber;
        /// <summary>
        /// Starts true in the constructor, so the screen's menu is assumed enabled until a status
        /// read says otherwise.
        /// </summary>
        protected volatile bool m_OSD;


        /// <summary>
        /// Setting the ID takes effect at once and is logged. Unlike the other setters it is not
        /// queued.
        /// </summary>
        public int setID
        {
            get
            {
                return m_setID;
            }
            set
            {
                // Not queued: the next command or status read that uses the ID sees the new value.
                setMonitorId(value);
            }
        }

        /// <summary>
        /// Each driver answers this from its own list of inputs. Nothing is sent to the screen.
        /// </summary>
        public abstract bool isInputAvailable(MonitorVideoInput a_input);

        /// <summary>
        /// is the monitor connected (valid status can be read)
        /// </summary>
        public bool connected
        {
            get
            {
                bool conn;
                // Getters return the last cached status. Setters only queue a command, so a read
                // straight after a set can still return the old value.
                using (new MutexLock(m_dataLock))
                {
                    conn = m_connected;
                }
                return conn;
            }
        }

        /// <summary>
        /// Is the monitor power ON
        /// </summary>
        public bool power
        {
            get
            {
                bool power;
                using (new MutexLock(m_dataLock))
                {
                    power = m_power;
                }
                return power;
            }
            set
            {
                // Returns as soon as the command is queued. The cached value changes only when the
                // driver updates it.
                setPower(value);
            }
        }

        /// <summary>
        /// Current monitor volume
        /// </summary>
        public int volumePercent
        {
            get
            {
                int vol;
                using (new MutexLock(m_dataLock))
                {
                    vol = m_volPercent;
                }
                return vol;
            }
            set
            {
                // The value is passed through unchanged here. Any clamping or scaling is left to
                // the caller or the driver.
                setVolume(value);
            }
        }

        /// <summary>
        /// Current monitor input
        /// </summary>
        public MonitorVideoInput monitorInput
        {
            get
            {
                MonitorVideoInput input;
                using (new MutexLock(m_dataLock))
                {
                    input = m_monitorInput;
                }
                return input;
            }
            set
            {
                setMonitorInput(value);
            }
        }

        /// <summary>
        /// Monitor Serial Number
        /// </summary>
        public string serialNumber
        {
            get
            {
                string serial;
                using (new MutexLock(m_dataLock))
                {
                    serial = m_serialNumber;
                }
                return serial;
            }
        }

        /// <summary>
        /// Monitor On Screen Display
        /// </summary>
        public bool OSD
        {
            get
            {
                bool OSD;
                using (new MutexLock(m_dataLock))
                {
                    OSD = m_OSD;
                }
                return OSD;
            }
            set
            {
                setOnScreenDisplay(value);
            }
        }

        /// <summary>
        /// operation queue count
        /// </summary>
        public int queueCount
        {
            get
            {
                int count;
                using (new MutexLock(m_dataLock))
                {
                    count = m_opQueue.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// subclass constructor
        /// </summary>
        protected MonitorControl(string a_portName, int a_baud, byte a_dataBits, System.IO.Ports.Parity a_parity, System.IO.Ports.StopBits a_stopBits, int a_readTimeout, string a_logDir, Action a_callback)
        {
            // Derived constructors pass the fixed line settings for their screen model.
            m_portName = a_portName;
            m_baudRate = a_baud;
            m_dataBits = a_dataBits;
            m_parity = a_parity;
            m_stopBits = a_stopBits;
            m_readTimeout = a_readTimeout;
            m_logDir = a_logDir;
            // An empty or null log directory falls back to a fixed default path.
            if (String.IsNullOrEmpty(a_logDir))
            {
                m_logDir = "C:\\FWIRS232LogFiles";           
            }

            m_connected = false;
            m_power = false;
            m_volPercent = 0;
            m_setID = 0;
            m_serialNumber = String.Empty;
            m_OSD = true;
            m_statusChanged = false;
            // Starts true, so the worker skips readStatus until a driver clears this flag.
            m_noStatus = true;

            m_dataLock = new System.Threading.Mutex();
            m_queueLock = new System.Threading.Mutex();

            // Starts at 0, so the worker blocks until an operation is queued or 500 ms pass. Each
            // addQueue adds one release, up to a maximum of 100.
            m_processSemaphore = new System.Threading.Semaphore(0, 100);
            m_opQueue = new List<monitorOperation>();
            m_EventLog = new EventLog("FWMC", "txt", 7, m_logDir);
            m_serialPort = new MonitorSerialPort(m_portName, m_logDir);
            m_serialPort.BaudRate = m_baudRate;
            m_serialPort.DataBits = m_dataBits;
            m_serialPort.Parity = m_parity;
            m_serialPort.StopBits = m_stopBits;
            m_serialPort.ReadTimeout = m_readTimeout;
            // Retries opening the port for up to 30 seconds, so construction can block that long.
            // If the port never opens, construction still finishes and isOpen() returns false.
            m_serialPort.OpenAndInitLog();


            m_callback = a_callback;
            // The thread starts last, after the queue, locks, log and port all exist, because
            // process() uses every one of them.
            m_processThread = new System.Threading.Thread(process);
            m_processThread.Start();

        }
        /// <summary>
        /// shuts down the monitor control process
        /// </summary>
        protected void ShutDown()
        {
            // Clearing the queue drops pending commands, so the worker meets MonOpFinish on its
            // next pass.
            addQueue(MonitorControlOp.MonOpFinish, 0, true);

            // Waits at most about 2 s (10 × 200 ms) for the worker to exit. The port is closed
            // afterwards whether or not the worker has stopped.
            for(int i = 0; m_processThread.IsAlive && (i < 10); i++)
                System.Threading.Thread.Sleep(200);

            m_serialPort.Finish();

            m_EventLog.Done = true;

        }

        /// <summary>
        /// are we talking to the device (serial port is open)
        /// </summary>
        public bool isOpen()
        {
            // Null-checked for a driver whose construction did not get as far as creating the
            // port.
            if (m_serialPort == null) return false;

            return m_serialPort.IsOpen;
        }
        /// <summary>
        /// add an operation to the queue
        /// </summary>
        protected void addQueue(MonitorControlOp a_op, int a_val, bool a_clear)
        {
            monitorOperation newOperation = new monitorOperation(a_op, a_val);
            // lock operation queue
            using (new MutexLock(m_queueLock))
            {
                // a_clear drops every pending operation before adding the new one. Only ShutDown
                // uses it.
                if (a_clear)
                    m_opQueue.Clear();
                m_opQueue.Add(newOperation);
            }
            // Released after the lock is let go, so the worker, once woken, can take the queue
            // lock at once.
            m_processSemaphore.ReleaseIfNotFull();
        }

        /// <summary>
        /// Change monitor power
        /// </summary>
        protected void setPower(bool a_powerOn)
        {
            // Encoded as 1 or 0 because a queued operation only carries an int.
            int val = a_powerOn ? 1 : 0;
            m_EventLog.LogLine("Setting Power " + (a_powerOn ? "ON" : "OFF"));
            addQueue(MonitorControlOp.MonPowerOp, val, false);
        }

        /// <summary>
        /// Set monitor volume percent
        /// </summary>
        protected void setVolume(int a_volumePercent)
        {
            m_EventLog.LogLine("Setting Volume To " + a_volumePercent.ToString() + "%");
            addQueue(MonitorControlOp.MonVolOp, a_volumePercent, false);
        }

        /// <summary>
        /// Set monitor On Screen Display
        /// </summary>
        protected void setOnScreenDisplay(bool a_enable)
        {
            int val = a_enable ? 1 : 0;
            m_EventLog.LogLine("Setting On Screen Display To " + (a_enable ? "ON" : "OFF"));
            addQueue(MonitorControlOp.MonOSDOp, val, false);
        }

        /// <summary>
        /// Set Monitor Physical Input
        /// </summary>
        protected void setMonitorInput(MonitorVideoInput a_monitorInput)
        {
            m_EventLog.LogLine("Setting Monitor Input To " + a_monitorInput.ToString());
            // The enum travels as its integer value and must be cast back in the driver.
            addQueue(MonitorControlOp.MonInputOp, (int)a_monitorInput, false);
        }

        /// <summary>
        /// reset monitor
        /// </summary>
        public void autoSetupMonitor()
        {
            m_EventLog.LogLine("Resetting Monitor");
            addQueue(MonitorControlOp.MonAutoSetupOp, 0, false);
        }
        /// <summary>
        /// process thread process
        /// </summary>
        protected void process()
        {
            // Cleared only by MonOpFinish.
            bool foreverFlag = true;
            // Starts at construction, so the first status poll comes about 2 s after the worker
            // starts.
            DateTime lastCommandTime = DateTime.Now;
            // Built once per worker thread. An op code with no entry is skipped without error.
            Dictionary<MonitorControlOp, doOp> opMap = fillOpList();
            bool doStatus = false;
            // forever loop
            while (foreverFlag)
            {
                List<monitorOperation> opList = null;
                // wait for an operation (or time out)
                m_processSemaphore.WaitOne(500);
                // lock the status info
                using (new MutexLock(m_dataLock))
                {
                    // OR-ed in so that a change seen in any pass stays recorded until the callback
                    // runs.
                    doStatus |= m_statusChanged;
                    m_statusChanged = false;
                }
                // notify the application of a status change (on the worker thread, not the
                // caller's thread)
                if (doStatus && m_callback != null)
                {
                    doStatus = false;
                    m_callback();
                }
                // lock the queue to see if there is any operations
                using (new MutexLock(m_queueLock))
                {
                    if (m_opQueue.Count > 0)
                    {
                        // Taking a snapshot lets callers keep queueing while slow serial commands
                        // run. Operations added meanwhile wait for the next pass.
                        opList = new List<monitorOperation>();
                        // duplicate the info because we don't want to lock the queue while we execute the operation because it could potentially never release the lock
                        foreach (monitorOperation aOp in m_opQueue)
                        {
                            opList.Add(aOp);
                        }
                        // clear the queue
                        m_opQueue.Clear();
                    }
                }
                // operations to do?
                if (opList == null || opList.Count == 0)
                {
                    // Status is polled only after 2 s with no queued work, so a steady stream of
                    // commands delays polling.
                    if (lastCommandTime.AddSeconds(2) < DateTime.Now)
                    {
                        if (!m_noStatus)
                        {
                            readStatus();
                        }
                       // The timer is reset even when status is skipped, so polls stay at least 2
                       // s apart.
                       lastCommandTime = DateTime.Now;
                    
                    }
                    continue;
                }
                foreach (monitorOperation aOp in opList)
                {
                    // finished?
                    if (aOp.m_op == MonitorControlOp.MonOpFinish)
                    {
                        // Operations after MonOpFinish in the same snapshot are dropped. ShutDown
                        // clears the queue, so normally none are there.
                        foreverFlag = false;
                        break;
                    }
                    // execute the operation
                    doOp opFunc;
                    // Handlers run on this thread in queue order. A handler that blocks holds up
                    // every later operation and the status polling.
                    if (opMap.TryGetValue(aOp.m_op, out opFunc))
                    {
                        opFunc(aOp.m_opData);
                    }
                }
                // clear the list
                opList.Clear();


            }
        }
        /// <summary>
        /// set monitor identifier (used for monitors that retain an ID)
        /// </summary>
        protected void setMonitorId(int a_id)
        {
            m_EventLog.LogLine("Setting Monitor ID to " + a_id.ToString());
            m_setID = a_id;
        }
        /// <summary>
        /// Fills the opcode -> function delegate map
        /// </summary>
        protected Dictionary<MonitorControlOp, doOp> fillOpList()
        {
            // MonOpFinish is left out on purpose: the loop handles it before looking up a handler.
            Dictionary<MonitorControlOp, doOp> opMap = new Dictionary<MonitorControlOp, doOp>(){{MonitorControlOp.MonNoOp,monitorNoOp},
                                                                                                 {MonitorControlOp.MonPowerOp,monitorSetPower},
                                                                                                 {MonitorControlOp.MonInputOp,monitorSetInput},
                                                                                                 {MonitorControlOp.MonOSDOp,monitorSetOSD},
                                                                                                 {MonitorControlOp.MonVolOp,monitorSetVolume},
                                                                                                 {MonitorControlOp.MonAutoSetupOp,monitorAutoSetup}};
            return opMap;
        }

        /// <summary>
        /// No operation doOp
        /// </summary>
        protected void monitorNoOp(int a_val)
        {
        }

        /// <summary>
        /// Returns null for a display type with no case below. m_createLock makes creation one at a
        /// time, so two drivers never try to open ports at the same moment.
        /// </summary>
        public static MonitorControl makeMonitorControlObject(string a_portName, MachineDisplayType a_type, int a_id, string a_logDir, Action a_callback)
        {
            MonitorControl monitorControlInterface = null;

            using (new MutexLock(m_createLock))
            {
                switch (a_type)
                {
                    case MachineDisplayType.Lg:
                        monitorControlInterface = new LGMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.Nec:
                        monitorControlInterface = new NECMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.Olevia:
                        monitorControlInterface = new OleviaMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.Samsung:
                        monitorControlInterface = new Samsung400PSMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.SharpAquos:
                        monitorControlInterface = new SharpAquosLCDXX65UMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.Sony:
                        monitorControlInterface = new SonyMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.PanelWorx:
                        monitorControlInterface = new PanelWorxMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.SharpPNE:
                        monitorControlInterface = new SharpPNEMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.SharpPNEVideowall:
                        monitorControlInterface = new SharpPNEVideoWallMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.SunBrite:
                        monitorControlInterface = new SunBriteMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                    case MachineDisplayType.Chilin:
                        monitorControlInterface = new ChilinMonitorControl(a_portName, a_id, a_logDir, a_callback);
                        break;
                }
            }
            return monitorControlInterface;
            
        }

        protected abstract void monitorSetPower(int a_val);
        protected abstract void monitorSetInput(int a_val);
        protected abstract void monitorSetOSD(int a_val);
        protected abstract void monitorSetVolume(int a_val);
        protected abstract void monitorAutoSetup(int a_val);
        protected abstract void readStatus();

        /// <summary>
        /// Each driver implements its own shutdown, which is expected to end the worker and close
        /// the port.
        /// </summary>
        public abstract void closeMonitor();
    }
}
