/*
 * Converts pipe request and response objects to and from their wire form using the
 * XmlSerializer<T> passed in by the caller. The byte-array path goes through a string: the
 * serializer writes the object as text, and the text is encoded as UTF-16 little-endian
 * (Encoding.Unicode), so both ends must decode with that same encoding. The stream path hands the
 * stream straight to the serializer and leaves the encoding to it. The public Request and Response
 * methods only forward to the shared private generic helpers, so both message kinds use identical
 * handling.
 */
using System.IO;
using System.Text;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Utility functions used by both client and servers
    /// of Content Player pipes.
    /// </summary>
    /// <remarks>
    /// Some functions from Util.XmlSerializer would fit well here, but
    /// placing the serializer in Util.dll would taint Util.dll with
    /// sensitivity about unused serialization settings.
    /// </remarks>
    public static class PipeUtil
    {
        public static byte[] RequestToBytes<TRequest>(TRequest request, XmlSerializer<TRequest> ser)
        {
            return ObjectToBytes<TRequest>(request, ser);
        }

        public static byte[] ResponseToBytes<TResponse>(TResponse response, XmlSerializer<TResponse> ser)
        {
            return ObjectToBytes<TResponse>(response, ser);
        }

        private static byte[] ObjectToBytes<T>(T obj, XmlSerializer<T> ser)
        {
            string serString = ser.ToString(obj);
            // GetBytes writes no byte-order mark and uses two bytes per character here, so "AB"
            // becomes the four bytes 41 00 42 00.
            return Encoding.Unicode.GetBytes(serString);
        }

        public static void ResponseToStream<TResponse>(TResponse response, Stream stream, XmlSerializer<TResponse> ser)
        {
            ObjectToStream<TResponse>(response, stream, ser);
        }

        private static void ObjectToStream<T>(T obj, Stream stream, XmlSerializer<T> ser)
        {
            ser.ToStream(obj, stream);
        }

        public static TRequest RequestFromBytes<TRequest>(byte[] bytes, XmlSerializer<TRequest> ser)
        {
            return ObjectFromBytes<TRequest>(bytes, ser);
        }

        public static TRequest RequestFromStream<TRequest>(Stream stream, XmlSerializer<TRequest> ser)
        {
            return ObjectFromStream<TRequest>(stream, ser);
        }

        public static TResponse ResponseFromBytes<TResponse>(byte[] bytes, XmlSerializer<TResponse> ser)
        {
            return ObjectFromBytes<TResponse>(bytes, ser);
        }

        private static T ObjectFromBytes<T>(byte[] bytes, XmlSerializer<T> ser)
        {
            // Must mirror ObjectToBytes: UTF-16 little-endian without a byte-order mark, then
            // parsed as text by the serializer.
            string serString = Encoding.Unicode.GetString(bytes);
            return ser.FromString(serString);
        }

        private static T ObjectFromStream<T>(Stream stream, XmlSerializer<T> ser)
        {
            return ser.FromStream(stream);
        }
    }
}
