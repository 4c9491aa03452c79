// Moved here from 017_ZalvaTroDriveClient/ContentManagerUtil, where another helper wrote it for its caller.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ContentManager.Util
{
	public partial class Protection
	{
		/// <summary>
		/// Encrypts as `openssl enc -aes-256-cbc -md md5 -base64` does: key and IV from the passphrase and a random
		/// 8-byte salt (EVP_BytesToKey, MD5), result is Base64 of "Salted__" + salt + cipher text.
		/// </summary>
		public string OpenSSLEncrypt(string plainText, string passphrase)
		{
			byte[] salt = new byte[8];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(salt);
			}
			DeriveKeyAndIV(Encoding.UTF8.GetBytes(passphrase), salt, out byte[] key, out byte[] iv);
			byte[] cipher;
			using (var aes = Aes.Create())
			{
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = key;
				aes.IV = iv;
				using (var encryptor = aes.CreateEncryptor())
				{
					byte[] plain = Encoding.UTF8.GetBytes(plainText);
					cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				}
			}
			using (var result = new MemoryStream())
			{
				byte[] magic = Encoding.ASCII.GetBytes("Salted__");
				result.Write(magic, 0, magic.Length);
				result.Write(salt, 0, salt.Length);
				result.Write(cipher, 0, cipher.Length);
				return Convert.ToBase64String(result.ToArray());
			}
		}

		private static void DeriveKeyAndIV(byte[] password, byte[] salt, out byte[] key, out byte[] iv)
		{
			var keyAndIv = new byte[48];
			byte[] block = new byte[0];
			int filled = 0;
			using (var md5 = MD5.Create())
			{
				while (filled < keyAndIv.Length)
				{
					byte[] input = new byte[block.Length + password.Length + salt.Length];
					Buffer.BlockCopy(block, 0, input, 0, block.Length);
					Buffer.BlockCopy(password, 0, input, block.Length, password.Length);
					Buffer.BlockCopy(salt, 0, input, block.Length + password.Length, salt.Length);
					block = md5.ComputeHash(input);
					int count = Math.Min(block.Length, keyAndIv.Length - filled);
					Buffer.BlockCopy(block, 0, keyAndIv, filled, count);
					filled += count;
				}
			}
			key = new byte[32];
			iv = new byte[16];
			Buffer.BlockCopy(keyAndIv, 0, key, 0, 32);
			Buffer.BlockCopy(keyAndIv, 32, iv, 0, 16);
		}
	}
}
