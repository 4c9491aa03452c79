/*
 * Drives a Hauppauge capture COM server as a single TV tuner adapter. The constructor picks a
 * device model and source from the content's tuner and input types and sends SetCaptureDevice, and
 * a positive reply enables playback. Start and Stop each queue a long-running task. AsyncStart
 * sets the source, channel and volume and calls Play, while AsyncStop calls Stop on the server,
 * and each waits up to 10 seconds for the other's running task. Every server call is made under
 * the caller-supplied _comServerLock, and _playStatus tracks playback between these tasks. Static
 * caches hold the input format names, and a static field keeps the last adapter built.
 */
using ContentManager.DataModel;
using ZalvaTroTvCapLib;
using static Logging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ZalvaTro.PlayerViewTv
{
    /// <summary>
    /// Tuning happens once, in the constructor. After that only the source, channel, volume and
    /// play state change, and Dispose drops the server reference so later calls reach no device.
    /// </summary>
    public class HauppaugeVideoAdapter : ITvTunerAdapter
    {

        #region unmanaged
        /// <summary>
        /// Win32 kernel32 imports, with handles passed and returned as uint. SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code after a call.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CloseHandle")][return: MarshalAs(UnmanagedType.VariantBool)]
        internal static extern bool CloseHandle(uint hHandle);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetLastError")]
        internal static extern uint GetLastError();

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateSemaphore")]
        internal static extern uint CreateSemaphore(SecurityAttributes auth, int initialCount, int maximumCount, string name);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "WaitForSingleObject")]
        internal static extern uint WaitForSingleObject(uint hHandle, uint dwMilliseconds);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "ReleaseSemaphore")][return: MarshalAs(UnmanagedType.VariantBool)]
        internal static extern bool ReleaseSemaphore(uint hHandle, int lReleaseCount, out int lpPreviousCount);

        /// <summary>
        /// File-mapping imports return the mapping handle or view address as IntPtr, which is
        /// IntPtr.Zero when the Win32 call fails.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet=CharSet.Unicode, EntryPoint="CreateFileMapping")]
        internal static extern IntPtr CreateFileMapping(uint hFile, SecurityAttributes lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenFileMapping")]
        internal static extern IntPtr OpenFileMapping(uint dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "MapViewOfFile")]
        internal static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "UnmapViewOfFile")][return: MarshalAs(UnmanagedType.VariantBool)]
        internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        /// <summary>
        /// Binds the C runtime memcpy with the cdecl convention. It copies length bytes, returns
        /// the destination pointer, and needs the two regions not to overlap.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* CopyMemory(void* pDest, void* pSrc, uint length);

        #endregion unmanaged

        #region structures and delegates
        /// <summary>
        /// Sequential layout makes the three fields marshal in the SECURITY_ATTRIBUTES order:
        /// length, descriptor, then inherit flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
            internal class SecurityAttributes
            {
                private uint nLegnth = 12;
                private object lpSecurityDescriptor;
                [MarshalAs(UnmanagedType.VariantBool)]
                private bool bInheritHandle = true;

                public SecurityAttributes(object securityDescriptor)
                {
                    this.lpSecurityDescriptor = securityDescriptor;
                }
            }

        /// <summary>
        /// These values equal the Win32 page-protection flags PAGE_READONLY and PAGE_READWRITE used
        /// by CreateFileMapping's flProtect.
        /// </summary>
        internal enum FileAccess : int
        {
            ReadOnly = 0x0002,
            ReadWrite = 0x0004
        }

        /// <summary>
        /// Desired-access flags for OpenFileMapping and MapViewOfFile. FileMapAllAccess sets the
        /// low five bits, which include the three flags above it.
        /// </summary>
        public enum MapAccess : int
        { 
            FileMapCopy = 0x0001,
            FileMapWrite = 0x0002,
            FileMapRead = 0x0004,
            FileMapAllAccess = 0x001f
        }
        #endregion structures and delegates

        #region events and delegates
        /// <summary>
        /// Raised by AsyncStart on its worker thread right after Play, while _comServerLock is
        /// still held, so handlers must not wait on code that needs that lock.
        /// </summary>
        public event BeginListeningForFrames BeginFrameListen;
        public delegate void BeginListeningForFrames();
        public delegate void GraphConstructionComplete();
        #endregion events and delegates

        #region Members
        /// <summary>
        /// Becomes true at the end of an AsyncStart that threw nothing. No code here sets it back
        /// to false.
        /// </summary>
        public bool GraphConstructed { get; set; }
        /// <summary>
        /// Static and overwritten by every constructor, so it holds the most recently built adapter
        /// across all instances. Disposing that adapter does not clear it.
        /// </summary>
        private static ITvTunerAdapter _tunerInstance;
        /// <summary>
        /// AsyncStop holds this for its whole wait-and-stop sequence, and AsyncStart does not take
        /// it. Because it is public, outside code holding it delays any stop.
        /// </summary>
        public object RenderLock = new object();

        protected byte _sourceIndex = 0;
        /// <summary>
        /// AsyncStart fills this from the content's InputFormat and passes it to SetCaptureSource
        /// along with the source type.
        /// </summary>
        protected byte _formatIndex = 0;
        /// <summary>
        /// Kept as an int but exposed and sent as a byte level. It starts at 100.
        /// </summary>
        private int _Volume = 100;

        /// <summary>
        /// the Hauppauge capture com server object
        /// </summary>
        private ICapture _captureComServer;
        /// <summary>
        /// Task for executing Start on thread pools
        /// </summary>
        private Task _startTask;
        /// <summary>
        /// Task for executing Stop on thread pools
        /// </summary>
        private Task _stopTask;
        /// <summary>
        /// lock object for _captureComServer instance
        /// </summary>
        private object _comServerLock;
        /// <summary>
        /// AsyncStart moves this from Stopped to StartingPlay to Playing. It returns to Stopped
        /// when a start fails or in AsyncStop, and Start only acts when it reads Stopped.
        /// </summary>
        private PlayStatus _playStatus = PlayStatus.Stopped;
        /// <summary>
        /// Set only in the constructor, and only when the tune routine got a positive reply. Start
        /// and Stop do nothing while it is false.
        /// </summary>
        private bool _CanPlay = false;
        private TvContent _Content;

        /// <summary>
        /// Value of the "Select Format" entry, and the format index used when the content's
        /// InputFormat is out of range.
        /// </summary>
        public const byte FORMAT_UNUSED = 0;
        /// <summary>
        /// HauppaugeVideoSettings uses this and DEFAULT_FORMAT as the starting values of its
        /// InputSource and CaptureFormat fields.
        /// </summary>
        public const string DEFAULT_INPUT_SOURCE = "ATSC/QAM Tuner";
        public const string DEFAULT_FORMAT = "HD720p 59.94 fps (US)";

        /**
         * Enum matches Hauppauge order so doesn't have to change in the runtime.
         * Updates should be placed at the end of the enum
         */
        private enum TUNER_MODEL
        {
            UNKNOWN_TUNER = -1,
            HAUPPAUGEHVR950_ANALOG = 0,
            HAUPPAUGEHVR950_DIGITAL,
            HAUPPAUGE_COLOSSUS,
            HAUPPAUGE_HDPVR2,
            HAUPPAUGEHVR955_ANALOG,
            HAUPPAUGEHVR955_DIGITAL,
            BLACKMAGIC_INTENSITY_PRO_SHUTTLE,
            /// <summary>
            /// Counts the models before it: 0 through 6 give this member the value 7.
            /// </summary>
            TOTAL_TUNERS
        };

        /// <summary>
        /// The order matches the literal first argument AsyncStart passes to SetChannelNumbers: 0
        /// for ATSC, 1 for QAM and 2 for NTSC.
        /// </summary>
        private enum TUNE_REQUEST_TYPE
        {
            TUNEREQUEST_TYPE_ATSC = 0,
            TUNEREQUEST_TYPE_QAM,
            TUNEREQUEST_TYPE_NTSC
        };

        /// <summary>
        /// Numbering starts at 1, so VS_TVTUNER is 1 and VS_QAM is 7. Members are cast to byte for
        /// SetCaptureDevice and SetCaptureSource.
        /// </summary>
        private enum VIDEO_SOURCE_TYPE
        {
            VS_TVTUNER = 1,
            VS_SVIDEO,
            VS_COMPOSITE,
            VS_COMPONENT,
            VS_HDMI,
            VS_ATSC,
            VS_QAM    //non-atsc digital television cable   
        };

        /// <summary>
        /// Sent as the third argument of SetCaptureDevice. ATSC, QAM, component and HDMI send
        /// TUNERTYPE_DIGITAL, and the other inputs send TUNERTYPE_ANALOG.
        /// </summary>
        private enum VIDEO_TUNER_TYPE
        {
            TUNERTYPE_UNKNOWN = 0,
            TUNERTYPE_DIGITAL,
            TUNERTYPE_ANALOG
        };

        /// <summary>
        /// Static map from source name to index. GetVideoInputSources creates it on first use, and
        /// all instances share it.
        /// </summary>
        private static SortedDictionary<string, int> _inputSources;
        private readonly List<string> _videoDevices = new List<string>();
        private readonly List<string> _audioDevices = new List<string>();
        /// <summary>
        /// Static map from format display name to HauppaugeVideoFormat value. GetVideoInputFormats
        /// builds it once, and all instances share it.
        /// </summary>
        private static Dictionary<string, int> _inputFormats;

        /// <summary>
        /// the control name
        /// </summary>
        private string _controlName;

        #endregion Members

        #region Construction & Destruction
        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="content"></param>
        public HauppaugeVideoAdapter(TvContent content, string controlName, ICapture captureComServer, object comServerLock)
        {
            _captureComServer = captureComServer;
            _controlName = controlName;

            // Runs for every adapter before tuning, so even an adapter whose tuning fails becomes
            // the one TryGetTunerInstance returns.
            _tunerInstance = this;
            _Content = content;
            _comServerLock = comServerLock;

            // With no server nothing is tuned and _CanPlay stays false, so Start and Stop do
            // nothing for this adapter.
            if(_captureComServer != null)
            {
                // A tuner type with no case here leaves _CanPlay false and logs nothing.
                switch(_Content.TunerType)
                {
                    case TvContent.TunerTypeEnum.HauppaugeHVR950Q:
                        {
                            if(TuneHVR950Q() == false)
                            {
                                Logger.Error("Unable to find or tune an available Hauppauge HVR-950Q tuner. No video will be seen");
                            }
                            else
                            {
                                _CanPlay = true;
                            }
                            break;
                        }
                    case TvContent.TunerTypeEnum.HauppaugeColossus:
                        {
                            if(TuneColossus() == false)
                            {
                                Logger.Error("Unable to find or set an available Hauppauge Colossus capture device. No video will be seen");
                            }
                            else
                            {
                                _CanPlay = true;
                            }
                            break;
                        }
                    case TvContent.TunerTypeEnum.HauppaugeHDPVR2:
                        {
                            if(TuneHDPVR2() == false)
                            {
                                Logger.Error("Unable to find or set an available Hauppauge HD PVR2 capture device. No video will be seen");
                            }
                            else
                            {
                                _CanPlay = true;
                            }
                            break;
                        }
                    case TvContent.TunerTypeEnum.BlackmagicIntensity:
                        {
                            // This case only logs, which leaves _CanPlay false.
                            Logger.Error("Blackmagic Intensity capture devices are currently unsupported. No video will be seen");
                            break;
                        }
                    case TvContent.TunerTypeEnum.HauppaugeHVR955Q:
                        {
                            if(TuneHVR955Q() == false)
                            {
                                Logger.Error("Unable to find or tune an available Hauppauge HVR-955Q tuner. No video will be seen");
                            }
                            else
                            {
                                _CanPlay = true;
                            }
                            break;
                        }
                }
            }
        }
        #endregion Construction & Destruction

        #region Tuning Mechanisms
        /// <summary>
        /// Tune to specified format for the HVR950Q
        /// NOTE: This Method is called from the object constructor and hence is
        /// using the object fields directly (defeating the purpose of exposing the
        /// object fields as properties. This will prevent accidental calls to this
        /// routine unless the object is instantiated the first time.
        /// </summary>
        /// <returns>true if the tuning is successful</returns>
        private bool TuneHVR950Q()
        {
            //indicate failure of the tuning process
            int iRet = 0;
            // Stays false unless the reply is positive, and also when an exception is caught.
            bool success = false;

            try
            {
                // The lock is the object the caller passed in, so any other code given the same
                // object takes turns with these calls on the server.
                lock(_comServerLock)
                {
                    // An input type not listed leaves iRet at 0, which reports failure.
                    switch(_Content.InputType)
                    {
                        // QAM and ATSC select the digital model with TUNERTYPE_DIGITAL, while
                        // NTSC, composite and S-video select the analog model with
                        // TUNERTYPE_ANALOG. For example, ATSC sends (1, 6, 1).
                        case TvContent.InputTypeEnum.QAM:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR950_DIGITAL, (byte)VIDEO_SOURCE_TYPE.VS_QAM, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.ATSC:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR950_DIGITAL, (byte)VIDEO_SOURCE_TYPE.VS_ATSC, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.NTSC:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR950_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_TVTUNER, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.Composite:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR950_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.SVideo:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR950_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                    }
                }

                //Check the tuning status. 
                //-1 means tuning failed for some reason
                //0 means tuner not found
                //> 0 means pretty much everything else
                if(iRet > 0)
                {
                    success = true;
                }
            }
            catch(Exception ex)
            {
                // Exceptions from the server are logged and reported as a failed tune rather than
                // passed up to the constructor.
                Logger.Error("Unhandled exception while trying to initialize HVR950Q tuner", ex);
            }

            return success;
        }

        /// <summary>
        /// Tune to specified format for the HVR955Q
        /// NOTE: This Method is called from the object constructor and hence is
        /// using the object fields directly (defeating the purpose of exposing the
        /// object fields as properties. This will prevent accidental calls to this
        /// routine unless the object is instantiated the first time.
        /// </summary>
        /// <returns>true if the tuning is successful</returns>
        private bool TuneHVR955Q()
        {
            //indicate failure of the tuning process
            int iRet = 0;
            bool success = false;

            try
            {
                lock(_comServerLock)
                {
                    // Same mapping as TuneHVR950Q but with the HVR955 models, 4 for analog and 5
                    // for digital. For example, QAM sends (5, 7, 1), and component or HDMI leave
                    // iRet at 0, so tuning fails.
                    switch(_Content.InputType)
                    {
                        case TvContent.InputTypeEnum.QAM:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR955_DIGITAL, (byte)VIDEO_SOURCE_TYPE.VS_QAM, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.ATSC:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR955_DIGITAL, (byte)VIDEO_SOURCE_TYPE.VS_ATSC, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.NTSC:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR955_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_TVTUNER, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.Composite:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR955_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.SVideo:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGEHVR955_ANALOG, (byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                    }
                }

                //Check the tuning status. 
                //-1 means tuning failed for some reason
                //0 means tuner not found
                //> 0 means pretty much everything else
                if(iRet > 0)
                {
                    success = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unhandled exception while trying to initialize HVR950Q tuner", ex);
            }

            return success;
        }

        /// <summary>
        /// Hauppauge tuning mechanism to pull down a stream from a Colossus video capture device
        /// </summary>
        /// <returns>true if the tuning is successful</returns>
        private bool TuneColossus()
        {
            //indicate failure of the tuning process
            int iRet = 0;
            bool success = false;

            try
            {
                lock(_comServerLock)
                {
                    // Composite and S-video go as analog, and component and HDMI as digital. QAM,
                    // ATSC and NTSC have no case, so iRet stays 0 and tuning fails. For example,
                    // HDMI sends (2, 5, 1).
                    switch(_Content.InputType)
                    {
                        case TvContent.InputTypeEnum.Composite:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_COLOSSUS, (byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.SVideo:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_COLOSSUS, (byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.Component:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_COLOSSUS, (byte)VIDEO_SOURCE_TYPE.VS_COMPONENT, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.HDMI:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_COLOSSUS, (byte)VIDEO_SOURCE_TYPE.VS_HDMI, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                    }
                }

                //Check the tuning status. 
                //-1 means tuning failed for some reason
                //0 means tuner not found
                //> 0 means pretty much everything else
                if(iRet > 0)
                {
                    success = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unhandled exception while trying to initialize Colossus video capture device", ex);
            }

            return success;
        }

        /// <summary>
        /// Hauppauge tuning mechanism to pull down a stream from an HD PVR2 video capture device
        /// </summary>
        /// <returns>true if the tuning is successful</returns>
        private bool TuneHDPVR2()
        {
            //indicate failure of the tuning process
            int iRet = 0;
            bool success = false;

            try
            {
                lock(_comServerLock)
                {
                    // Same input mapping as TuneColossus but with model 3. For example, component
                    // sends (3, 4, 1).
                    switch(_Content.InputType)
                    {
                        case TvContent.InputTypeEnum.Composite:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_HDPVR2, (byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.SVideo:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_HDPVR2, (byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.Component:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_HDPVR2, (byte)VIDEO_SOURCE_TYPE.VS_COMPONENT, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.HDMI:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.HAUPPAUGE_HDPVR2, (byte)VIDEO_SOURCE_TYPE.VS_HDMI, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                    }
                }

                //Check the tuning status. 
                //-1 means tuning failed for some reason
                //0 means tuner not found
                //> 0 means pretty much everything else
                if(iRet > 0)
                {
                    success = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unhandled exception while trying to initialize Colossus video capture device", ex);
            }

            return success;
        }

        /// <summary>
        /// Tuning mechanism to pull down a stream from a Blackmagic Intensity video capture device
        /// </summary>
        /// <returns>true if the tuning is successful</returns>
        private bool TuneBlackmagicIntensity()
        {
            //indicate failure of the tuning process
            int iRet = 0;
            bool success = false;

            try
            {
                lock(_comServerLock)
                {
                    // Same four-input mapping but with model 6. For example, composite sends (6,
                    // 3, 2).
                    switch(_Content.InputType)
                    {
                        case TvContent.InputTypeEnum.Composite:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.BLACKMAGIC_INTENSITY_PRO_SHUTTLE, (byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.SVideo:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.BLACKMAGIC_INTENSITY_PRO_SHUTTLE, (byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_ANALOG);
                            break;
                        case TvContent.InputTypeEnum.Component:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.BLACKMAGIC_INTENSITY_PRO_SHUTTLE, (byte)VIDEO_SOURCE_TYPE.VS_COMPONENT, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                        case TvContent.InputTypeEnum.HDMI:
                            iRet = _captureComServer.SetCaptureDevice((byte)TUNER_MODEL.BLACKMAGIC_INTENSITY_PRO_SHUTTLE, (byte)VIDEO_SOURCE_TYPE.VS_HDMI, (byte)VIDEO_TUNER_TYPE.TUNERTYPE_DIGITAL);
                            break;
                    }
                }

                //Check the tuning status. 
                //-1 means tuning failed for some reason
                //0 means tuner not found
                //> 0 means pretty much everything else
                if(iRet > 0)
                {
                    success = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Unhandled exception while trying to initialize Colossus video capture device", ex);
            }

            return success;
        }

        #endregion Tuning Mechansims

        #region Properties
        public bool CanPlay
        {
            get { return _CanPlay; }
        }

        public TvContent.SizeMode SizeMode { get; set; }


        /// <summary>
        /// Control
        /// Hauppauge has no control tied to it
        /// </summary>
        public object Control
        {
            get { return null; }
        }

        /// <summary>
        /// False here, and ShowAdvancedDialog below has an empty body.
        /// </summary>
        public bool HasAdvancedDialog => false;

        public void ShowAdvancedDialog(IntPtr handle)
        {
        }

        public string SelectedAudioDevice { get; set; }

        /// <summary>
        /// Reads always return an empty string and writes are discarded. SelectedVideoInput behaves
        /// the same way.
        /// </summary>
        public string SelectedVideoDevice
        {
            get { return string.Empty; }
            set { }
        }

        public string SelectedVideoInput
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Returns the list itself, not a copy.
        /// </summary>
        public IEnumerable<string> AudioDevices => _audioDevices;

        public IEnumerable<string> VideoDevices => _videoDevices;

        /// <summary>
        /// Builds a new list of format names on each read, including "Select Format". AsyncStart
        /// bounds InputFormat against this same count.
        /// </summary>
        public IEnumerable<string> VideoInputs => InputFormats;
        #endregion Properties

        #region Static Methods

        /// <summary>
        /// Returns null before any adapter is built. Otherwise it returns the last one constructed,
        /// even if that one was disposed.
        /// </summary>
        public static ITvTunerAdapter TryGetTunerInstance()
        {
            return _tunerInstance;
        }

        #region Video Input Sources

        /// <summary>
        /// Retrieves the available video sources on the Haup
        /// </summary>
        /// <returns></returns>
        private static SortedDictionary<string, int> GetVideoInputSources()
        {
            // Created on the first call, and later calls return the same instance.
            if(_inputSources == null)
            {
                _inputSources = new SortedDictionary<string, int>();
            }

            return _inputSources;
        }

        /// <summary>
        /// A fresh copy of the keys on each read, ordered by the sorted dictionary's default string
        /// comparer.
        /// </summary>
        public static List<string> InputSources => new List<string>(GetVideoInputSources().Keys);

        /// <summary>
        /// Returns the stored index, or -1 for a null name or a name not in the map.
        /// </summary>
        public static int GetInputSourceIndex(string inputSourceString)
        {
            int source = -1;

            if(inputSourceString != null && GetVideoInputSources().TryGetValue(inputSourceString, out int index))
            {
                source = index;
            }

            return source;
        }

        #endregion Video Input Sources
        #region Video Input Formats

        /// <summary>
        /// Retrieves the available video input formats on the Hauppauge
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, int> GetVideoInputFormats()
        {
            // The dictionary is assigned before it is filled. If an Add below throws, later calls
            // return the partly built map instead of building it again.
            if(_inputFormats == null)
            {
                _inputFormats = new Dictionary<string, int>();

                // Added with value 0 (FORMAT_UNUSED), so looking up the placeholder name gives the
                // same index as the out-of-range fallback.
                _inputFormats.Add("Select Format", FORMAT_UNUSED);

                foreach(TvContent.HauppaugeVideoFormat format in Enum.GetValues(typeof(TvContent.HauppaugeVideoFormat)))
                {
                    // ToString returns null for a value it has no case for, and Dictionary.Add
                    // throws on a null or repeated key. Every enum value therefore needs its own
                    // distinct display name.
                    _inputFormats.Add(ToString(format), (int)format);
                }
            }

            return _inputFormats;
        }

        /// <summary>
        /// Returns a new list on every read, so callers may change it without touching the cache.
        /// </summary>
        public static List<string> InputFormats => new List<string>(GetVideoInputFormats().Keys);

        /// <summary>
        /// Returns the HauppaugeVideoFormat value as an int, or -1 for a null or unknown name. For
        /// example, "Select Format" gives 0.
        /// </summary>
        public static int GetInputFormatIndex(string inputFormatString)
        {
            int format = -1;

            if(inputFormatString != null && GetVideoInputFormats().TryGetValue(inputFormatString, out int index))
            {
                format = index;
            }

            return format;
        }
        #endregion Video Input Formats

        #endregion Static Methods

        #region Methods

        #region UI Methods

        private void SetAudioInput(string friendlyName)
        {
        }

        private void SetInputSource(string friendlyName)
        {
        }

        private void SetVideoFormat(string friendlyName)
        {
        }
        #endregion UI Methods

        #region Interface Properties (ITvTunerAdapter)

        public bool Mute
        {
            // Reads the flag stored on the content, so it shows the last value set even if the
            // server call failed.
            get
            { return _Content.AudioMuted; }

            set
            {
                try
                {
                    // The flag is written before the lock and the server call, so it changes even
                    // when the server is null or SetVolume throws.
                    _Content.AudioMuted = value;
                    lock(_comServerLock)
                    {
                        if(_captureComServer != null)
                        {
                            // Muting sends level 0, and unmuting sends the stored Volume, so a
                            // level chosen while muted takes effect on unmute.
                            if(_Content.AudioMuted)
                            {
                                if(_captureComServer != null)
                                {
                                    _captureComServer.SetVolume((uint)0);
                                }
                            }
                            else
                            {
                                if(_captureComServer != null)
                                {
                                    _captureComServer.SetVolume((uint)Volume);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logger.Error("Error while trying to set/clear mute on Black Magic Com Server.", ex);
                }
            }
        }

        public byte Volume
        {
            get
            { return (byte)_Volume; }

            set
            {
                try
                {
                    // Stored first, so a later unmute restores this level even if the call below
                    // fails.
                    _Volume = value;

                    lock(_comServerLock)
                    {
                        if(_captureComServer != null)
                        {

                            // While muted only 0 is sent. The new level reaches the device on the
                            // next unmute through Mute.
                            if(_Content.AudioMuted)
                            {
                                _captureComServer.SetVolume((uint)0);
                            }
                            else
                            {
                                _captureComServer.SetVolume((uint)Volume);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logger.Error("Error while trying to set volume level on Black Magic Com Server.", ex);
                }
            }
        }

        /// <summary>
        /// Only stored; nothing in this class sends it to the server.
        /// </summary>
        public bool ClosedCaptioning { get; set; }

        #endregion Interface Properties (ITvTunerAdapter)
        #region Interface Methods (ITvTunerAdapter)
        /// <summary>
        /// Always reports 0 and 0. AsyncStart reads the channel from the content instead.
        /// </summary>
        public void GetChannel(out int channel, out int subChannel)
        {
            channel = 0;
            subChannel = 0;
        }

        /// <summary>
        /// Both arguments are ignored. AsyncStart takes the channel from the content when it runs.
        /// </summary>
        public void SetChannel(int channel, int subChannel)
        {
        }

        /// <summary>
        /// Start the player
        /// </summary>
        public void Start()
        {
            try
            {
                //did tuning complete successfully?
                //let's render the video output pin if tuning completed successfully
                if(_captureComServer != null && _CanPlay == true)
                {
                    // Only a Stopped adapter queues a start. A Start call during StartingPlay or
                    // Playing only logs a warning.
                    if(_playStatus == PlayStatus.Stopped)
                    {
                        // If a start task exists and has not completed, no new one is queued, so
                        // overlapping Start calls while Stopped collapse into one start.
                        if(_startTask != null)
                        {
                            if(_startTask.IsCompleted)
                            {
                                // LongRunning asks for a dedicated thread, because AsyncStart can
                                // block for up to 10 seconds waiting on a stop.
                                _startTask = Task.Factory.StartNew(() => { AsyncStart(); }, TaskCreationOptions.LongRunning);
                            }
                        }
                        else
                        {
                            _startTask = Task.Factory.StartNew(() => { AsyncStart(); }, TaskCreationOptions.LongRunning);
                        }

                    }
                    else
                    {
                        Logger.Warn($"Current play status is {_playStatus}. Hauppauge playback cannot start");
                    }
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Starts the Hauppauge playback button
        /// </summary>
        private void AsyncStart()
        {
            try
            {
                // Only a stop task in the Running state is waited on, for at most 10000 ms. On
                // timeout the start is dropped with _playStatus still Stopped, so a later Start
                // can try again.
                if(_stopTask != null && _stopTask.Status == TaskStatus.Running)
                {
                    if(!_stopTask.Wait(10000))
                    {
                        Logger.Warn($"Start was called on the Hauppauge player while it was stopping. It did not complete the stop task after 10 seconds, so the attempt to start it was aborted.");
                        return;
                    }
                }

                int channel = _Content.Channel;
                int subChannel = _Content.SubChannel;

                // A zero channel or subchannel is sent as -1. For example, Channel 0 and
                // SubChannel 3 become -1 and 3.
                if(channel == 0)
                {
                    channel = -1;
                }

                if(subChannel == 0)
                {
                    subChannel = -1;
                }

                // Any index from 0 to the list count minus one is kept. With 20 names in
                // InputFormats, 19 is kept, while 20 or -1 fall back to 0.
                if(_Content.InputFormat >= InputFormats.Count || _Content.InputFormat < 0)
                {
                    _formatIndex = FORMAT_UNUSED;
                }
                else
                {
                    _formatIndex = (byte)_Content.InputFormat;
                }
                // Set before taking the lock, so a concurrent AsyncStop that reaches its switch
                // sees StartingPlay and only logs instead of stopping.
                _playStatus = PlayStatus.StartingPlay;

                lock(_comServerLock)
                {
                    if(_captureComServer != null)
                    {
                        // Tuner inputs also set channel numbers, with the first argument matching
                        // TUNE_REQUEST_TYPE. QAM sends -1 as the subchannel, and NTSC sends 0 for
                        // both virtual numbers, so only its physical channel counts. Other inputs
                        // set only the source and format.
                        switch(_Content.InputType)
                        {
                            case TvContent.InputTypeEnum.QAM:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_QAM, _formatIndex);
                                _captureComServer.SetChannelNumbers((byte)1, _Content.PhysicalChannel, channel, -1);
                                break;
                            case TvContent.InputTypeEnum.ATSC:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_ATSC, _formatIndex);
                                _captureComServer.SetChannelNumbers((byte)0, _Content.PhysicalChannel, channel, subChannel);
                                break;
                            case TvContent.InputTypeEnum.NTSC:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_TVTUNER, _formatIndex);
                                _captureComServer.SetChannelNumbers((byte)2, _Content.PhysicalChannel, 0, 0);
                                break;
                            case TvContent.InputTypeEnum.Component:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_COMPONENT, _formatIndex);
                                break;
                            case TvContent.InputTypeEnum.SVideo:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_SVIDEO, _formatIndex);
                                break;
                            case TvContent.InputTypeEnum.HDMI:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_HDMI, _formatIndex);
                                break;
                            case TvContent.InputTypeEnum.Composite:
                                _captureComServer.SetCaptureSource((byte)VIDEO_SOURCE_TYPE.VS_COMPOSITE, _formatIndex);
                                break;
                        }

                        //Set the audio volume output level.
                        //If audio muted is false, enable the volume level to 100%
                        //Otherwise, mute the audio output as well
                        //Hauppauge provide a range 1-100 for volume output
                        if(Mute)
                        {
                            _captureComServer.SetVolume((uint)0);
                        }
                        else
                        {
                            _captureComServer.SetVolume((uint)100);
                        }

                        //Start streaming data
                        if(_playStatus != PlayStatus.Playing)
                        {
                            // Play runs before the event and the status change. If Play throws,
                            // neither happens, and the catch below resets the status to Stopped.
                            _captureComServer.Play();
                            if(BeginFrameListen != null)
                            {
                                BeginFrameListen();
                            }

                            _playStatus = PlayStatus.Playing;
                        }
                    }

                }

                // Set even when there is no COM server. If an exception is thrown before this
                // point, it is skipped and _playStatus goes back to Stopped.
                this.GraphConstructed = true;
            }
            catch(Exception ex)
            {
                Logger.Error("Error while trying to start Hauppauge playback.", ex);
                _playStatus = PlayStatus.Stopped;
            }
        }

        /// <summary>
        /// Stop the player
        /// </summary>
        public void Stop()
        {
            try
            {
                //don't want to stop the player if the tuning wasn't successful in 
                //the first place or if the stop operation is already underway
                if(_CanPlay == true && (_stopTask == null || _stopTask.IsCompleted))
                {
                    // LongRunning for the same reason as in Start: AsyncStop can block for up to
                    // 10 seconds on a running start.
                    _stopTask = Task.Factory.StartNew(() => { AsyncStop(); }, TaskCreationOptions.LongRunning);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Stops the Hauppauge Playback
        /// </summary>
        private void AsyncStop()
        {
            try
            {
                // Locks are taken in the order RenderLock, then _comServerLock. Code that takes
                // both should keep that order.
                lock(RenderLock)
                {
                    // As in AsyncStart, only a start task in the Running state is waited on. On a
                    // 10-second timeout the stop is dropped and the play state is left as it was.
                    if(_startTask != null && _startTask.Status == TaskStatus.Running)
                    {
                        if(!_startTask.Wait(10000))
                        {
                            Logger.Warn($"Stop was called on the Hauppauge player while it was starting. It did not complete the start task after 10 seconds, so the attempt to stop it was aborted.");
                            return;
                        }
                    }

                    if(_captureComServer != null)
                    {
                        lock(_comServerLock)
                        {
                            //we have to check for stop status here as this is the most lenient
                            //of all the other states. This also allows us to bypass the _stopTask.IsCompleted
                            //check because the Stop method can only be called when _playStatus == PlayStatus.Playing
                            //so at anytime the method is called, all we need to check is whether we are actually
                            //playing, if so, call Stop on the com server and be done with it
                            switch(_playStatus)
                            {
                                case PlayStatus.StartingPlay:
                                    Logger.Warn($"Hauppauge player currently cannot stop, since it's still transitioning into beginning playback.");
                                    break;
                                // Playing and Paused both stop the server and become Stopped.
                                // Stopped and Stopping have no case, so a repeated stop does
                                // nothing.
                                case PlayStatus.Playing:
                                    _captureComServer.Stop();
                                    _playStatus = PlayStatus.Stopped;
                                    break;
                                case PlayStatus.Paused:
                                    _captureComServer.Stop();
                                    _playStatus = PlayStatus.Stopped;
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Only Stopped, StartingPlay and Playing are assigned in this class.
        /// </summary>
        private enum PlayStatus
        {
            Stopping = 0,
            Stopped,
            Paused,
            StartingPlay,
            Playing
        }
        #endregion Interface Methods (ITvTunerAdapter)

        #region IDisposeable
        /// <summary>
        /// Runs on the finalizer thread. Dispose(false) still calls Stop, which can queue a stop
        /// task, but it releases nothing.
        /// </summary>
        ~HauppaugeVideoAdapter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop queues a stop task here, so the Stop inside DisposeTuner usually finds that task
        /// still running and adds none. The wait there then covers this first task.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Stop();
            DisposeTuner(disposing);
        }

        private void DisposeTuner(bool disposing)
        {
            if(disposing == true)
            {
                try
                {
                    Stop();
                    // The queued stop runs before the server is released below, so it still
                    // reaches a capture that is playing.
                    _stopTask?.Wait();

                    _controlName = null;

                    // Nulling under the lock waits out any server call already in progress.
                    // Afterwards Start, AsyncStart, Mute and Volume all skip the server.
                    lock(_comServerLock)
                    {
                        if(_captureComServer != null)
                        {
                            //release and set to null here always so as to prevent
                            //application crash if set to null in the finalize() method
                            _captureComServer = null;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure during the stop or the wait is only logged, so Dispose itself does
                    // not throw from here.
                    Logger.Warn("Error while shutting down TV tuner.", ex);
                }
            }
        }
        #endregion IDisposeable

        /// <summary>
        /// Produces the display names that become keys of the format map, and returns null for a
        /// value without a case.
        /// </summary>
        private static string ToString(TvContent.HauppaugeVideoFormat format)
        {
            string formatString = null;
            switch(format)
            {
                case TvContent.HauppaugeVideoFormat.ntsc_480i_us:
                    formatString = "NTSC 480i (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.ntsc_23_98_fps:
                    formatString = "NTSC 23.98 fps";
                    break;
                case TvContent.HauppaugeVideoFormat.pal_576i:
                    formatString = "PAL 576i";
                    break;
                case TvContent.HauppaugeVideoFormat.ntsc_480p_us:
                    formatString = "NTSC 480p (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.pal_576p:
                    formatString = "PAL 576p";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_23_98_fps_us:
                    formatString = "HD 1080p 23.98 fps (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_24_fps:
                    formatString = "HD 1080p 24 fps";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_25_fps_pal:
                    formatString = "HD 1080p 25 fps (PAL)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_29_97_fps_us:
                    formatString = "HD 1080p 29.97 fps (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_30_fps:
                    formatString = "HD 1080p 30 fps";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080i_50_fps_pal:
                    formatString = "HD 1080i 50 fps (PAL)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080i_59_94_fps_us:
                    formatString = "HD 1080i 59.94 fps (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080i_60_fps:
                    formatString = "HD 1080i 60 fps";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_50_fps_pal:
                    formatString = "HD 1080p 50 fps (PAL)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_59_94_fps_us:
                    formatString = "HD 1080p 59.94 fps (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_1080p_60_fps:
                    formatString = "HD 1080p 60 fps";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_720p_50_fps_pal:
                    formatString = "HD 720p 50 fps (PAL)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_720p_59_94_fps_us:
                    formatString = "HD 720p 59.94 fps (US)";
                    break;
                case TvContent.HauppaugeVideoFormat.hd_720p_60_fps:
                    formatString = "HD 720p 60 fps";
                    break;
            }
            return formatString;
        }

        #endregion Methods
    }
}
