/*
 * Encrypts and decrypts strings with Windows DPAPI, converting text as UTF-8 and ciphertext as
 * base 64. Decrypt must receive the same entropy bytes and scope that Encrypt used. A null input
 * returns null from either method.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ContentManager.UI.Utilities;

public class DpapiEncryptor
{
    /// <summary>
    /// Produces length random bytes from the cryptographic generator to pass as entropy. The caller
    /// must keep them in order to decrypt later.
    /// </summary>
    public byte[] CreateEntropy(int length)
    {
        return RandomNumberGenerator.GetBytes(length);
    }

    /// <summary>
    /// Unencrypts a base 64 string.
    /// </summary>
    /// <param name="encryptedText">Base 64 encoded encrypted text.  Return value is considered to be UTF-8</param>
    public string Decrypt(string encryptedText, byte[] entropyBytes, EncryptionScope scope)
    {
        if (null == encryptedText)
        {
            return null;
        }
        var unprotectScope = GetDpapiScope(scope);

        // assumption: the return byte[] IS UTF8
        byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), entropyBytes, unprotectScope);
        return Encoding.UTF8.GetString(decryptedData);
    }

    public string Encrypt(string clearText, byte[] entropyBytes, EncryptionScope scope)
    {
        if (null == clearText)
        {
            return null;
        }
        var protectScope = GetDpapiScope(scope);

        byte[] payloadBytes = Encoding.UTF8.GetBytes(clearText);
        byte[] plainData = ProtectedData.Protect(payloadBytes, entropyBytes, protectScope);
        return Convert.ToBase64String(plainData);
    }

    /// <summary>
    /// Only Machine maps to LocalMachine; every other value falls to CurrentUser.
    /// </summary>
    private DataProtectionScope GetDpapiScope(EncryptionScope scope)
    {
        switch (scope)
        {
        case EncryptionScope.Machine:
            return DataProtectionScope.LocalMachine;

        default:
            return DataProtectionScope.CurrentUser;
        }
    }
}
