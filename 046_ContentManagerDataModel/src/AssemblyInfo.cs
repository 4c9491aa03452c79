using System.Runtime.InteropServices;

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("8CD76705-67AA-441F-A72F-323DBFA61A67")]
