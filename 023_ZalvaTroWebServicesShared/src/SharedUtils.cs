/*
 * Gathers helpers for hash text, HTTP error exceptions, service URLs and log upload file names.
 * NewCustomError turns an error code into a BasicHttpResponseException only when the code parses
 * as an HttpStatusCode. The CheckForCustomError overloads map such an exception back to a
 * ZalvatroServicesException, or to an AuthenticationException for Unauthorized.
 * GenerateLogUploadServerFilename and TryParseDateTimeFromLogFileName share one name layout, so
 * the parser reads back the UTC time the generator wrote.
 */
using ContentManager.Util;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace ZalvaTro.WebServicesShared
{
    public static class SharedUtils
    {
        public static readonly string LoginUniqueInstallGuidKey = "uniqueInstallGuid";
        public static readonly string LoginUsernameKey = "username";
        public static readonly string LoginPasswordKey = "password";
        public static readonly string LoginCompanyKey = "company";

        public static readonly string ErrorDetailNamespaceUri = "http://vendor.example/";

        public static readonly string ErrorCodeNodeName = "ErrorCode";
        public static readonly string ErrorCodeAuthentication = "Unauthorized";

        public static readonly string ErrorMessageNodeName = "ErrorMessage";

        public static readonly string ErrorNode = "Error";
        public static readonly string ErrorNodeNS = "Error Node";

        public static string HashValue(Stream stream)
        {
            return FormatHash(CryptNew.HashValue(stream));
        }

        /// <summary>
        /// True only for a BasicHttpResponseException whose message starts with the fixed
        /// SOAPAction text, compared case-sensitively under the current culture.
        /// </summary>
        public static bool IsWebMethodNotFoundError(Exception ex)
        {
            return (ex is BasicHttpResponseException && ex.Message != null && ex.Message.StartsWith(@"Server did not recognize the value of HTTP Header SOAPAction"));
        }

        public static string SparseHashValue(Stream stream, long maxBytesToHash)
        {
            return FormatHash(CryptNew.SparseHashValue(stream, maxBytesToHash, null));
        }

        /// <summary>
        /// BitConverter writes each byte as two uppercase hex digits joined by hyphens, so bytes
        /// 0x0A and 0xFF give "0A-FF".
        /// </summary>
        static string FormatHash(byte[] hash)
        {
            return BitConverter.ToString(hash);
        }

        public static BasicHttpResponseException NewCustomError(string message, string errorCode)
        {
            var doc = new XmlDocument();

            var node = doc.CreateNode(XmlNodeType.Element, ErrorNode, ErrorNodeNS);
            var errorCodeNode = (XmlElement)doc.CreateNode(XmlNodeType.Element, ErrorCodeNodeName, ErrorDetailNamespaceUri);
            errorCodeNode.InnerText = errorCode;
            node.AppendChild(errorCodeNode);

            var errorMessageNode = (XmlElement)doc.CreateNode(XmlNodeType.Element, ErrorMessageNodeName, ErrorDetailNamespaceUri);
            errorMessageNode.InnerText = message;
            node.AppendChild(errorMessageNode);


            HttpStatusCode thisError;
            // Enum.TryParse accepts a status name such as "NotFound" or any integer string such as
            // "404", and names are matched case-sensitively. Any other code raises
            // ArgumentException naming errorCode.
            if (Enum.TryParse(errorCode, out thisError))
            {
                return new BasicHttpResponseException(thisError, false, message);
            }

            throw new ArgumentException(null, nameof(errorCode));
        }
        /// <summary>
        /// Returns null unless e.Error is a BasicHttpResponseException with a message. The status
        /// code's enum name becomes ErrorCode and the message is kept: status 401 gives
        /// "Unauthorized" and an AuthenticationException, and 404 gives "NotFound" and a plain
        /// ZalvatroServicesException.
        /// </summary>
        public static ZalvatroServicesException CheckForCustomError(AsyncCompletedEventArgs e)
        {
            var basicHttpResponseException = e.Error as BasicHttpResponseException;
            if (basicHttpResponseException != null && basicHttpResponseException.Message != null)
            {

                var code = basicHttpResponseException.StatusCode.ToString();
                var info = basicHttpResponseException.Message;

                // Compares against the status code name, so an AuthenticationException is returned
                // only if that name equals "Unauthorized".
                if (String.Equals(code, ErrorCodeAuthentication, StringComparison.CurrentCultureIgnoreCase))
                {
                    return new AuthenticationException(code, info);
                }

                return new ZalvatroServicesException(code, info);
            }

            return null;
        }

        /// <summary>
        /// Applies the same mapping to task failures. GetBaseException unwraps to the innermost
        /// cause, which must itself be the BasicHttpResponseException, and a null argument also
        /// gives null.
        /// </summary>
        public static ZalvatroServicesException CheckForCustomError(AggregateException e)
        {
            if (e != null)
            {
                var basicHttpResponseException = e.GetBaseException() as BasicHttpResponseException;
                if (basicHttpResponseException != null && basicHttpResponseException.Message != null)
                {

                    var code = basicHttpResponseException.StatusCode.ToString();
                    var info = basicHttpResponseException.Message;

                    if (String.Equals(code, ErrorCodeAuthentication, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return new AuthenticationException(code, info);
                    }

                    return new ZalvatroServicesException(code, info);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Appends serviceName after exactly one slash unless the base already ends with "/" plus
        /// that name. A base of "root" or "root/" with service "Auth" gives "root/Auth", and
        /// "root/Auth" comes back unchanged.
        /// </summary>
        public static string RemoteAddress(string baseZalvatroServicesUrl, string serviceName)
        {
            var remoteAddress = baseZalvatroServicesUrl;
            if (!remoteAddress.EndsWith(@"/" + serviceName))
            {
                if (!remoteAddress.EndsWith(@"/"))
                {
                    remoteAddress += @"/";
                }
                remoteAddress += serviceName;
            }
            return remoteAddress;
        }


        /// <summary>
        /// The date and time fields use hyphens and a period, so a generated name contains no colon
        /// or slash.
        /// </summary>
        const string LogDateFormat = "yyyy-MM-dd";
        const string LogTimeFormat = "HH-mm-ss.ff";
        const string LogFileNameFieldSeparator = "--";

        /// <summary>
        /// Joins the player name, date and time with "--" and adds a .zip extension, taking the
        /// time from the current UTC clock. At 14:05:09.37 UTC the name ends "--14-05-09.37.zip",
        /// after the yyyy-MM-dd date field.
        /// </summary>
        public static string GenerateLogUploadServerFilename(string playerName)
        {
            var now = DateTime.UtcNow.ToString(LogDateFormat + LogFileNameFieldSeparator + LogTimeFormat);

            return playerName + LogFileNameFieldSeparator + now + ".zip";
        }

        public static bool TryParseDateTimeFromLogFileName(string path, out DateTime parsedDateTime)
        {
            parsedDateTime = DateTime.MinValue;

            // The date and time are the last two fields, so a "--" inside the player name does not
            // shift them.
            var args = Path.GetFileNameWithoutExtension(path).Split(new string[] { LogFileNameFieldSeparator }, StringSplitOptions.None);

            // A name with fewer than three fields cannot hold a player name, date and time, so the
            // method returns false with DateTime.MinValue.
            var result = args.Length >= 3;

            if (result)
            {
                var dateString = args[args.Length - 2];
                var timeString = args[args.Length - 1];

                // Both fields are parsed together as an exact invariant-culture pattern, so a time
                // field like "14-05-09.37" must carry exactly two fraction digits.
                result = DateTime.TryParseExact(dateString + timeString, LogDateFormat + LogTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsedDateTime);

                if (result)
                {
                    // AssumeUniversal alone returns the instant converted to local time, so
                    // ToUniversalTime turns it back into a Utc-kind value.
                    parsedDateTime = parsedDateTime.ToUniversalTime();
                }
            }

            return result;
        }
    }
}
