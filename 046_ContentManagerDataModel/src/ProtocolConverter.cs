/*
 * Maps Protocol values to display names and back through one fixed pair table. Lookups scan the
 * pairs in order, so the first matching entry decides.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public static class ProtocolConverter
    {
        /// <summary>
        /// A new array is built on every access, so changing a returned array never affects later
        /// lookups.
        /// </summary>
        private static IEnumerable<KeyValuePair<Protocol, string>> Map
        {
            get
            {
                return new KeyValuePair<Protocol, string>[]
                {
                    new KeyValuePair<Protocol, String>(Protocol.Ftp, "FTP"),
                    new KeyValuePair<Protocol, String>(Protocol.Zalvatro, "ZALVATRO Services"),
                    new KeyValuePair<Protocol, String>(Protocol.Http, "HTTP"),
                    new KeyValuePair<Protocol, String>(Protocol.Https, "HTTPS"),
                    new KeyValuePair<Protocol, String>(Protocol.Lan, "LAN"),
                    new KeyValuePair<Protocol, String>(Protocol.Sftp, "SFTP"),
                    new KeyValuePair<Protocol, String>(Protocol.ZalvatroDrive, "ZALVATRO Drive"),
                    new KeyValuePair<Protocol, String>(Protocol.ZalvatroCloud, "ZALVATRO Cloud"),
                };
            }
        }

        public static String ProtocolToString(Protocol p)
        {
            foreach (KeyValuePair<Protocol, string> pair in Map)
            {
                if (pair.Key == p)
                {
                    return pair.Value;
                }
            }
            // A Protocol value absent from the table, such as a cast integer, throws instead of
            // returning a default.
            throw new ArgumentException("Unknown protocol type: " + p);
        }

        public static Boolean TryStringToProtocol(String s, out Protocol result)
        {
            // result stays Ftp when nothing matches, so callers must check the return value.
            result = Protocol.Ftp;
            Boolean match = false;
            foreach (KeyValuePair<Protocol, string> pair in Map)
            {
                // Case is ignored, so "https" maps to Https. A null s matches nothing and returns
                // false.
                if (String.Equals(pair.Value, s, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = pair.Key;
                    match = true;
                    break;
                }
            }

            return match;
        }

        public static Protocol StringToProtocol(String s)
        {
            Protocol result;
            if (!TryStringToProtocol(s, out result))
            {
                // Unlike the Try form, an unmatched string throws.
                throw new ArgumentException("Unknown protocol value: " + s);
            }

            return result;
        }
    }
}
