using System;
using System.IO;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache;

/// <summary>
/// Pairs a unique cache file name with the local file name derived from it in a given directory.
/// </summary>
public class CachedDocumentPathInfo
{
    public CachedDocumentPathInfo(string uniqueFileName, string directory, string desiredExtension)
    {
        UniqueFileName = uniqueFileName;
        LocalFileName = LocalFileNameFromUnique(uniqueFileName, directory, desiredExtension);
    }
    
    public string UniqueFileName { get; }

    public string LocalFileName { get; }
    
    /// <summary>
    /// Legacy file names can be missing or blank extensions if they don't
    /// identify a specific content type. To avoid issues with many
    /// common content types, let's tack on some extra bits to the end of
    /// local file names to appease Windows.
    /// </summary>
    private static string LocalFileNameFromUnique(string fileName, string directory, string desiredExtension)
    {
        string localFileName = fileName;
        
        string fileNameExtension = Path.GetExtension(fileName);
        // The extension is added only when it is valid and not already there, ignoring case; for
        // example "abc" with ".png" becomes "abc.png", while "abc.PNG" is left as it is.
        if (ContentManager.Util.IO.IsValidExtension(desiredExtension) && !fileNameExtension.Equals(desiredExtension,
            StringComparison.OrdinalIgnoreCase))
        {
            // We're allowed to tack on these extensions without running into issues with Windows file max path.
            string tmpFileName = fileName + desiredExtension;
            // 260 is the classic Windows MAX_PATH; if adding the extension would pass it, the bare
            // name is kept.
            if (Path.Combine(directory, tmpFileName).Length <= 260)
                localFileName = tmpFileName;
        }

        return localFileName;
    }
}
