using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Encapsulates the behaviors and data for Excel content instances.
    /// </summary>
    public class ExcelContent
        : Content
        , IUpdatable
    {
        /// <summary>
        /// Constructs a new instance of the ExcelContent class.
        /// </summary>
        public ExcelContent()
            : base(DeploymentBehavior.CopySource)
        {
        }

        /// <inheritdoc/>
        public override bool IsUrlBased()
        {
            // Same as document content: Excel sources are treated as URL-based.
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
        /// Gets the list of attachment types for Office.  "Excel.Sheet.8" was previously "Excel.Sheet" 
        /// and used by Office XP and earlier, but now "Excel.Sheet" is simply an alias
        /// for the most recent version.  You can find the old list on page:
        /// http://support.microsoft.com/default.aspx?scid=kb;en-us;320012#1
        /// </summary>
        public static readonly string[] AttachmentTypeNames = { "Excel.Sheet.8", "Excel.Sheet.12", "Excel.SheetMacroEnabled.12", "Excel.SheetBinaryMacroEnabled.12" };
        /// <summary>
        /// Gets a bitwise value that can be assigned to the Flags property of the WebBrowser
        /// when displaying Excel documents.
        /// Documentation for what all the FLAGS do can be found at
        /// http://msdn.microsoft.com/library/default.asp?url=/workshop/browser/webbrowser/reference/constants/navigateconstants.asp
        /// </summary>
        public static readonly uint BrowserFlagValue = 0x80000A00u;
    }
}
