namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Provides encryption of any type of file.
    /// </summary>
    public interface IFileEncryptor
    {
        /// <summary>
        /// Encrypts input file and creates a new output file.
        /// </summary>
        /// <param name="inputFilePath">Must be valid full path containing a valid file.</param>
        /// <param name="outputFilePath">Must be valid full path where the encrypted file will be created.</param>
        void EncryptFile(string inputFilePath, string outputFilePath);

        /// <summary>
        /// Decrypts input file and creates a new output file.
        /// </summary>
        /// <param name="inputFilePath">Must be valid full path containing an encrypted file.</param>
        /// <param name="outputFilePath">Must be valid full path where the unencrypted file will be created.</param>
        void DecryptFile(string inputFilePath, string outputFilePath);
    }
}
