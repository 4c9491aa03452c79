using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ContentManager.Util;

/// <summary>
/// File helpers that rely on NTFS features.
/// </summary>
public static class IOUtilWindows
{
    /// <summary>
    /// Windows keeps the "downloaded from the internet" mark of a file in this alternate data stream.
    /// </summary>
    private const string ZoneIdentifierStream = ":Zone.Identifier";

    /// <summary>
    /// Removes the URL zone mark from every file directly in the directory, so the files can be
    /// loaded (for example by MEF). Returns the paths of the files whose mark was removed; on a
    /// system without alternate data streams nothing is marked and the list is empty.
    /// </summary>
    public static IEnumerable<string> ClearUrlZonesInDirectory(string directory)
    {
        var cleared = new List<string>();
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return cleared;

        foreach (var file in Directory.GetFiles(directory))
        {
            if (DeleteFile(file + ZoneIdentifierStream))
                cleared.Add(file);
        }
        return cleared;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeleteFile(string lpFileName);
}
