using System.IO;
using System.Security.Cryptography;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Encrypts and decrypts deployment files (.xml to .bin and back) with DPAPI at machine
    /// scope: any account on this machine (the player and its service) can decrypt them, no
    /// other machine can.
    /// </summary>
    public class FileEncryptor : IFileEncryptor
    {
        private const DataProtectionScope ProtectionScope = DataProtectionScope.LocalMachine;

        public void EncryptFile(string inputFilePath, string outputFilePath)
        {
            byte[] clear = File.ReadAllBytes(inputFilePath);
            File.WriteAllBytes(outputFilePath, ProtectedData.Protect(clear, null, ProtectionScope));
        }

        public void DecryptFile(string inputFilePath, string outputFilePath)
        {
            byte[] cipher = File.ReadAllBytes(inputFilePath);
            File.WriteAllBytes(outputFilePath, ProtectedData.Unprotect(cipher, null, ProtectionScope));
        }
    }
}
