using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AlreLix.Net.DsObjectPickerWrapper
{

	#region <Enumerations>

		/// <summary>
		/// Specifies the form of data to be rendered by a data object.
		/// </summary>
		public enum DVASPECT
		{
			/// <summary>
			/// Provides a representation of the object so it can be displayed as an embedded object inside of a container.
			/// </summary>
			DVASPECT_CONTENT = 1,

			/// <summary>
			/// Indicates that the data should provide a thumbnail bitmap for the user interface.
			/// </summary>
			DVASPECT_THUMBNAIL = 2,

			/// <summary>
			/// Indicates the data should provide an icon for representing the data source in the UI.
			/// </summary>
			DVASPECT_ICON = 4,

			/// <summary>
			/// Provides a representation of the object as it would appear when printed.
			/// </summary>
			DVASPECT_DOCPRINT = 8
		}

		/// <summary>
		/// Indicates the type of storage medium being used in a data transfer.
		/// </summary>
		public enum TYMED
		{
			/// <summary>
			/// The storage medium is a global memory handle (HGLOBAL).
			/// </summary>
			TYMED_HGLOBAL = 1,

			/// <summary>
			/// The storage medium is a disk file 
			/// (identified by an LPOLESTR file name). 
			/// </summary>
			TYMED_FILE = 2,

			/// <summary>
			/// The storage medium is a stream object 
			/// (identified by an IStream pointer). 
			/// If the pstm member of the STGMEDIUM structure is not NULL, 
			/// the medium must release the pointer.
			/// </summary>
			TYMED_ISTREAM = 4,
			
			/// <summary>
			/// The storage medium is a storage object (identified by an IStorage pointer). If the pstg 
			/// member of the STGMEDIUM structure is not NULL, the medium must call the Release member 
			/// of the IStorage interface.
			/// </summary>
			TYMED_ISTORAGE = 8,
			
			/// <summary>
			/// Indicates that the storage medium is a GDI component (a handle).
			/// </summary>
			TYMED_GDI = 16,
			
			/// <summary>
			/// The storage medium is a metafile (identified by a global memory handle). 
			/// </summary>
			TYMED_MFPICT = 32,
			
			/// <summary>
			/// The storage medium is an enhanced metafile (identified by a handle). 
			/// </summary>
			TYMED_ENHMF = 64,
			
			/// <summary>
			/// Indicates that there is no data in the structure.
			/// </summary>
			TYMED_NULL = 0
		};

	#endregion

	#region <Structures>

		/// <summary>
		/// Specifies filter flags in the DSOP_SCOPE_INIT_INFO structure. These filter flags determine
		/// which objects the dialog box displays when a scope is selected.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DSOP_FILTER_FLAGS
		{
			/// <summary>
			/// Filters applied to uplevel scopes; flDownlevel filters downlevel scopes.
			/// </summary>
			public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
			public uint flDownlevel;
		}

		/// <summary>
		/// Main parameter block for IDsObjectPicker.Initialize. cbSize must hold the marshalled
		/// size, cDsScopeInfos the number of scope entries at aDsScopeInfos and cAttributesToFetch
		/// the number of names at apwzAttributeNames.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DSOP_INIT_INFO
		{
			public uint cbSize;
			/// <summary>
			/// Null targets the local computer.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzTargetComputer;
			public uint cDsScopeInfos;
			/// <summary>
			/// Unmanaged pointer to a contiguous array of DSOP_SCOPE_INIT_INFO; the caller must
			/// keep it allocated until Initialize returns.
			/// </summary>
			public IntPtr aDsScopeInfos;
			public uint flOptions;
			public uint cAttributesToFetch;
			/// <summary>
			/// Unmanaged pointer to an array of Unicode string pointers holding attribute names.
			/// </summary>
			public IntPtr apwzAttributeNames;
		}

		/// <summary>
		/// One scope shown by the picker; several entries are laid out back to back in unmanaged
		/// memory.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		[Serializable]
		public struct DSOP_SCOPE_INIT_INFO
		{
			/// <summary>
			/// Structure size, in bytes.
			/// </summary>
			public uint cbSize;

			/// <summary>
			/// Flag value specifying the type of scope to configure.
			/// </summary>
			public uint flType;

			/// <summary>
			/// Flag value specifying the format of ADsPaths and other options of the scope.
			/// </summary>
			public uint flScope;

			/// <summary>
			/// Filter flags that determine which types of objects the dialog box displays for the scope.
			/// </summary>
			[MarshalAs(UnmanagedType.Struct)] 
			public DSOP_FILTER_FLAGS FilterFlags;
			
			/// <summary>
			/// A pointer to a null-terminated Unicode string that specifies the name of 
			/// a domain controller to be used as the scope. This member can be NULL.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)] 
			public string pwzDcName;
			
			/// <summary>
			/// Pointer to null-terminated Unicode string specifying the ADSI path of scope to use. 
			/// If there is no such scope, set this field to NULL.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)] 
			public string pwzADsPath;
			
			/// <summary>
			/// Filled in by the picker with the result for this scope, so an individual scope
			/// failure shows up here.
			/// </summary>
			public uint hr;
		}

		/// <summary>
		/// Three filter sets: for both domain modes, mixed mode only and native mode only.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DSOP_UPLEVEL_FILTER_FLAGS
		{
			public uint flBothModes;
			public uint flMixedModeOnly;
			public uint flNativeModeOnly;
		}
		
		/// <summary>
		/// One selected object, as found in the list the picker returns.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DS_SELECTION
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwzName;      // Name of the selected object, as displayed by IDsObjectPicker::InvokeDialog
			
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwzADsPath;	// Active Directory path to the selected object
			
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwzClass;		// objectClass of the selected object
			
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwzUPN;	// User principal name (UPN) of the selected object

			/// <summary>
			/// Unmanaged pointer; read it only through cFetchedAttributes of the list.
			/// </summary>
			public IntPtr pvarFetchedAttributes;
					// If IDsObjectPicker::Initialize fetched attributes from the
					// directory service, this array contains the fetched attributes.
					// cFetchedAttributes specifies the number of elements.
					// This structure must be freed by calling LocalFree.
					// Even if IDsObjectPicker::Initialize was not called or did
					// not specify attributes to fetch, this member is still valid, 
					// but cFetchedAttributes is 0.
			
			public uint flScopeType;
					// Indicates the type of scope that contains the selected object.
					// The value is one of the DSOP_SCOPE_TYPE_* flags.
		}
		
		/// <summary>
		/// Header of the selection data. A managed array cannot be marshalled inline, so entries
		/// are read from memory following the two counts rather than through aDsSelection.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct DS_SELECTION_LIST
		{
			/// <summary>
			/// Zero when nothing was selected.
			/// </summary>
			public uint cItems;     // Number of selected objects
			
			public uint cFetchedAttributes; 
				// Number of attributes in each element of the pvarFetchedAttributes array.
				// This member will be 0 if IDsObjectPicker::Initialize did not specify attributes to fetch.
			
			public DS_SELECTION[] aDsSelection;
		}
		
		/// <summary>
		/// Specifies COM type, returned by IEnumFormatEtc::Next, IDataObject::EnumFormatEtc.
		/// </summary>
		public struct FORMATETC
		{
			/// <summary>
			/// Specifies the particular clipboard format of interest.
			/// </summary>
			public int cfFormat;

			/// <summary>
			/// Pointer to the target device (the device for which the data is composed). 
			/// If the ptd parameter is not needed, it is legal to pass a NULL pointer in its place. 
			/// </summary>
			public IntPtr ptd;

			/// <summary>
			/// Specifies how much detail is required for the data. 
			/// Aspects describe how much content, thumbnail, icon, or printed output a data object should produce.
			/// </summary>
			public uint dwAspect;

			/// <summary>
			/// Part of the data required. 
			/// Currently, the only valid value is -1, which identifies all of the data. 
			/// </summary>
			public int lindex;

			/// <summary>
			/// Storage medium types, such as disk files, global memory handles, or interface pointers, as specified by the TYMED enumeration.
			/// </summary>
			public uint tymed;
		}
		
		/// <summary>
		/// Stores the data that is actually transferred in a data transfer operation. It is always passed by pointer in the data transfer methods. 
		/// </summary>
		public struct STGMEDIUM
		{
			/// <summary>
			/// Tells which member holds the data; the picker result arrives as an HGLOBAL.
			/// </summary>
			public uint tymed; // Medium type (disk file, global memory handle, or interface pointer)
			/// <summary>
			/// A global memory handle that must be locked before reading and freed with
			/// ReleaseStgMedium by the receiver.
			/// </summary>
			public IntPtr hGlobal; // Pointer to a handle of a global memory block 
			/// <summary>
			/// Object used in place of freeing hGlobal when set.
			/// </summary>
			public object pUnkForRelease; // Controlling IUnknown pointer, or NULL
		}

	#endregion

	#region <Interfaces>

		/// <summary>
		/// Enables creation and display of an object picker dialog box and retrieval of the resulting data objects.
		/// It is the primary interface for the object picker.
		/// </summary>
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")] 
		public interface IDsObjectPicker
		{
			/// <summary>
			/// Initializes a dialog box to be displayed.
			/// </summary>
			/// <param name="pInitInfo">
			/// Pointer to a buffer that contains a structure of type DSOP_INIT_INFO, specifying how the method should initialize the dialog box.
			/// </param>
			void Initialize(ref DSOP_INIT_INFO pInitInfo);

			/// <summary>
			/// Displays a dialog box.
			/// </summary>
			/// <param name="HWND">
			/// Handle to the window that will be the parent of the dialog box or NULL if this object has no parent window.
			/// </param>
			/// <param name="lpDataObject">
			/// Receives an object of type IDataObject representing the objects the user selected in the dialog box, or NULL if an error occurs or the user cancels the dialog box.
			/// </param>
			void InvokeDialog(IntPtr HWND, [Out] out IDataObject lpDataObject);
		}

		/// <summary>
		/// Own declaration of the standard OLE IDataObject, distinct from the Windows Forms type
		/// with the same name; the vtable order of its methods must not change.
		/// </summary>
		[ComImport, Guid("0000010e-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDataObject
		{
			/// <summary>
			/// PreserveSig returns the HRESULT, so a failure arrives as a negative value and no
			/// exception is thrown.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM b);

			/// <summary>
			/// Without PreserveSig, a failing HRESULT is thrown as an exception.
			/// </summary>
			void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM b);

			/// <summary>
			/// Members after GetDataHere use raw pointers and are declared only to hold their
			/// vtable slots.
			/// </summary>
			[MethodImpl(MethodImplOptions.PreserveSig)]
			int QueryGetData(IntPtr a);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetCanonicalFormatEtc(IntPtr a, IntPtr b);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int SetData(IntPtr a, IntPtr b, int c);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int EnumFormatEtc(uint a, IntPtr b);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int DAdvise(IntPtr a, uint b, IntPtr c, ref uint d);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int DUnadvise(uint a);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int EnumDAdvise(IntPtr a);
		}

	#endregion

}
