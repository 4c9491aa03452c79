/*
 * Converts certificates between PEM text and .NET X509Certificate objects through BouncyCastle,
 * and writes key pairs as ASCII PEM. It also packs a PEM certificate and a private key into a
 * password-protected PKCS#12 (PFX) byte array. ConvertToPfx parses the certificate with
 * CreateX509Certificate and the key with CreateKeyParameter before building the store.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

namespace ContentManager.Util
{
    public static partial class CryptoUtil
    {

        public static System.Security.Cryptography.X509Certificates.X509Certificate PemToX509Certificate(TextReader reader)
        {
            // Reads only the first PEM object from the reader and parses its DER content as a
            // certificate.
            var pem = new PemReader(reader);
            var pemObj = pem.ReadPemObject();
            var bcCert = new X509CertificateParser().ReadCertificate(pemObj.Content);
            return DotNetUtilities.ToX509Certificate(bcCert);
        }

        public static string PemFromX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            // The .NET certificate is converted to BouncyCastle form so PemWriter can emit it as
            // text into the StringWriter.
            var bcCert = DotNetUtilities.FromX509Certificate(cert);

            using (var buf = new StringWriter())
            {
                var pw = new PemWriter(buf);
                pw.WriteObject(bcCert);
                buf.Flush();
                return buf.ToString();
            }
        }

        // converts a PEM cert and a private key to a Pfx cert
        public static byte[] ConvertToPfx(string certificatePem, string privateKey, string password)
        {
            AsymmetricKeyParameter keyParams = CreateKeyParameter(privateKey);
            var cert = CreateX509Certificate(certificatePem);

            var certEntry = new X509CertificateEntry(cert);
            string name = cert.SubjectDN.ToString();

            var pki = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyParams);
            var prKey = pki.ToAsn1Object().GetEncoded();

            var pkcs12builder = new Pkcs12StoreBuilder();
            pkcs12builder.SetUseDerEncoding(true);
            var store = pkcs12builder.Build();
            // Stores the key under a fresh GUID alias with a one-certificate chain, so each call
            // produces a different alias.
            store.SetKeyEntry(Guid.NewGuid().ToString(), new AsymmetricKeyEntry(keyParams), new[] { certEntry });

            byte[] pkcs12;
            using (var p12Stream = new MemoryStream())
            {
                // The password protects the saved store, and SecureRandom supplies the randomness
                // used while saving it.
                store.Save(p12Stream, password.ToCharArray(), new SecureRandom());
                pkcs12 = p12Stream.ToArray();
            }

            return pkcs12;
        }

        private static X509Certificate CreateX509Certificate(string certificate)
        {
            X509Certificate cert;
            // Null or empty input yields null instead of throwing.
            if (string.IsNullOrEmpty(certificate))
            {
                cert = null;
            }
            else
            {
                // Strips both PEM markers and every line feed, leaving only the Base64 body to
                // decode into DER bytes.
                certificate = certificate.Replace("-----BEGIN CERTIFICATE-----", "\n")
                    .Replace("-----END CERTIFICATE-----", "")
                    .Replace("\n", "");

                var raw = Base64.Decode(certificate);
                cert = new X509CertificateParser().ReadCertificate(raw);
            }

            return cert;
        }

        public static byte[] PemFromKey(AsymmetricAlgorithm key)
        {
            // DotNetUtilities.GetKeyPair converts the .NET key into a BouncyCastle key pair, which
            // PemAsciiFromObject writes as PEM.
            return PemAsciiFromObject(DotNetUtilities.GetKeyPair(key));
        }

        private static byte[] PemAsciiFromObject(object obj)
        {
            using (var buf = new MemoryStream())
            using (var tw = new StreamWriter(buf, System.Text.Encoding.ASCII))
            {
                var pw = new PemWriter(tw);
                pw.WriteObject(obj);
                // Flushing moves the writer's buffered text into buf; without it ToArray could
                // return too few bytes or none. ASCII has no preamble, so the array holds only the
                // PEM text.
                tw.Flush();
                return buf.ToArray();
            }
        }
    }
}
