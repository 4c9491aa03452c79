/*
 * Data format for XML sources: an XPath picks the rows, an optional stylesheet held as a
 * DynamicUrl applies to them, and two flags choose whether child nodes and attributes are used.
 * Both flags default to true. The stylesheet starts as a default built from
 * DeploymentBehavior.CopySource and is written to XML as a path string. It is also reported in
 * Urls and in DependentPersistentItems. Equals, GetHashCode and Assign each cover all four
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [ExternalProperty(100)]
    public class XmlDataFormat : DataFormat
    {
        #region Constructors

        public XmlDataFormat()
        { }

        /// <summary>
        /// Sets the field directly, bypassing the virtual XPath setter, so subclasses that ignore
        /// that setter can still fix their XPath here.
        /// </summary>
        public XmlDataFormat(string xpath)
        {
            _xpath = xpath;
        }
        #endregion

        #region Public properties

        [ExternalProperty("property_xPath")]
        public virtual string XPath
        {
            get { return _xpath; }
            // Null is stored as an empty string.
            set { _xpath = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        [ExternalProperty("property_stylesheet")]
        public virtual DynamicUrl Stylesheet
        {
            get { return _stylesheet; }
            // Goes through ProcessChange with BaseLevel.Changed instead of a plain assignment.
            set { this.ProcessChange(ref _stylesheet, value, nameof(Stylesheet), BaseLevel.Changed); }
        }

        /// <summary>
        /// Written under the element name StylesheetPath; the getter gives the path of any
        /// stylesheet, or an empty string when there is none.
        /// </summary>
        [XmlElement(nameof(StylesheetPath))]
        public virtual string SerializableStylesheetPath
        {
            get
            {
                var stylesheet = Stylesheet;
                return (stylesheet == null) ? string.Empty : stylesheet.Path;
            }
            // Applies only while the stylesheet is null or still equal to a fresh default, so a
            // stylesheet already set to something else is not overwritten on read. An empty value
            // clears it to null.
            set
            {
                if (Stylesheet == null || Stylesheet.Equals(DefaultStylesheet))
                {
                    Stylesheet = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
                }
            }
        }

        /// <summary>
        /// Unlike the serialized form, the getter returns a path only for file stylesheets; the
        /// setter replaces the stylesheet unconditionally.
        /// </summary>
        [XmlIgnore]
        public virtual string StylesheetPath
        {
            get
            {
                var stylesheet = Stylesheet;
                return (stylesheet == null || !stylesheet.IsFile()) ? string.Empty : stylesheet.Path;
            }
            set => Stylesheet = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
        }

        [ExternalProperty("property_useChildNodes")]
        public virtual bool UseChildNodes
        {
            get { return _useChildNodes; }
            set { _useChildNodes = value; }
        }

        [ExternalProperty("property_useAttributes")]
        public virtual bool UseAttributes
        {
            get { return _useAttributes; }
            set { _useAttributes = value; }
        }

        #endregion

        #region Overrides
        public override string ToString()
        {
            return "XML Document: " + XPath;
        }

        /// <summary>
        /// Exact runtime type is required. Stylesheets match when both are null or empty by
        /// DynamicUrl.IsNullOrEmpty, or when this one equals the other's.
        /// </summary>
        public override bool Equals(object that)
        {
            if (this == that) return true;

            bool result = false;
            var thatFormat = that as XmlDataFormat;
            if (thatFormat != null && thatFormat.GetType() == this.GetType())
            {
                var thisStylesheet = Stylesheet;
                result = this.XPath == thatFormat.XPath
                    && ((DynamicUrl.IsNullOrEmpty(thisStylesheet) && DynamicUrl.IsNullOrEmpty(thatFormat.Stylesheet))
                        || (thisStylesheet != null && thisStylesheet.Equals(thatFormat.Stylesheet)))
                    && this.UseAttributes == thatFormat.UseAttributes
                    && this.UseChildNodes == thatFormat.UseChildNodes;
            }

            return result;
        }

        /// <summary>
        /// XORs the hashes of all four settings, using 0 for a null stylesheet.
        /// </summary>
        public override int GetHashCode()
        {
            return XPath.GetHashCode()
                ^ (Stylesheet == null ? 0 : Stylesheet.GetHashCode())
                ^ UseAttributes.GetHashCode()
                ^ UseChildNodes.GetHashCode();
        }

        /// <summary>
        /// Adds the stylesheet, when set, to the collection returned by base.Urls.
        /// </summary>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                var urls = base.Urls;
                var stylesheet = Stylesheet;
                if (stylesheet != null)
                {
                    urls.Add(stylesheet);
                }
                return urls;
            }
        }

        /// <summary>
        /// Settings are copied through their setters after base state. When Cloning is set the
        /// stylesheet is cloned; otherwise both objects share the same DynamicUrl.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source) return;
            base.Assign(source);
            var xml = (XmlDataFormat)source;
            this.XPath = xml.XPath;
            this.UseAttributes = xml.UseAttributes;
            this.UseChildNodes = xml.UseChildNodes;
            this.Stylesheet = Cloning
                ? this.Clone(xml.Stylesheet)
                : xml.Stylesheet;
        }

        /// <summary>
        /// Copies the base list before appending, so the list from the base class is not modified
        /// here.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var list = new List<ILevel>(base.DependentPersistentItems);
                var stylesheet = Stylesheet;
                if (stylesheet != null)
                {
                    list.Add(stylesheet);
                }
                return list;
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// Builds a new DynamicUrl on each access, so comparisons against it must use Equals rather
        /// than reference identity.
        /// </summary>
        private static DynamicUrl DefaultStylesheet => new DynamicUrl(DeploymentBehavior.CopySource);

        /// <summary>
        /// Row path used when no XPath is given to the constructor.
        /// </summary>
        protected string _xpath = "//Row";

        #endregion

        #region Private fields

        private bool _useAttributes = true;
        private bool _useChildNodes = true;
        private DynamicUrl _stylesheet = DefaultStylesheet;

        #endregion
    }
}
