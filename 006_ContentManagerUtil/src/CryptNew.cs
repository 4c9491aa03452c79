/*
 * Encrypts and decrypts byte arrays and strings with AES, either from a caller-supplied key and IV
 * or from a password stretched by PBKDF2 with a fixed salt, and computes MD5 digests of files and
 * streams. The password overloads draw a 32-byte key and then a 16-byte IV from one
 * Rfc2898DeriveBytes instance and pass them to the key/IV overloads, so encryption and decryption
 * match only while both draw the bytes in that order. SparseHashValue turns a byte budget into a
 * gap between 4096-byte blocks, and SparseHash digests only the blocks it lands on, reporting
 * progress through ProgressDelegate.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace ContentManager.Util
{
    public static class CryptNew
    {
        // Block size to read when computing rough hash
        private const int BlockSize = 4096;

        #region Encryption

        /// <summary>
        /// Runs clearData through an AES encryptor that writes into a memory buffer. Aes.Create
        /// defaults to CBC with PKCS7 padding, so the output is the input length rounded up to the
        /// next multiple of 16: 20 bytes give 32, and 16 bytes also give 32. The Key setter throws
        /// unless the key is 16, 24 or 32 bytes, and the IV setter throws unless the IV is 16
        /// bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Aes algorithm = Aes.Create())
                {
                    algorithm.Key = key;
                    algorithm.IV = iv;

                    using (CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearData, 0, clearData.Length);
                        // Closing the CryptoStream writes the final padded block, so reading ms
                        // before this would miss it; ToArray still works on the closed
                        // MemoryStream.
                        cs.Close();
                        return ms.ToArray();
                    }
                }
            }
        }

        public static string Encrypt(string clearText, string password)
        {
            // The text is encoded as UTF-16 (Encoding.Unicode), and the string Decrypt overload
            // decodes with the same encoding, so the two must stay in step.
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            var pdb = CreateRfc2898DeriveBytes(password, pdbBytes);
            // GetBytes(32) runs before GetBytes(16), so the key is the first 32 derived bytes and
            // the IV the next 16; swapping the calls here or in Decrypt makes the two sides
            // disagree.
            var bytes = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));

            return Convert.ToBase64String(bytes);
        }

        public static byte[] Encrypt(byte[] clearData, string password)
        {
            var pdb = CreateRfc2898DeriveBytes(password, pdbBytes);
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        public static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Aes algorithm = Aes.Create())
                {
                    algorithm.Key = key;
                    algorithm.IV = iv;
                    // Decryption also runs in write mode. Close strips the PKCS7 padding and
                    // throws CryptographicException when the padding is invalid, as it usually is
                    // with a wrong key or IV.
                    using (CryptoStream cs = new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherData, 0, cipherData.Length);
                        cs.Close();
                        return ms.ToArray();
                    }
                }
            }
        }

        public static string Decrypt(string cipherText, string password)
        {
            // Expects the Base64 text that the string Encrypt overload returns;
            // Convert.FromBase64String throws FormatException for anything else.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            var pdb = CreateRfc2898DeriveBytes(password, pdbBytes);
            var clearBytes = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));

            return Encoding.Unicode.GetString(clearBytes);
        }

        public static byte[] Decrypt(byte[] cipherData, string password)
        {
            var pdb = CreateRfc2898DeriveBytes(password, pdbBytes);
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
        #endregion

        #region Hash

        public static byte[] HashValue(string path)
        {
            // The file is opened read-only with FileShare.Read, so other readers can keep it open,
            // and it is disposed after hashing.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return HashValue(fs);
            }
        }

        public static byte[] HashValue(Stream stream)
        {
            return HashUtil.MD5Hash(stream);
        }

        // this method does a rough hash, based on not every single byte in the stream being evaluated
        public static byte[] SparseHashValue(string path, long maxBytesToHash, ProgressDelegate callback)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return SparseHashValue(fs, maxBytesToHash, callback);
            }
        }

        // this method does a fast, rough hash, based on not every single byte in the stream/file being evaluated
        public static byte[] SparseHashValue(Stream stream, long maxBytesToHash, ProgressDelegate callback)
        {
            // Turns the byte budget into a gap between blocks. For a 1,000,000-byte stream and a
            // budget of 100,000, 10 minus 1 is 9, and 9 times 4096 gives a 36,864-byte skip after
            // each block. A stream shorter than the budget gives 0 from the integer division, so
            // the result is -4096, clamped to 0. A budget of 0 or less also leaves 0, so every
            // byte is hashed.
            long skip = 0;
            if (maxBytesToHash > 0)
            {
                skip = BlockSize * ((stream.Length / maxBytesToHash) - 1);
                if (skip < 0)
                {
                    skip = 0;
                }
            }

            return SparseHash(stream, skip, callback);
        }

        /// <summary>
        /// Needs a seekable stream, because it seeks forward and reads Length. It reads one block
        /// ahead: each pass skips, reads the next block into readLast, then digests the block read
        /// before it. The loop stops right after a read returns 0, so each nonempty read is
        /// digested once. An empty stream digests nothing and yields the MD5 of empty input.
        /// </summary>
        private static byte[] SparseHash(Stream stream, long skipCount, ProgressDelegate callback)
        {
            if (skipCount < 0)
            {
                skipCount = 0;
            }

            MD5Digest md5 = new MD5Digest();

            int count;
            int lastCount;
            byte[] read = new byte[BlockSize];
            byte[] readLast = new byte[read.Length];

            long bytesRead = count = stream.Read(read, 0, read.Length);
            do
            {
                stream.Seek(skipCount, SeekOrigin.Current);
                bytesRead += lastCount = stream.Read(readLast, 0, readLast.Length);

                md5.BlockUpdate(read, 0, count);

                // Swapping the buffers instead of copying keeps the block just read as the next
                // one to digest.
                var temp = read;
                read = readLast;
                readLast = temp;
                count = lastCount;

                // bytesRead counts only bytes actually read, not skipped ones, so with a non-zero
                // skip it stays below totalBytes.
                callback?.Invoke(bytesRead, stream.Length);
            } while (lastCount > 0);

            byte[] hash = new byte[md5.GetDigestSize()];

            md5.DoFinal(hash, 0);

            return hash;
        }

        public static string HashToString(byte[] hash)
        {
            // Writes lowercase hex, two characters per byte, so a 16-byte MD5 digest becomes 32
            // characters.
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
        #endregion

        public delegate void ProgressDelegate(long bytesRead, long totalBytes);

        /// <summary>
        /// Uses PBKDF2 with HMAC-SHA1 and 1000 iterations. Changing any argument or the salt
        /// changes the derived key and IV, and data encrypted before the change would no longer
        /// decrypt.
        /// </summary>
        private static Rfc2898DeriveBytes CreateRfc2898DeriveBytes(string password, byte[] salt)
        {
            return new Rfc2898DeriveBytes(password, salt, iterations: 1000, hashAlgorithm: HashAlgorithmName.SHA1);
        }

        /// <summary>
        /// Fixed salt shared by every password overload, so a given password always derives the
        /// same key and IV.
        /// </summary>
        private static readonly byte[] pdbBytes = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };
    }
}
