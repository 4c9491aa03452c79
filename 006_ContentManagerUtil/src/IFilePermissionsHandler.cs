namespace ContentManager.Util
{
	/// <summary>
	/// Implementations must work for a file that does not exist yet as well as one that does; a
	/// path at the root of a drive gets the permissions of a new volume root.
	/// </summary>
	public interface IFilePermissionsHandler
	{
		/// <summary>
		/// Sets the permissions for a new or existing file to mimic the permissions of that file's directory.
		/// If directory is the root of a drive, permissions are set based upon the root directory of a newly
		/// created volume.
		/// </summary>
		/// <param name="filePath">The complete path of the file family we want to have the same permissions as
		/// its parent directory.</param>
		void InheritPermissions(string filePath);
	}
}
