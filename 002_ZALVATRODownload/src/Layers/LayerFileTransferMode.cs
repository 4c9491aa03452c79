namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// Controls how a transfer treats a file that already exists at the target.
    /// </summary>
    public enum LayerFileTransferMode
    {
        /// <summary>
        /// Causes an existing file to be overwritten. If the file does not exist, it is created.
        /// </summary>
        Overwrite,
        /// <summary>
        /// Causes the request to be skipped altogether if the remote file exists.
        /// </summary>
        Skip,
        /// <summary>
        /// Data is appended to the end of an existing file. If no file exists, it is created.
        /// </summary>
        Append,
        /// <summary>
        /// Data is either appended to an existing file, which can be resumed from where it left off, or it is created
        /// if the file does not exist.
        /// </summary>
        Resume
    }
}
