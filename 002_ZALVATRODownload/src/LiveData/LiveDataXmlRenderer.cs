/*
 * Renders live data rows as an XML document and saves it to a stream. The base class calls the
 * overrides in order: StartRows builds the document and its root, StartRow adds a row element,
 * WriteFieldNameToRow adds one child element per field whose text is the value, EndRow ends the
 * row, and EndRows saves the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    internal class LiveDataXmlRenderer : LiveDataRenderer
    {
        public LiveDataXmlRenderer (IPlayerContext context)
            : base (context)
        {}
        
        /// <summary>
        /// Caches the element name chosen for each field name for as long as the renderer lives, so
        /// each distinct field name is checked only once.
        /// </summary>
        private readonly IDictionary<string, string> _nameMap = new Dictionary<string, string>();
        
        
        private XmlDocument _doc;
        private XmlElement _root;
        private XmlElement _rowElement;

        
        protected override void StartRows()
        {
            _doc = new XmlDocument();
            _root = _doc.CreateElement(RowsKey);
            _doc.AppendChild(_root);
        }


        protected override void StartRow()
        {
            _rowElement = _doc.CreateElement(RowKey);
            _root.AppendChild(_rowElement);
        }


        protected override void WriteFieldNameToRow(string fieldName, string value)
        {
            if (!_nameMap.ContainsKey(fieldName))
            {
                _nameMap[fieldName] = EnsureValidElementName(fieldName);
            }
            
            XmlElement cellElement = _doc.CreateElement(_nameMap[fieldName]);
            
            cellElement.InnerText = value;
            
            _rowElement.AppendChild(cellElement);
        }
        
        /// <summary>
        /// VerifyName returns a valid name unchanged and throws otherwise; EncodeName then escapes
        /// invalid characters, so "1abc" becomes "_x0031_abc".
        /// </summary>
        private static string EnsureValidElementName(string fieldName)
        {
            try
            {
                return XmlConvert.VerifyName(fieldName);
            }
            catch (XmlException)
            {
                // Escape invalid element names like names starting with a number
                return XmlConvert.EncodeName(fieldName);
            }
        }


        protected override void EndRow()
        {
            _rowElement = null;
        }


        /// <summary>
        /// The fields are cleared before saving, so the next StartRows always begins with a new
        /// document.
        /// </summary>
        protected override void EndRows(Stream stream)
        {
            XmlDocument doc = _doc;
            _root = null;
            _doc = null;
            
            doc.Save(stream);
        }
    }
}
