namespace ContentManager.Util
{
    /// <summary>
    /// Provides Windows-defined constants and values used for Windows networking functions.
    /// </summary>
    public enum DEFINES : int
    {
        // Network type.
        /// <summary>
        /// NET_MSNET
        /// </summary>
        WNNC_NET_MSNET = 65536 * 1,

        /// <summary>
        /// NET_LANMAN
        /// </summary>
        WNNC_NET_LANMAN = 65536 * 2,

        /// <summary>
        /// NET_NETWARE
        /// </summary>
        WNNC_NET_NETWARE = 65536 * 3,

        /// <summary>
        /// NET_VINES
        /// </summary>
        WNNC_NET_VINES = 65536 * 4,

        /// <summary>
        /// NET_10NET
        /// </summary>
        WNNC_NET_10NET = 65536 * 5,

        /// <summary>
        /// NET_LOCUS
        /// </summary>
        WNNC_NET_LOCUS = 65536 * 6,

        /// <summary>
        /// NET_SUN_PC_NFS
        /// </summary>
        WNNC_NET_SUN_PC_NFS = 65536 * 7,

        /// <summary>
        /// NET_LANSTEP
        /// </summary>
        WNNC_NET_LANSTEP = 65536 * 8,

        /// <summary>
        /// NET_9TILES
        /// </summary>
        WNNC_NET_9TILES = 65536 * 9,

        /// <summary>
        /// NET_LANTASTIC
        /// </summary>
        WNNC_NET_LANTASTIC = 65536 * 10,

        /// <summary>
        /// NET_AS400
        /// </summary>
        WNNC_NET_AS400 = 65536 * 11,

        /// <summary>
        /// NET_FTP_NFS
        /// </summary>
        WNNC_NET_FTP_NFS = 65536 * 12,

        /// <summary>
        /// NET_PATHWORKS
        /// </summary>
        WNNC_NET_PATHWORKS = 65536 * 13,

        /// <summary>
        /// NET_LIFENET
        /// </summary>
        WNNC_NET_LIFENET = 65536 * 14,

        /// <summary>
        /// NET_POWERLAN
        /// </summary>
        WNNC_NET_POWERLAN = 65536 * 15,

        /// <summary>
        /// NET_BWNFS
        /// </summary>
        WNNC_NET_BWNFS = 65536 * 16,

        /// <summary>
        /// NET_COGENT
        /// </summary>
        WNNC_NET_COGENT = 65536 * 17,

        /// <summary>
        /// NET_FARALLON
        /// </summary>
        WNNC_NET_FARALLON = 65536 * 18,

        /// <summary>
        /// NET_APPLETALK
        /// </summary>
        WNNC_NET_APPLETALK = 65536 * 19,

        /// <summary>
        /// NET_INTERGRAPH
        /// </summary>
        WNNC_NET_INTERGRAPH = 65536 * 20,

        /// <summary>
        /// NET_SYMFONET
        /// </summary>
        WNNC_NET_SYMFONET = 65536 * 21,

        /// <summary>
        /// NET_CLEARCASE
        /// </summary>
        WNNC_NET_CLEARCASE = 65536 * 22,

        /// <summary>
        /// NET_FRONTIER
        /// </summary>
        WNNC_NET_FRONTIER = 65536 * 23,

        /// <summary>
        /// NET_BMC
        /// </summary>
        WNNC_NET_BMC = 65536 * 24,

        /// <summary>
        /// NET_DCE
        /// </summary>
        WNNC_NET_DCE = 65536 * 25,

        /// <summary>
        /// NET_DECORB
        /// </summary>
        WNNC_NET_DECORB = 65536 * 32,

        /// <summary>
        /// NET_PROTSTOR
        /// </summary>
        WNNC_NET_PROTSTOR = 65536 * 33,

        /// <summary>
        /// NET_FJ_REDIR
        /// </summary>
        WNNC_NET_FJ_REDIR = 65536 * 34,

        /// <summary>
        /// NET_DISTINCT
        /// </summary>
        WNNC_NET_DISTINCT = 65536 * 35,

        /// <summary>
        /// NET_TWINS
        /// </summary>
        WNNC_NET_TWINS = 65536 * 36,

        /// <summary>
        /// NET_RDR2SAMPLE
        /// </summary>
        WNNC_NET_RDR2SAMPLE = 65536 * 37,

        // Scope

        /// <summary>
        /// RESOURCE_CONNECTED
        /// </summary>
        RESOURCE_CONNECTED = 0x00000001,

        /// <summary>
        /// RESOURCE_GLOBALNET
        /// </summary>
        RESOURCE_GLOBALNET = 0x00000002,

        /// <summary>
        /// RESOURCE_REMEMBERED
        /// </summary>
        RESOURCE_REMEMBERED = 0x00000003,

        /// <summary>
        /// RESOURCE_RECENT
        /// </summary>
        RESOURCE_RECENT = 0x00000004,

        /// <summary>
        /// RESOURCE_CONTEXT
        /// </summary>
        RESOURCE_CONTEXT = 0x00000005,

        // Type

        RESOURCETYPE_ANY = 0x00000000,

        /// <summary>
        /// Resource type values are bit flags; RESOURCETYPE_ANY is zero, so it carries no bit and
        /// cannot be tested with a bitwise AND.
        /// </summary>
        RESOURCETYPE_DISK = 0x00000001,

