/*
 * Configures HTML content taken from a syndication feed. The source is downloaded when deployed,
 * and the default display time is one hour. Four options choose whether the title, the description
 * and the publication date are shown, and in which date format. Each option changes through
 * ProcessChange with a readable label. Several browser settings of the base are overridden only to
 * add XmlIgnore, so they keep their base behaviour but are left out of this type's XML.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class SyndicatedContent : HtmlContent, IAlternateContentProvider
    {
        private bool _useDescription;
        private bool _usePubDate;
        /// <summary>
        /// Only the title is shown by default, and the date format starts empty.
        /// </summary>
        private bool _useTitle = true;
        private string _pubDateFormat = string.Empty;

        /// <summary>
        /// Fixes the deployment behaviour to downloading the source for every instance of this
        /// type.
        /// </summary>
        public SyndicatedContent() : base(DeploymentBehavior.DownloadSource)
        {
        }

        public override TimeSpan DefaultDuration => TimeSpan.FromHours(1);

        [ExternalProperty("property_useTitle")]
        public virtual bool UseTitle
        {
            get => _useTitle;
            set => ProcessChange(ref _useTitle, value, "Show title");
        }

        [ExternalProperty("property_useDescription")]
        public virtual bool UseDescription
        {
            get => _useDescription;
            set => ProcessChange(ref _useDescription, value, "Show description");
        }

        [ExternalProperty("property_usePublicationDate")]
        public virtual bool UsePubDate
        {
            get => _usePubDate;
            set => ProcessChange(ref _usePubDate, value, "Show publication date");
        }

        [ExternalProperty("property_publicationDateFormat")]
        public virtual string PubDateFormat
        {
            get => _pubDateFormat;
            set => ProcessChange(ref _pubDateFormat, value, "Publication date format");
        }

        /// <summary>
        /// This and the overrides below pass straight through to the base, and their only effect is
        /// XmlIgnore.
        /// </summary>
        [XmlIgnore] 
        public override int DocumentShowDelay
        {
            get => base.DocumentShowDelay;
            set => base.DocumentShowDelay = value;
        }

        [XmlIgnore]
        public override BrowserKind PreferredBrowser
        {
            get => base.PreferredBrowser;
            set => base.PreferredBrowser = value;
        }

        [XmlIgnore] 
        public override bool AllowPopups
        {
            get => base.AllowPopups;
            set => base.AllowPopups = value;
        }

        [XmlIgnore]
        public override string ElementsToRemove
        {
            get => base.ElementsToRemove;
            set => base.ElementsToRemove = value;
        }

        [XmlIgnore]
        public override bool UseBrowserBodySize
        {
            get => base.UseBrowserBodySize;
            set => base.UseBrowserBodySize = value;
        }

        [XmlIgnore]
        public override Size BrowserBodySize
        {
            get => base.BrowserBodySize;
            set => base.BrowserBodySize = value;
        }

        [XmlIgnore]
        public override bool UseClipRectangle
        {
            get => base.UseClipRectangle;
            set => base.UseClipRectangle = value;
        }

        [XmlIgnore]
        public override string SerializableClipRectangle
        {
            get => base.SerializableClipRectangle;
            set => base.SerializableClipRectangle = value;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                // The four options are copied through their setters after base.Assign, so each
                // change goes through ProcessChange. The source must be a SyndicatedContent or the
                // cast throws.
                SyndicatedContent that = (SyndicatedContent)source;
                PubDateFormat = that.PubDateFormat;
                UseDescription = that.UseDescription;
                UsePubDate = that.UsePubDate;
                UseTitle = that.UseTitle;
            }
        }
    }
}
