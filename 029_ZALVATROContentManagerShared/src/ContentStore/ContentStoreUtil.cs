/*
 * Fetches an RSS listing from a content store server over HTTPS and reports the outcome in a
 * result object instead of throwing. The request URL carries the customer name, the password and
 * the current time, each encrypted with one shared AES instance and a fixed key, then Base64 and
 * URL encoded. A lazily created web request wrapper is shared by every fetch. The call path runs
 * GetContentStoreItemsRssXml, then GetDropinString, then Encrypt, then Encrypting, then
 * GetLegalKey.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ContentManager.Util;
using System.IO;
using System.Net;

namespace ZALVATRO.ContentManagerShared.ContentStore
{
    public static class ContentStoreUtil
    {
        private static WebRequestWrapper _webClient;
        /// <summary>
        /// The getter creates the wrapper on first use and reuses it on later calls. Assigning null
        /// makes the next get create a new one.
        /// </summary>
        public static WebRequestWrapper WebClient
        {
            get
            {
                if (_webClient == null)
                {
					_webClient = new WebRequestWrapper();
                }
                return _webClient;
            }

            set { _webClient = value; }
        }

        public const string DropinPage = "dropin.aspx";

        /// <summary>
        /// ReturnCode 0 means the XML loaded. Any other value comes with a Message that describes
        /// the failure.
        /// </summary>
        public class ContentStoreItemsReturnObject
        {
            public ContentStoreItemsReturnObject(int returncode, string message, XmlDocument xmldoc)
            {
                ReturnCode = returncode;
                Message = message;
                RssXmlDocument = xmldoc;
            }

            public virtual int ReturnCode { get; set; }

            public virtual string Message { get; set; }

            public virtual XmlDocument RssXmlDocument { get; set; }
        }


        /// <summary>
        /// Connection and parse failures become return codes. The code is an HTTP status when the
        /// server answered with one, 2 when there was no response, and 502 for any other error.
        /// </summary>
        public static ContentStoreItemsReturnObject GetContentStoreItemsRssXml(string server, string username, string password)
        {
            XmlDocument doc = new XmlDocument();
            ContentStoreItemsReturnObject ret = new ContentStoreItemsReturnObject(0, null, doc);
                            
            string url = null;
            try
            {
                url = "https://" + server + "/" + QueryPage + GetDropinString(username, password);

                WebRequestWrapper wc = WebClient;
                wc.Encoding = Encoding.UTF8;
                // Headers belong to the shared wrapper, so they remain on it after this call.
                wc.Headers.Add("User-Agent", Paths.WebUserAgent);
                XmlReaderSettings settings = new XmlReaderSettings();
                // With DTDs prohibited and no resolver, the reader fetches nothing external. A
                // document with a DOCTYPE makes Load throw, and the general catch turns that into
                // 502.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                using (Stream stream = wc.OpenRead(url))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    doc.Load(reader);
                }

                // The document is stored before the html check, so a 502 for an HTML page still
                // returns that page in RssXmlDocument.
                ret.RssXmlDocument = doc;

                if (doc.DocumentElement.Name == "html")
                {
                    throw new Exception("Content Store returned invalid data.");
                }
            }
            catch (WebException we)
            {
                // The code stays 2 when there is no HTTP response, for example when the connection
                // is refused. Otherwise it becomes the real status, for example 401.
                ret.ReturnCode = 2;
                HttpWebResponse response = we.Response as HttpWebResponse;
                if (response != null)
                {
                    ret.ReturnCode = (int)response.StatusCode;
                }
                ret.Message = "Failed to connect to Content Store: " + we.Message;
                // The logged URL stops before the query string, so the encrypted ID, KEY and VAL
                // values stay out of the log.
                Logging.Logger.Error("Error while attempting to connect to Content Store using URL \"" + "https://" + server + "/" + QueryPage + "\": " + we.Message, we);
            }
            catch (Exception e)
            {
                ret.ReturnCode = 502;
                ret.Message = "Failed to connect to Content Store: " + e.Message;
                Logging.Logger.Error("Error while attempting to connect to Content Store using URL \"" + "https://" + server + "/" + QueryPage + "\": " + e.Message, e);
            }
            return ret;
        }

        private class clsEncryption
        {
            /// <summary>
            /// Assigning Key later resizes the algorithm to the padded key's length, so the 256 set
            /// by the default constructor holds only until the first call.
            /// </summary>
            private SymmetricAlgorithm cryptoService; 
            public clsEncryption()
            {
                cryptoService = new AesCryptoServiceProvider();
                cryptoService.BlockSize = 128;
                cryptoService.KeySize = 256;
            }

            public clsEncryption(SymmetricAlgorithm aSymmetricAlgorithms)
            {
                cryptoService = aSymmetricAlgorithms;
            }

            /// <summary>
            /// This pads the key with spaces up to the smallest legal size that fits it, counting
            /// one byte per character. For AES the sizes start at 128 bits and step by 64. A
            /// 10-character key is 80 bits, which fits in 128, so it is padded to 16 characters. A
            /// 20-character key is 160 bits, which moves the size to 192, so it is padded to 24.
            /// </summary>
            private byte[] GetLegalKey(string Key)
            {
                string sTemp;
                if (cryptoService.LegalKeySizes.Length > 0)
                {
                    int moreSize = cryptoService.LegalKeySizes[0].MinSize;
                    // key sizes are in bits
                    while (Key.Length * 8 > moreSize)
                    {
                        moreSize += cryptoService.LegalKeySizes[0].SkipSize;
                    }
                    sTemp = Key.PadRight(moreSize / 8, ' ');
                }
                else
                    sTemp = Key;
                // convert the secret key to byte array
                return ASCIIEncoding.ASCII.GetBytes(sTemp);
            }

            /// <summary>
            /// The text becomes ASCII bytes, so non-ASCII characters turn into '?'. The padded key
            /// is used for both Key and IV. FlushFinalBlock writes the last padded block, and the
            /// ciphertext would be incomplete without it. The result is Base64.
            /// </summary>
            public string Encrypting(string source, string key)
            {
                var textBytes = ASCIIEncoding.ASCII.GetBytes(source);
                var ms = new MemoryStream();
                var _key = GetLegalKey(key);
                cryptoService.Key = _key;
                cryptoService.IV = _key;
                var encrypt = cryptoService.CreateEncryptor();
                var cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write);
                cs.Write(textBytes, 0, textBytes.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }

            /// <summary>
            /// This reverses Encrypting. A bad Base64 string, a wrong key or broken padding returns
            /// an empty string, which callers cannot tell apart from an empty plaintext.
            /// </summary>
            public string Decrypting(string source, string key)
            {
                try
                {
                    var convertBytes = Convert.FromBase64String(source);
                    var ms = new MemoryStream(convertBytes, 0, convertBytes.Length);
                    var _key = GetLegalKey(key);
                    cryptoService.Key = _key;
                    cryptoService.IV = _key;
                    var decrypt = cryptoService.CreateDecryptor();
                    var reader = new StreamReader(new CryptoStream(ms, decrypt, CryptoStreamMode.Read));
                    return reader.ReadToEnd();
                }
                catch
                { }
                return string.Empty;
            }
        }

        const string _encryptionKey = "KEY_PLACEHOLDER";
        /// <summary>
        /// One instance serves every Encrypt call, and each call resets Key and IV on the same
        /// algorithm object.
        /// </summary>
        private static clsEncryption _encrypter = new clsEncryption();

        public const string QueryPage = "ContentConciergesQuery.ashx";

        public static string GetDropinString(string a_customer, string password)
        {
            // DateTime.Now.ToString() follows the current culture's format, so the encrypted
            // timestamp text depends on the machine's settings.
            string keyDate = Encrypt(DateTime.Now.ToString());
            string keyPassword = Encrypt(password);
            string encryptCustomer = Encrypt(a_customer);
            // Base64 output can hold '+', '/' and '=', so UrlEncode is needed to keep those values
            // intact in the query string.
            return "?ID=" + System.Net.WebUtility.UrlEncode(encryptCustomer) + "&KEY=" + System.Net.WebUtility.UrlEncode(keyDate) + "&VAL=" + System.Net.WebUtility.UrlEncode(keyPassword);
        }

        public static string Encrypt(string text)
        {
            return _encrypter.Encrypting(text, _encryptionKey);
        }
    }
}