        RESOURCETYPE_PRINT = 0x00000002,

        RESOURCETYPE_RESERVED = 0x00000008,

        /// <summary>
        /// Stored as -1 because the enum is backed by int, so every bit is set, and a bitwise test
        /// against it matches any type.
        /// </summary>
        RESOURCETYPE_UNKNOWN = -1,

        // Usage

        RESOURCEUSAGE_CONNECTABLE = 0x00000001,

        /// <summary>
        /// Usage values are separate bits and may be combined with OR in one field.
        /// </summary>
        RESOURCEUSAGE_CONTAINER = 0x00000002,

        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,

        RESOURCEUSAGE_SIBLING = 0x00000008,

        RESOURCEUSAGE_ATTACHED = 0x00000010,

        /// <summary>
        /// Built from ATTACHED, CONNECTABLE and CONTAINER, which gives 0x10 | 0x01 | 0x02 = 0x13;
        /// SIBLING and NOLOCALDEVICE are not part of it.
        /// </summary>
        RESOURCEUSAGE_ALL = (0x00000010 | 0x00000001 | 0x00000002),

        /// <summary>
        /// 0x80000000 does not fit in a positive int, so unchecked gives the negative int with only
        /// the top bit set.
        /// </summary>
        RESOURCEUSAGE_RESERVED = unchecked((int)0x80000000),

        // Display Type

        RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,

        /// <summary>
        /// Display type values count up from zero and are not flags, so compare them for equality
        /// rather than testing bits.
        /// </summary>
        RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,

        RESOURCEDISPLAYTYPE_SERVER = 0x00000002,

        RESOURCEDISPLAYTYPE_SHARE = 0x00000003,

        RESOURCEDISPLAYTYPE_FILE = 0x00000004,

        RESOURCEDISPLAYTYPE_GROUP = 0x00000005,

        RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,

        RESOURCEDISPLAYTYPE_ROOT = 0x00000007,

        RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,

        RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,

        RESOURCEDISPLAYTYPE_TREE = 0x0000000a,

        RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b,

        // Constants used for the dwHandleType field of a NETINFOSTRUCT
        NETPROPERTY_PERSISTENT = 1,

        // values for 'how' parameter for WNetConnectionDialog1
        CONNECT_UPDATE_PROFILE = 0x00000001,

        /// <summary>
        /// Connect options are single bits that can be ORed together into one how argument.
        /// </summary>
        CONNECT_UPDATE_RECENT = 0x00000002,

        CONNECT_TEMPORARY = 0x00000004,

        CONNECT_INTERACTIVE = 0x00000008,

        CONNECT_PROMPT = 0x00000010,

        CONNECT_NEED_DRIVE = 0x00000020,

        CONNECT_REFCOUNT = 0x00000040,

        CONNECT_REDIRECT = 0x00000080,

        CONNECT_LOCALDRIVE = 0x00000100,

        CONNECT_CURRENT_MEDIA = 0x00000200,

        CONNECT_DEFERRED = 0x00000400,

        /// <summary>
        /// unchecked keeps the top byte 0xFF000000 as a negative int, so the reserved mask covers
        /// bits 24 to 31.
        /// </summary>
        CONNECT_RESERVED = unchecked((int)0xFF000000),

        // Connection dialog flags
        CONNDLG_RO_PATH = 0x00000001,

        CONNDLG_CONN_POINT = 0x00000002,

        CONNDLG_USE_MRU = 0x00000004,

        CONNDLG_HIDE_BOX = 0x00000008,

        CONNDLG_PERSIST = 0x00000010,

        CONNDLG_NOT_PERSIST = 0x00000020,

        // Flags that indicate which members in a connection structure are passed in
        DISC_UPDATE_PROFILE = 0x00000001,

        /// <summary>
        /// DISC_NO_FORCE is 0x40, the same value as CONNECT_REFCOUNT, so only the call being made
        /// tells the two apart.
        /// </summary>
        DISC_NO_FORCE = 0x00000040,

        // WNetGetUniversalName information level codes
        UNIVERSAL_NAME_INFO_LEVEL = 0x00000001,

        /// <summary>
        /// These are level codes and are never combined; choose one per call.
        /// </summary>
        REMOTE_NAME_INFO_LEVEL = 0x00000002,

        //
        // Format options for providers supporting WNetGetResourceInformation
        //

        WNFMT_MULTILINE = 0x01,

        WNFMT_ABBREVIATED = 0x02,

        WNFMT_INENUM = 0x00000010,

        WNFMT_CONNECTION = 0x00000020,

        //
        // Flags for NETINFOSTRUCT.dwProviderVersion member
        //

        NETINFO_DLL16 = 0x00000001,  // Provider runs in Win16

        NETINFO_DISKRED = 0x00000004,  // Provider requires disk redirections

        NETINFO_PRINTERRED = 0x00000008,  // Provider requires LPT port

        /// <summary>
        /// WNCON values reuse 1, 2, 4 and 8, which are also NETINFO_DLL16, CONNDLG_RO_PATH and
        /// others in this enum. Enum.ToString or a parse may therefore return a different name for
        /// the same number.
        /// </summary>
        WNCON_FORNETCARD = 0x00000001,

        WNCON_NOTROUTED = 0x00000002,

        WNCON_SLOWLINK = 0x00000004,

        WNCON_DYNAMIC = 0x00000008
    }
}
