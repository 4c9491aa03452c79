/*
 * Encrypts strings with Windows DPAPI under machine scope, so any account on the same computer can
 * decrypt them, and carries the ciphertext as Base64 text. Unprotect undoes Protect's steps in
 * reverse order: Base64 decode, DPAPI unprotect, then UTF-8 decode.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ContentPlayerService
{
    internal class DpapiProtector : ZALVATRO.DeviceManagement.IDataProtector
    {
        private const byte[] AdditionalEntropy = null;
        private const DataProtectionScope ProtectionScope = DataProtectionScope.LocalMachine;

        public string Protect(string data)
        {
            return Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(data), AdditionalEntropy, ProtectionScope));
        }

        public string Unprotect(string data)
        {
            var protectedBytes = Convert.FromBase64String(data);
            var unprotectedBytes = ProtectedData.Unprotect(
                protectedBytes, AdditionalEntropy, ProtectionScope);
            return Encoding.UTF8.GetString(unprotectedBytes);
        }
    }
}
