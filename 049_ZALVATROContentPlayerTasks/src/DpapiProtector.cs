/*
 * Encrypts and decrypts strings with the Windows Data Protection API at machine scope. Protect
 * encodes text as UTF-8, protects it and returns Base64; Unprotect reverses those steps. Machine
 * scope lets any account on the same computer unprotect the value, but not another computer.
 */
namespace ZALVATRO.ContentPlayerTasks
{
    using System.Security.Cryptography;
    using System.Text;

    internal class DpapiProtector : DeviceManagement.IDataProtector
    {
        private const byte[] AdditionalEntropy = null;
        private const DataProtectionScope ProtectionScope = DataProtectionScope.LocalMachine;

        public string Protect(string data)
        {
            byte[] toBeEncrypted = Encoding.UTF8.GetBytes(data);

            byte[] encryptedValue = ProtectedData.Protect(toBeEncrypted, null, ProtectionScope);

            return System.Convert.ToBase64String(encryptedValue);
        }

        public string Unprotect(string data)
        {
            // Input that isn't valid Base64 throws a FormatException before any decryption is
            // attempted.
            byte[] toBeDecrypted = System.Convert.FromBase64String(data);

            byte[] unencrypted = ProtectedData.Unprotect(toBeDecrypted, null, ProtectionScope);

            return Encoding.UTF8.GetString(unencrypted);
        }
    }
}
