/*
 * Encrypts and decrypts strings with AES, using a key and IV derived from a password and a fixed
 * salt through PasswordDeriveBytes. Text is encoded as UTF-16 before encryption, and the
 * ciphertext is returned as Base64. Decrypt reverses each step with the same derivation.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ContentManager.DataModel.Security
{
	public class CryptDeprecated
	{
        static private byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
		{
			using var ms = new MemoryStream();

			using var alg = Aes.Create();

            alg.Key = Key;
            alg.IV = IV;

            using CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream flushes the final padded block into the memory stream;
            // reading ms before this would miss that block.
            cs.Close();

            return ms.ToArray();
        }

		static readonly byte[] pdbBytes = Encoding.ASCII.GetBytes("PDB_SALT_PLACEHOLDER");

        public static string Encrypt(string clearText, string Password)
		{
			byte[] bytesToBeEncrypted = Encoding.Unicode.GetBytes(clearText);

            PasswordDeriveBytes passwordBytes = new PasswordDeriveBytes(Password, pdbBytes);

            // The key takes the first 32 bytes of the derived stream and the IV the next 16.
            // Decrypt must request them in the same order and sizes to get matching values.
            byte[] Key = passwordBytes.GetBytes(32);
            byte[] IV = passwordBytes.GetBytes(16);

            var bytesEncrypted = Encrypt(bytesToBeEncrypted, Key, IV);

            return System.Convert.ToBase64String(bytesEncrypted);
        }

        static private byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            using var ms = new MemoryStream();

            using var alg = Aes.Create();

            alg.Key = Key;
            alg.IV = IV;

            using CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();

            return ms.ToArray();
        }

        public static string Decrypt(string cipherText, string Password)
		{
			// Throws FormatException if the input is not valid Base64.
			var bytesToBeDecrypted = System.Convert.FromBase64String(cipherText);

			PasswordDeriveBytes passwordBytes = 
				new PasswordDeriveBytes(Password, pdbBytes);

			var Key = passwordBytes.GetBytes(32);
			var IV = passwordBytes.GetBytes(16);

			var bytesDecrypted = Decrypt(bytesToBeDecrypted, Key, IV);

			var unicode = new UnicodeEncoding();
			return unicode.GetString(bytesDecrypted);
		}
	}
}
