using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ContentManager.Util
{
	/// <summary>
	/// A dictionary that XmlSerializer can write and read. Each pair is written as
	/// &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt;, with the key and value
	/// serialized by the XmlSerializer of their own types.
	/// </summary>
	[Serializable]
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		private const string ItemElementName = "item";
		private const string KeyElementName = "key";
		private const string ValueElementName = "value";

		public SerializableDictionary()
		{
		}

		public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
		}

		protected SerializableDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Adds the pairs read to the ones already held; a repeated key throws.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));

			var wasEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (wasEmpty)
			{
				return;
			}

			reader.MoveToContent();
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ItemElementName)
				{
					reader.Skip();
					reader.MoveToContent();
					continue;
				}

				reader.ReadStartElement(ItemElementName);
				reader.MoveToContent();

				reader.ReadStartElement(KeyElementName);
				var key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.MoveToContent();

				var value = default(TValue);
				if (reader.IsStartElement(ValueElementName))
				{
					if (reader.IsEmptyElement)
					{
						// An empty value element stands for a null value.
						reader.Skip();
					}
					else
					{
						reader.ReadStartElement(ValueElementName);
						value = (TValue)valueSerializer.Deserialize(reader);
						reader.ReadEndElement();
					}
					reader.MoveToContent();
				}

				Add(key, value);

				reader.ReadEndElement();
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);

			foreach (var pair in this)
			{
				writer.WriteStartElement(ItemElementName);

				writer.WriteStartElement(KeyElementName);
				keySerializer.Serialize(writer, pair.Key, namespaces);
				writer.WriteEndElement();

				writer.WriteStartElement(ValueElementName);
				if (pair.Value != null)
				{
					valueSerializer.Serialize(writer, pair.Value, namespaces);
				}
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
		}
	}
}
