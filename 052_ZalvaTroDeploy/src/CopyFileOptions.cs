using System;

namespace ZalvaTro.Deploy {
    /// <summary>
    /// Options for determining how a file is to be copied.
    /// </summary>
    [Flags]
    public enum CopyFileOptions {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,
        /// <summary>
        /// Specifies that the operation should fail if the destination already exists.
        /// </summary>
        FailIfDestinationExists = 1,
        /// <summary>
        /// Specifies that the copy operation should be restartable.
        /// </summary>
        Restartable = 0x2,
        /// <summary>
        /// Specifies that the copied file should be decrypted at the destination.
        /// </summary>
        AllowDecryptedDestination = 0x8,

        /// <summary>
        /// All options.
        /// </summary>
        All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
    }
}
