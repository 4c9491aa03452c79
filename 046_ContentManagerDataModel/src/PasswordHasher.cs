using System;
using System.Security.Cryptography;
using System.Text;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Password hashing for users and the player's REST service credentials.
    /// The current format (GenerateHashedPassword / ValidatePassword) is one byte array: a random salt
    /// followed by the PBKDF2 (HMAC-SHA256) hash of the password. The two legacy formats (a RIPEMD-160
    /// hash, and an Rfc2898 hash stored with its salt) can only be validated, never written.
    /// </summary>
    public static class PasswordHasher
    {
        private const int SaltLength = 16;
        private const int HashLength = 32;
        private const int Iterations = 10000;

        /// <summary>
        /// Hashes the password with a new random salt; the salt is the first bytes of the result.
        /// </summary>
        public static byte[] GenerateHashedPassword(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            var salt = new byte[SaltLength];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            var result = new byte[SaltLength + HashLength];
            Buffer.BlockCopy(salt, 0, result, 0, SaltLength);
            Buffer.BlockCopy(Derive(password, salt), 0, result, SaltLength, HashLength);
            return result;
        }

        /// <summary>
        /// Whether the password matches a hash made by GenerateHashedPassword. A null, or wrongly
        /// sized, hash never matches.
        /// </summary>
        public static bool ValidatePassword(byte[] hashedPassword, string testPassword)
        {
            if (hashedPassword == null || hashedPassword.Length != SaltLength + HashLength || testPassword == null)
            {
                return false;
            }

            var salt = new byte[SaltLength];
            Buffer.BlockCopy(hashedPassword, 0, salt, 0, SaltLength);
            var expected = new byte[HashLength];
            Buffer.BlockCopy(hashedPassword, SaltLength, expected, 0, HashLength);
            return FixedTimeEquals(expected, Derive(testPassword, salt));
        }

        /// <summary>
        /// The oldest format: the Base64 RIPEMD-160 hash of the UTF-8 password.
        /// </summary>
        public static bool ValidateRipeMd160Password(string passwordHash, string testPassword)
        {
            if (string.IsNullOrEmpty(passwordHash) || testPassword == null)
            {
                return false;
            }

            using (var ripeMd = new RIPEMD160Managed())
            {
                var hash = ripeMd.ComputeHash(Encoding.UTF8.GetBytes(testPassword));
                return FixedTimeEquals(Encoding.ASCII.GetBytes(passwordHash), Encoding.ASCII.GetBytes(Convert.ToBase64String(hash)));
            }
        }

        /// <summary>
        /// The Rfc2898 format: the Base64 hash of hashLength bytes, derived with the Base64 salt
        /// (default iteration count).
        /// </summary>
        public static bool ValidateRfc2898Password(int hashLength, string hash, string salt, string testPassword)
        {
            if (string.IsNullOrEmpty(hash) || string.IsNullOrEmpty(salt) || testPassword == null)
            {
                return false;
            }

            using (var derive = new Rfc2898DeriveBytes(testPassword, Convert.FromBase64String(salt)))
            {
                return FixedTimeEquals(Convert.FromBase64String(hash), derive.GetBytes(hashLength));
            }
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return derive.GetBytes(HashLength);
            }
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            int diff = 0;
            for (int i = 0; i < a.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
