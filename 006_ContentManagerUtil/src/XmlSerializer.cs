/*
 * Binds one XmlSerializer for type T and one namespace set, both made in the constructor, so
 * callers can read and write T without passing them each time. Every method forwards to the
 * matching XmlSerializerUtil method together with these two objects.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ContentManager.Util
{
    public class XmlSerializer<T>
    {
        public XmlSerializer()
        {
            CoreSerializer = new XmlSerializer(typeof(T));
            // Each wrapper gets its own namespace set. Because the property returns that same
            // object, any change made to it applies to all later writes through this wrapper.
            Namespaces = XmlSerializerUtil.DefaultNamespaces();
        }

        public XmlSerializer CoreSerializer { get; }

        public XmlSerializerNamespaces Namespaces { get; }

        public T FromStream(Stream stream)
        {
            return XmlSerializerUtil.FromStream<T>(stream, CoreSerializer);
        }

        public T FromTextReader(TextReader reader)
        {
            return XmlSerializerUtil.FromTextReader<T>(reader, CoreSerializer);
        }

        public T FromString(string s)
        {
            return XmlSerializerUtil.FromString<T>(s, CoreSerializer);
        }

        /// <summary>
        /// backupPath is optional. XmlSerializerUtil.FromFile falls back to the backup when the
        /// primary can't be read, and returns default(T) if neither file can be read.
        /// </summary>
        public T FromFile(string path, string backupPath = null)
        {
            return XmlSerializerUtil.FromFile<T>(path, CoreSerializer, backupPath);
        }

        public void ToStream(T data, Stream stream)
        {
            XmlSerializerUtil.ToStream(data, stream, CoreSerializer, Namespaces);
        }

        public void ToFile(T data, string path, string backupPath = null)
        {
            XmlSerializerUtil.ToFile(data, path, CoreSerializer, Namespaces, backupPath);
        }

        public string ToString(T data)
        {
            return XmlSerializerUtil.ToString(data, CoreSerializer, Namespaces);
        }

        public string ToStringNoHeader(T data)
        {
            return XmlSerializerUtil.ToStringNoHeader(data, CoreSerializer, Namespaces);
        }

        public void ToWriter(T data, XmlWriter writer)
        {
            XmlSerializerUtil.ToWriter(data, writer, CoreSerializer, Namespaces);
        }

        public void ToTextWriter(T data, TextWriter writer)
        {
            XmlSerializerUtil.ToTextWriter(data, writer, CoreSerializer, Namespaces);
        }
    }
}
