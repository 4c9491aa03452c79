/*
 * Describes a URL-based HTML content item with browser display options (scroll bars, popups,
 * clipping, body size, show delay, preferred browser, cookie handling) and a reference to
 * alternate content. Most setters pass through ProcessChange with a display label, while the
 * Serializable* string properties convert with invariant culture and write the backing field
 * directly. Enum and geometry values have paired string forms so XML or external properties can
 * carry text. FallbackContentUniqueId and ForwardFallbackPlayBehaviors are XmlIgnore aliases of
 * the alternate properties. Assign copies every stored option through the public setters after
 * base.Assign.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

using ContentManager.Util;

namespace ContentManager.DataModel
{
    [Serializable,
        XmlInclude(typeof (SyndicatedContent)),
        XmlInclude(typeof (HtmlAppContent))]
    public class HtmlContent : InteractiveContent, IUpdatable, IAlternateContentProvider
    {
        private bool _showScrollBars;
        private bool _allowPopups;
        private string _elementsToRemove = String.Empty;
        private Rectangle _clipRectangle = Rectangle.Empty;
        private bool _useClipRectangle;
        /// <summary>
        /// Starts true, unlike the other flags in this class.
        /// </summary>
        private bool _forwardPlayBehaviors = true;
        private bool _useBrowserBodySize;
        private Size _browserBodySize = Size.Empty;
        private int _documentShowDelay;
        private BrowserKind _preferredBrowser;
        private CookieBehavior _cookieBehavior;

        /// <summary>
        /// Uses DeploymentBehavior.UseCurrentLocation, and also gives XmlSerializer the public
        /// parameterless constructor it needs.
        /// </summary>
        public HtmlContent() : this(DeploymentBehavior.UseCurrentLocation) { }

        public HtmlContent(DeploymentBehavior deploymentBehavior) : base(deploymentBehavior) { }

        public override bool IsUrlBased()
        {
            return true;
        }

        /// <summary>
        /// Fixed at two minutes; XmlIgnore keeps it out of XML.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan DefaultDuration
        {
            get
            {
                return TimeSpan.FromMinutes(2);
            }
        }

        /// <summary>
        /// The body only forwards to the base, so this override's effect is the XmlIgnore and
        /// ExternalProperty attributes it adds.
        /// </summary>
        [XmlIgnore,
            ExternalProperty("property_updateInterval")]
        public override TimeSpan UpdateInterval
        {
            get
            {
                return base.UpdateInterval;
            }

            set
            {
                base.UpdateInterval = value;
            }
        }

        [ExternalProperty("property_showScrollBars")]
        public virtual bool ShowScrollBars
        {
            get
            {
                return _showScrollBars;
            }

            set
            {
                ProcessChange(ref _showScrollBars, value, "Show scroll bars");
            }
        }

        [ExternalProperty("property_allowPopups")]
        public virtual bool AllowPopups
        {
            get
            {
                return _allowPopups;
            }

            set
            {
                ProcessChange(ref _allowPopups, value, "Allow popups");
            }
        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        [ExternalProperty("property_elementsToRemove")]
        public virtual string ElementsToRemove
        {
            get
            {
                return _elementsToRemove;
            }

            set
            {
                ProcessChange(ref _elementsToRemove, value, "Elements to remove");
            }
        }

        [ExternalProperty("property_forwardPlayBehaviors", ExternalPropertyAttribute.TabType.General, false, 110, "alternate")]
        public virtual bool ForwardPlayBehaviors
        {
            get
            {
                return _forwardPlayBehaviors;
            }
            set
            {
                ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors");
            }
        }

        /// <summary>
        /// Alias for ForwardPlayBehaviors; XmlIgnore stops the same flag being written to XML
        /// twice.
        /// </summary>
        [XmlIgnore]
        public virtual bool ForwardFallbackPlayBehaviors
        {
            get
            {
                return ForwardPlayBehaviors;
            }
            set
            {
                ForwardPlayBehaviors = value;
            }
        }

        /// <summary>
        /// A pass-through override that marks the inherited idle duration XmlIgnore for this type.
        /// </summary>
        [XmlIgnore]
        public override TimeSpan IdleTimerDuration
        {
            get
            {
                return base.IdleTimerDuration;
            }

            set
            {
                base.IdleTimerDuration = value;
            }
        }

        [ExternalProperty("property_useClipRectangle", ExternalPropertyAttribute.TabType.General, false, 100, "clipRectangle")]
        public virtual bool UseClipRectangle
        {
            get
            {
                return _useClipRectangle;
            }

            set
            {
                ProcessChange(ref _useClipRectangle, value, "Use clip rectangle");
            }
        }

        /// <summary>
        /// Serialized as a Rectangle element. The label text passed to ProcessChange comes from
        /// RectangleToText with ";" and no explicit culture, unlike SerializableClipRectangle.
        /// </summary>
        public virtual Rectangle ClipRectangle
        {
            get
            {
                return _clipRectangle;
            }

            set
            {
                ProcessChange(ref _clipRectangle, value, "Clip rectangle", Forms.RectangleToText(value, ";"));
            }
        }

        /// <summary>
        /// The invariant-culture, ";"-separated text form exposed as the external property. Text
        /// that TryRectangleFromText rejects leaves the current rectangle unchanged, and a parsed
        /// value goes straight to the field, bypassing ProcessChange.
        /// </summary>
        [XmlIgnore,
            ExternalProperty("property_clipRectangle", ExternalPropertyAttribute.TabType.General, false, 110, "clipRectangle")]
        public virtual string SerializableClipRectangle
        {
            get
            {
                return Forms.RectangleToText(_clipRectangle, I18n.InvariantCulture, ";");
            }

            set
            {
                Rectangle parsedValue = Rectangle.Empty;
                if (Forms.TryRectangleFromText(value, I18n.InvariantCulture, ";", out parsedValue))
                    _clipRectangle = parsedValue;
            }
        }

        [ExternalProperty("property_useBrowserBodySize", ExternalPropertyAttribute.TabType.General, false, 120, "clipRectangle")]
        public virtual bool UseBrowserBodySize
        {
            get
            {
                return _useBrowserBodySize;
            }

            set
            {
                ProcessChange(ref _useBrowserBodySize, value, "Use browser body size");
            }
        }

        [ExternalProperty("property_browserBodySize", ExternalPropertyAttribute.TabType.General, false, 130, "clipRectangle")]
        public virtual Size BrowserBodySize
        {
            get
            {
                return _browserBodySize;
            }

            set
            {
                ProcessChange(ref _browserBodySize, value, "Browser body size", Forms.SizeToText(value));
            }
        }

        /// <summary>
        /// Invariant-culture text of BrowserBodySize, XmlIgnore and without ExternalProperty.
        /// Unparsable input keeps the old size, and a parsed one is stored without ProcessChange.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableBrowserBodySize
        {
            get
            {
                return Forms.SizeToText(_browserBodySize, I18n.InvariantCulture);
            }

            set
            {
                Size parsedValue = Size.Empty;
                if (Forms.TrySizeFromText(value, I18n.InvariantCulture, out parsedValue))
                    _browserBodySize = parsedValue;
            }
        }

        /// <summary>
        /// No range check is applied, so any int, negative values included, reaches ProcessChange.
        /// </summary>
        [ExternalProperty("property_documentShowDelay")]
        public virtual int DocumentShowDelay
        {
            get
            {
                return _documentShowDelay;
            }

            set
            {
                ProcessChange(ref _documentShowDelay, value, "Document-show delay");
            }
        }

        /// <summary>
        /// XmlIgnore: the XML carries this value through SerializablePreferredBrowser instead. The
        /// change label uses ToFriendlyString.
        /// </summary>
        [ExternalProperty("property_preferredBrowser", ExternalPropertyAttribute.TabType.General, false, 100, "browserSettings"),
            XmlIgnore]
        public virtual BrowserKind PreferredBrowser
        {
            get
            {
                return _preferredBrowser;
            }

            set
            {
                ProcessChange(ref _preferredBrowser, value, "Browser to use", value.ToFriendlyString());
            }
        }

        /// <summary>
        /// Writes the enum member name under the PreferredBrowser element. The setter hands the
        /// text to EnumUtils.Convert along with BrowserKind.Chrome and stores the result directly,
        /// without ProcessChange.
        /// </summary>
        [XmlElement("PreferredBrowser")]
        public virtual string SerializablePreferredBrowser
        {
            get
            {
                return PreferredBrowser.ToString();
            }

            set
            {
                _preferredBrowser = EnumUtils.Convert(this, value, BrowserKind.Chrome);
            }
        }

        /// <summary>
        /// This value lives not in a field but as the "Alternate" entry reached through FindContent
        /// and SetContent, and the getter maps Guid.Empty to null. The setter treats the empty-Guid
        /// string like null and calls SetContent only when the text differs from the current value.
        /// Null or empty text sends Guid.Empty; other text goes to new Guid, which throws
        /// FormatException if the text isn't a Guid. Example: setting
        /// "00000000-0000-0000-0000-000000000000" while nothing is set changes nothing.
        /// </summary>
        [ExternalProperty("property_alternateContent", ExternalPropertyAttribute.TabType.General, false, 100, "alternate")]
        public virtual string AlternateContentUniqueId
        {
            get
            {
                var id = FindContent("Alternate");
                if (Guid.Empty != id)
                    return id.ToString();

                return null;
            }
            set
            {
                string newId = (value == Guid.Empty.ToString()) ? null : value;
                if (newId != AlternateContentUniqueId)
                    SetContent("Alternate", String.IsNullOrEmpty(newId) ? Guid.Empty : new Guid(newId), "Alternate content");
            }
        }

        /// <summary>
        /// XmlIgnore alias of AlternateContentUniqueId, so both names read and write the same
        /// "Alternate" entry.
        /// </summary>
        [XmlIgnore]
        public virtual string FallbackContentUniqueId
        {
            get
            {
                return AlternateContentUniqueId;
            }

            set
            {
                AlternateContentUniqueId = value;
            }
        }

        /// <summary>
        /// XmlIgnore; the value is persisted by name through SerializableCookieBehavior.
        /// </summary>
        [XmlIgnore,
            ExternalProperty("property_cookieBehavior", ExternalPropertyAttribute.TabType.General, false, 120, "browserSettings")]
        public virtual CookieBehavior CookieBehavior
        {
            get
            {
                return _cookieBehavior;
            }

            set
            {
                ProcessChange(ref _cookieBehavior, value, "Chromium cookies");
            }
        }

        /// <summary>
        /// Same pattern as SerializablePreferredBrowser, with CookieBehavior.Off passed to
        /// EnumUtils.Convert; the field is written without ProcessChange.
        /// </summary>
        [XmlElement("CookieBehavior")]
        public virtual string SerializableCookieBehavior
        {
            get
            {
                return CookieBehavior.ToString();
            }

            set
            {
                _cookieBehavior = EnumUtils.Convert(this, value, CookieBehavior.Off);
            }
        }

        /// <summary>
        /// Copies base state first, then each option through its public setter, so copying is
        /// handled like an edit made through those properties. The cast throws InvalidCastException
        /// for a source that isn't HtmlContent, and the same instance is skipped. Aliases and
        /// Serializable* forms aren't copied because they share storage with the properties listed.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var that = (HtmlContent) source;

                ShowScrollBars = that.ShowScrollBars;
                AllowPopups = that.AllowPopups;
                ElementsToRemove = that.ElementsToRemove;
                UseClipRectangle = that.UseClipRectangle;
                ClipRectangle = that.ClipRectangle;
                UseBrowserBodySize = that.UseBrowserBodySize;
                BrowserBodySize = that.BrowserBodySize;
                DocumentShowDelay = that.DocumentShowDelay;
                PreferredBrowser = that.PreferredBrowser;
                AlternateContentUniqueId = that.AlternateContentUniqueId;
                ForwardPlayBehaviors = that.ForwardPlayBehaviors;
                CookieBehavior = that.CookieBehavior;
            }
        }
    }
}
