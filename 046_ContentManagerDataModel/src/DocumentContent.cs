using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Encapsulates the behaviors and data for document content instances.
    /// </summary>
    public class DocumentContent
        : Content
        , IUpdatable
    {
        /// <summary>
        /// Constructs a new instance of the DocumentContent class.
        /// </summary>
        public DocumentContent()
            : base(DeploymentBehavior.CopySource)
        {
        }

        /// <inheritdoc/>
        public override bool IsUrlBased()
        {
            // Report URL-based, so deployment treats the source as a link instead of a local file.
            return true;
        }

        /// <summary>
        /// Gets or sets the update interval.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_updateInterval")]
        public override TimeSpan UpdateInterval
        {
            get => base.UpdateInterval;
            set => base.UpdateInterval = value;
        }

        /// <summary>
        /// Gets the list of document types for Office versions 2007 and earlier. "Word.Document.8" was previously "Word.Document" 
        /// and used by Office XP and earlier, but now "Word.Document" is simply an alias
        /// for the most recent version.
        /// </summary>
        public static readonly string[] AttachmentTypeNames = { "Word.Document.8", "Word.Document.12", "opendocument.WriterDocument.1" };
        /// <summary>
        /// Gets the word document types for application/msword, application/vnd.openxmlformats-officedocument.wordprocessingml.document, 
        /// and application/vnd.openxmlformats-officedocument.wordprocessingml.template MIME types.
        /// </summary>
        public static readonly string[] WordAttachmentTypeNames = { "Word.Document.8", "Word.RTF.8", "Word.Document.12", "Word.DocumentMacroEnabled.12" };
        /// <summary>
        /// Gets a bitwise value that can be assigned to the Flags property of the WebBrowser
        /// when displaying Word documents.
        /// Documentation for what all the FLAGS do can be found at
        /// http://msdn.microsoft.com/library/default.asp?url=/workshop/browser/webbrowser/reference/constants/navigateconstants.asp
        /// </summary>
        public static readonly uint WordBrowserFlagValue = 0x80000024u;
    }
}
