/*
 * Loads a stream as a string. GetReader guesses the encoding: UTF-16 little-endian, UTF-8 or code
 * page 1252. The typed accessors cast the base Content to string, and one of them also reads the
 * version under the base lock.
 */
using System;
using System.IO;
using System.Text;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.Download.Cache
{
    public class TextStrategy : BaseStrategy
    {
        /// <summary>
        /// Code page 1252 is the fallback when no sign of UTF-8 is found.
        /// </summary>
        public static readonly Encoding DefaultEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);

        public override object LoadFromStream(Stream stream, DynamicUrl dynamicUrl)
        {
            // Disposing the reader also closes the stream it reads from.
            using (var textReader = GetReader(stream))
            {
                return textReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the version and the content under the same lock, so the two are taken together.
        /// </summary>
        public string Text(out int version)
        {
            lock (this._lock)
            {
                version = this.Version;
                return this.Text();
            }
        }

        public string Text()
        {
            return (string)this.Content;
        }

        public static StreamReader GetReader(Stream urlStream)
        {
            StreamReader urlReader = null;
            // For a seekable stream of at least 2 bytes, a zero second byte is taken as UTF-16 LE.
            // For example, "A" encodes as 41 00. The position is reset to 0 afterwards.
            if (urlStream.CanSeek && urlStream.Length > 1)
            {
                urlStream.Position = 1;
                var firstBytes = (ushort)urlStream.ReadByte();
                urlStream.Position = 0;
                if (firstBytes == 0)
                {
                    urlReader = new StreamReader(urlStream, Encoding.Unicode);
                }
            }
            if (urlReader == null)
            {
                // The true flag lets the reader honour a byte order mark.
                urlReader = new StreamReader(urlStream, true);
                if (urlReader.CurrentEncoding.Equals(Encoding.UTF8))
                {
                    // Copies everything left in the source into memory. The returned reader then
                    // reads this copy and not the caller's stream.
                    var ms = new MemoryStream();
                    urlStream.CopyTo(ms);
                    var bytes = ms.Length;
                    ms.Position = 0;
                    var isUtf8 = false;

                    // look for preamble
                    byte[] preamble = { 0xEF, 0xBB, 0xBF };
                    // Streams shorter than 3 bytes skip the preamble check.
                    if (bytes >= 3)
                    {
                        isUtf8 = true;
                        while (ms.Position < preamble.Length && isUtf8)
                        {
                            isUtf8 &= (byte)ms.ReadByte() == preamble[ms.Position];
                        }
                    }

                    // if we didn't see a preamble, look for extended characters in the first couple kb of the file
                    if (!isUtf8)
                    {
                        ms.Position = 0;
                        // Reads up to the first 1000 bytes in pairs. A lead byte with its top two
                        // bits set, followed by a byte with its top bit set, marks UTF-8. For
                        // example, C3 A9 ("é" in UTF-8) matches, while E9 78 does not.
                        while (!isUtf8 && ms.Position < Math.Min(1000, bytes))
                        {
                            var firstByte = (byte)ms.ReadByte();
                            if ((firstByte & 0xC0) == 0xC0 && ms.Position < bytes)
                            {
                                isUtf8 = ((byte)ms.ReadByte() & 0x80) == 0x80;
                            }
                        }
                    }
                    ms.Position = 0;
                    // Disposing this reader closes the original stream, so the caller's stream is
                    // unusable after GetReader returns.
                    urlReader.Dispose();
                    urlReader = new StreamReader(ms, isUtf8 ? Encoding.UTF8 : DefaultEncoding);
                }
            }
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"Text file encoding detected: {urlReader.CurrentEncoding}.");
            }

            return urlReader;
        }
    }
}
