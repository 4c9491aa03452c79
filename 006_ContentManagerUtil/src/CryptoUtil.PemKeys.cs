using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;

namespace ContentManager.Util
{
    public static partial class CryptoUtil
    {
        /// <summary>
        /// Reads the private key of a PEM text, in PKCS#1 ("RSA PRIVATE KEY", "EC PRIVATE KEY") or
        /// PKCS#8 ("PRIVATE KEY") form.
        /// </summary>
        private static AsymmetricKeyParameter CreateKeyParameter(string privateKey)
        {
            using (var reader = new StringReader(privateKey))
            {
                var pemObject = new PemReader(reader).ReadObject();
                switch (pemObject)
                {
                    case AsymmetricCipherKeyPair keyPair:
                        return keyPair.Private;
                    case AsymmetricKeyParameter key when key.IsPrivate:
                        return key;
                    default:
                        throw new ArgumentException("The text holds no private key.", nameof(privateKey));
                }
            }
        }
    }
}
