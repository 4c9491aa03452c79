namespace ContentManager.Util;

/// <summary>
/// This class inherits the permissions from its containing folder.
/// </summary>
public class DefaultFilePermissionsHandler : IFilePermissionsHandler
{
    /// <summary>
    /// Makes no change, so the file keeps whatever permissions it already has.
    /// </summary>
    public void InheritPermissions(string filePath)
    {
    }
}
