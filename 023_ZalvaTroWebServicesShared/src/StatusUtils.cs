/*
 * Converts a status XML element into a sorted map from child name to inner XML, and back again.
 * While reading, selected children whose values are themselves XML are also spread into extra
 * keys, each formed by prefixing an inner element name with the parent name. The downloaded
 * content file list also becomes one comma-separated entry. KvsToXmlElement goes the other way and
 * writes each pair as a child element with text content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ZalvaTro.WebServicesShared
{
    public static class StatusUtils
	{
		/// <summary>
		/// Every child node becomes a key, so a text child enters as "#text". When a name repeats,
		/// the first value stays and a warning is logged, yet flattening still runs again for the
		/// repeat. Keys come back sorted by the default string comparer.
		/// </summary>
		public static IDictionary<string, string> XmlElementToKvs(XmlElement element, bool flattenValues = true)
		{
			var status = new SortedDictionary<string, string>();
			
			var enumerator = ((IEnumerable)element).GetEnumerator();

			while (enumerator.MoveNext())
			{
				var childNode = (XmlNode)enumerator.Current;
				var kv = new KeyValuePair<string, string>(childNode.Name, childNode.InnerXml);
				
				if (!status.ContainsKey(kv.Key))
				{
					status.Add(kv.Key, kv.Value);
				}
				else
				{
					Logging.Logger.WarnFormat("Duplicate entry found for {0}", kv.Key);
				}
				
				// Only StatusBuilder cares about this, as it can parse the strings for potential
				// useful errors.
				if (flattenValues)
				{
					FlattenStatusValues(kv, status);
				}
			}

			return status;
		}

		/// <summary>
		/// Returns null for null kvs. Each key must be a valid XML name or CreateElement throws.
		/// Values are stored as escaped text, so XML held in a value comes back from
		/// XmlElementToKvs as escaped inner XML, not as child elements.
		/// </summary>
		public static XmlElement KvsToXmlElement(string rootNodeName, XmlDocument doc, IEnumerable<KeyValuePair<string, string>> kvs)
		{
			if (kvs == null)
			{
				return null;
			}

			var result = doc.CreateElement(rootNodeName);

			foreach (var kv in kvs)
			{
				var node = doc.CreateElement(kv.Key);
				node.InnerText = kv.Value;
				result.AppendChild(node);
			}

			return result;
		}

		/// <summary>
		/// The six listed keys go through FlattenValues. RemoteDeploymentDownloadedContentFiles
		/// also adds RemoteDeploymentDownloadedFileNames, holding the text of each top-level
		/// element in its value, so ContentFile elements a.swf and b.swf give "a.swf, b.swf".
		/// </summary>
		static void FlattenStatusValues(KeyValuePair<string, string> kv, IDictionary<string, string> values)
		{
			FlattenValues(new List<string> {
					"LastContentPlayed",
					"ZalvatroServicesConnectionProperties",
					"SoftwareUpdateConnectionProperties",
					"ChannelOverride",
					"ConnectionProperties",
					"ProxyConnectionProperties"
				}, kv, values);

			if ("RemoteDeploymentDownloadedContentFiles".Equals(kv.Key, StringComparison.InvariantCulture))
			{
				// The XML looks like this:
				/*
 * <Value Name="Deployment Files" Type="res_Deployment">
                <RemoteDeploymentDownloadedContentFiles>
                    <ContentFile>514c669204384252b93205674c0a5a34.swf</ContentFile>
                    <ContentFile>6c8858bbffee401c9a4ae2e6f127eacb.swf</ContentFile>
                    <ContentFile>07eb9def0ca046e1825f8aaa9dbdadb7.swf</ContentFile>
                    <ContentFile>45673f5e43c9487f8c59d130ac948e5f.swf</ContentFile>
                    <ContentFile>f175743cfb2442e1816ab1000d711b17.swf</ContentFile>
                    <ContentFile>8c5b4726d9f54a3d9db449aec7243090.swf</ContentFile>
                </RemoteDeploymentDownloadedContentFiles>
 */

				try
				{
					IEnumerable<string> fileNames = from elmt in ReadXmlDocumentFragment(kv.Value) select elmt.Value;

					// The query is lazy, so parsing happens in ToArray, which keeps parse errors
					// inside the try.
					var fileNamesString = string.Join(", ", fileNames.ToArray());
					values.Add("RemoteDeploymentDownloadedFileNames", fileNamesString);
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// For a listed key, parses the value and adds each element as the parent name plus the
		/// child name. ConnectionProperties holding
		/// &lt;Host&gt;h&lt;/Host&gt;&lt;Port&gt;80&lt;/Port&gt; adds ConnectionPropertiesHost =
		/// "h" and ConnectionPropertiesPort = "80". Any exception, including an Add of a key
		/// already in values, stops the loop without error, and pairs added before it remain.
		/// </summary>
		static void FlattenValues(IList<string> flattenKeyNames, KeyValuePair<string, string> kv, IDictionary<string, string> values)
		{
			// Status strings are populated into KV, then flattened into the superset
			// We need to make sure that anything that's stored as XML gets brought up to the surface as its KV components.
			if (flattenKeyNames.Contains(kv.Key))
			{
				try
				{
					var flattenResult = new Dictionary<string, string>();
					ReadFragment(kv.Value, flattenResult);

					// We resheath these newly found child values as descendants of our
					// parent name. IE LastContentPlayedUrl = "valueHere"
					foreach (var flat in flattenResult)
					{
						values.Add(kv.Key + flat.Key, flat.Value);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Tracks a single pending element. An empty element like &lt;A/&gt; stores null,
		/// &lt;A&gt;&lt;/A&gt; stores "", and when an element has several text nodes the last one
		/// wins. Each end tag stores the pending pair and then clears it.
		/// </summary>
		static void ReadFragment(string xmlFragment, Dictionary<string, string> result)
		{
			var xmlReader = new XmlTextReader(xmlFragment, XmlNodeType.Element, null);
			string currentElementName = null;
			string currentElementValue = string.Empty;

			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.IsEmptyElement)
					{
						result[xmlReader.Name] = null;
					}
					else
					{
						currentElementName = xmlReader.Name;
						currentElementValue = string.Empty;
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.Text)
				{
					if (!string.IsNullOrEmpty(currentElementName))
					{
						currentElementValue = xmlReader.Value;
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.EndElement)
				{
					result[currentElementName] = currentElementValue;

					currentElementName = null;
					currentElementValue = string.Empty;
				}
			}
		}

		/// <summary>
		/// Lazily yields each top-level element of a fragment that may hold several roots.
		/// XNode.ReadFrom consumes a whole element and moves the reader past it, so only
		/// non-element nodes need an explicit Read.
		/// </summary>
		static IEnumerable<XElement> ReadXmlDocumentFragment(string xmlStr)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;

			using XmlReader xr = XmlReader.Create(new StringReader(xmlStr), settings);

			while (xr.ReadState != ReadState.EndOfFile)
			{
				if (xr.NodeType != XmlNodeType.Element)
				{
					xr.Read();
					continue;
				}

				if (XNode.ReadFrom(xr) is not XElement element)
				{
					continue;
				}

				yield return element;
			}
		}
	}
}
