/*
 * File-based strategy for image sequences, with case-insensitive helpers that test a path or an
 * extension for .imgseq or .apng.
 */
using System;
using System.IO;

namespace ZalvaTro.Download.Cache;

public class ImageSequenceStrategy : FileStrategy
{
    public ImageSequenceStrategy()
    {
    }

    public override string ToString()
    {
        return "Image sequence";
    }
    
    public static bool IsFileImageSequence(string path)
    {
        // Path.GetExtension includes the dot, so "clip.IMGSEQ" gives ".IMGSEQ", which matches. A
        // null or empty path, or a path with no extension, returns false.
        return !string.IsNullOrEmpty(path) && IsFileExtensionImageSequence(Path.GetExtension(path));
    }

    public static bool IsFileExtensionImageSequence(string extension)
    {
        return !string.IsNullOrEmpty(extension) && extension.Equals(".imgseq", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsFileApng(string path)
    {
        return !string.IsNullOrEmpty(path) && IsFileExtensionApng(Path.GetExtension(path));
    }

    public static bool IsFileExtensionApng(string extension)
    {
        return !string.IsNullOrEmpty(extension) && extension.Equals(".apng", StringComparison.OrdinalIgnoreCase);
    }
}
