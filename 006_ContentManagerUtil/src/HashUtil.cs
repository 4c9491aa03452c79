/*
 * Thin wrappers over BouncyCastle that compute HMAC-RIPEMD160 and HMAC-MD5 of a byte array under a
 * key, and MD5 digests of a byte array or a stream. Each call builds a fresh digest, so no state
 * is shared between calls. The HMAC output length comes from GetMacSize: 20 bytes for RIPEMD-160
 * and 16 for MD5.
 */
using System.Security.Cryptography;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Digests;


namespace ContentManager.Util
{
	public static class HashUtil
	{
		public static byte[] HMACRIPEMD160(byte[] value, byte[] key)
		{
			var hmac = new HMac(new RipeMD160Digest());
			hmac.Init(new KeyParameter(key));
			byte[] hash = new byte[ hmac.GetMacSize() ];
			hmac.BlockUpdate(value, 0, value.Length);
			hmac.DoFinal(hash, 0);
			return hash;
		}
		

		public static byte[] HMACMD5(byte[] value, byte[] key)
		{
			var hmac = new HMac(new MD5Digest());
			hmac.Init(new KeyParameter(key));
			byte[] hash = new byte[ hmac.GetMacSize() ];
			hmac.BlockUpdate(value, 0, value.Length);
			hmac.DoFinal(hash, 0);
			return hash;
		}
		
		
		public static byte[] MD5Hash(Stream data)
		{
			IDigest digest = new MD5Digest();
			var buffer = new byte[4096];
			int size;
			// Reads 4096-byte blocks from the stream's current position until Read returns 0; the
			// stream is left at its end and is not closed.
			while ((size = data.Read(buffer, 0, buffer.Length)) > 0) {
				digest.BlockUpdate(buffer, 0, size);
			}
			
			var result = new byte[ digest.GetDigestSize() ];
			digest.DoFinal(result, 0);
			return result;
		}
		
		
		public static byte[] MD5Hash(byte[] input)
		{
			MD5Digest digest = new MD5Digest();
			digest.BlockUpdate(input, 0, input.Length);
			byte[] digestBytes = new byte[ digest.GetDigestSize() ];
			digest.DoFinal(digestBytes, 0);
			return digestBytes;
		}
	}
}
