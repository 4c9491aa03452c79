using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents a packet of information on the client, which allows external
    /// display of arbitrary content
    /// </summary>
    public class ContentAddress : BaseLevel
    {
        // Mandatory
        string _regionId;      // A region id
        string _contentId;     // A content id
        string _templateId;    // A string specifying a valid template GUID
        int _templateIndex;    // An int index into the above template

        // Optional
        string _text = string.Empty;   // Text overlaid on the other content

        // Typical constructor
        public ContentAddress() { }

        // Make a content address that will activate the specified template
        public ContentAddress(System.Guid templateId)
            : this(templateId.ToString())
        { }

        public ContentAddress(string templateId)
            : this()
        {
            _templateId = templateId;
        }

        [XmlIgnore]
        public override bool NameSpecified { get { return false; } }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Unique identifier of the region a content item is displayed in
        /// </summary>
        [ExternalProperty("property_regionId")]
        public virtual string RegionId
        {
            get
            {
                return _regionId;
            }

            set
            {
                _regionId = value;
            }
        }

        /// <summary>
        /// Unique identifier of the content item
        /// </summary>
        [ExternalProperty("property_contentId")]
        public virtual string ContentId
        {
            get
            {
                return _contentId;
            }

            set
            {
                _contentId = value;
            }
        }

        /// <summary>
        /// True if the content id starts with "+"
        /// </summary>
        [XmlIgnore]
        public virtual bool IsAdvance
        {
            // Any id beginning with "+" counts as an advance, not just "+1"; the setter ignores
            // the assigned value and always writes "+1", so setting false still turns the address
            // into an advance.
            get { return !string.IsNullOrEmpty(ContentId) && (ContentId.StartsWith("+")); }
            set { ContentId = "+1"; }
        }

        /// <summary>
        /// True if the content id starts with "-"
        /// </summary>
        [XmlIgnore]
        public virtual bool IsRewind
        {
            // Any id beginning with "-" counts as a rewind; the setter ignores the value and
            // always writes "-1", even when assigned false.
            get { return !string.IsNullOrEmpty(ContentId) && (ContentId.StartsWith("-")); }
            set { ContentId = "-1"; }
        }

        /// <summary>
        /// True if the content id starts with "startregion"
        /// </summary>
        [XmlIgnore]
        public virtual bool IsStartRegion
        {
            // Prefix match, so "startregionX" also counts; assigning either true or false writes
            // "startregion".
            get { return !string.IsNullOrEmpty(ContentId) && (ContentId.StartsWith("startregion")); }
            set { ContentId = "startregion"; }
        }

        /// <summary>
        /// True if the content id starts with "endregion"
        /// </summary>
        [XmlIgnore]
        public virtual bool IsEndRegion
        {
            // Prefix match, as above; assigning either true or false writes "endregion".
            get { return !string.IsNullOrEmpty(ContentId) && (ContentId.StartsWith("endregion")); }
            set { ContentId = "endregion"; }
        }

        /// <summary>
        /// Optional text to be overlaid on region content
        /// </summary>
        public virtual string Text
        {
            get { return _text; }
            // Null is stored as an empty string, so Text is never null and Equals compares it
            // without a null case.
            set { _text = value ?? string.Empty; }
        }

        /// <summary>
        /// Unique identifier of the template containing the display info for this content
        /// </summary>
        [ExternalProperty("property_templateId")]
        public virtual string TemplateId
        {
            get
            {
                return _templateId;
            }

            set
            {
                _templateId = value;
            }
        }

        /// <summary>
        /// Index of the template region (within the specified template) that
        /// content should be displayed in
        /// </summary>
        [ExternalProperty("property_templateIndex")]
        public virtual int TemplateIndex
        {
            get
            {
                return _templateIndex;
            }

            set
            {
                _templateIndex = value;
            }
        }

        public virtual void UpdateReferences(IDictionary<System.Guid, System.Guid> idMapping)
        {
            System.Guid parsedGuid;
            // Each id is remapped only when it parses as a Guid and the mapping has an entry for
            // it; marker ids such as "+1" or "startregion" fail to parse and are left as they are.
            if (System.Guid.TryParse(_templateId, out parsedGuid))
            {
                // The lookup reuses parsedGuid as its out value, so on a miss it is reset to
                // Guid.Empty; every later step parses again before reading it.
                if (idMapping.TryGetValue(parsedGuid, out parsedGuid))
                {
                    _templateId = parsedGuid.ToString();
                }
            }
            if (System.Guid.TryParse(_regionId, out parsedGuid))
            {
                if (idMapping.TryGetValue(parsedGuid, out parsedGuid))
                {
                    _regionId = parsedGuid.ToString();
                }
            }
            if (System.Guid.TryParse(_contentId, out parsedGuid))
            {
                if (idMapping.TryGetValue(parsedGuid, out parsedGuid))
                {
                    _contentId = parsedGuid.ToString();
                }
            }
        }

        public override string ToString()
        {
            // Marker ids are tested first, so an advance address reads "Advance" whatever template
            // or region it also holds.
            if (IsAdvance)
                return "Advance";
            else if (IsRewind)
                return "Rewind";
            else if (IsStartRegion)
                return "Start Region";
            else if (IsEndRegion)
                return "End Region";
            else
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Each part appears only when its id is not a null or empty Guid; for example
                // template T at index 2 plus region R gives "Template: T[2], Region: R".
                if (!Forms.IsNullOrEmptyGuid(TemplateId))
                    builder.Append("Template: " + TemplateId + "[" + TemplateIndex.ToString() + "]");
                if (!Forms.IsNullOrEmptyGuid(RegionId))
                {
                    // The separator goes in only after an earlier part, so a lone region or
                    // content id has no leading comma.
                    if (builder.Length > 0)
                        builder.Append(", ");
                    builder.Append("Region: " + RegionId);
                }
                if (!Forms.IsNullOrEmptyGuid(ContentId))
                {
                    if (builder.Length > 0)
                        builder.Append(", ");
                    builder.Append("Content: " + ContentId);
                }
                return builder.ToString();
            }
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                // The cast throws InvalidCastException when source is not a ContentAddress.
                ContentAddress s = (ContentAddress)source;
                RegionId = s.RegionId;
                ContentId = s.ContentId;
                TemplateId = s.TemplateId;
                // Text goes through its setter, so a null source value becomes empty here.
                Text = s.Text;
                TemplateIndex = s.TemplateIndex;
            }
        }

        public override bool Equals(object obj)
        {
            // Any subclass instance passes this test, and the other object's type is not compared,
            // so equality is field-by-field only.
            if (!(obj is ContentAddress))
                return false;

            var other = (ContentAddress)obj;
            return TemplateId == other.TemplateId &&
                   RegionId == other.RegionId &&
                   ContentId == other.ContentId &&
                   TemplateIndex == other.TemplateIndex &&
                   Text == other.Text;
        }

        public override int GetHashCode()
        {
            // The hash depends only on the runtime type, so all instances of one type share a
            // value; it stays consistent with Equals, which uses mutable fields, because it never
            // reads them.
            Type type = this.GetType();
            // A type whose name starts with "CProxyType" hashes as its base type, so it gives the
            // same value as that base type.
            if (type.ToString().StartsWith("CProxyType"))
                type = type.BaseType;
            return type.GetHashCode();
        }
    }
}
