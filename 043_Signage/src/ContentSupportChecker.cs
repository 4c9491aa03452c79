/*
 * Builds the list of content types this machine cannot play by checking Office availability flags,
 * adding one entry named by the content class's short type name.
 */
using System.Collections.Generic;

using ContentManager.DataModel;
using Signage.Office;

namespace Signage 
{
    public class ContentSupportChecker 
    {
        /// <summary>
        /// Gets a list of unsupported content.
        /// </summary>
        /// <returns>List of unsupported content. May be empty.</returns>
        public virtual IList<SignageStatusUnsupportedContent> GetUnsupportedContent() 
        {
            var list = new List<SignageStatusUnsupportedContent>();

            // Document support is checked through IsDocumentContentSupported while Excel is
            // checked through IsExcelInstalled. Entries carry names such as "DocumentContent".
            if (!MicrosoftOfficeHelper.IsDocumentContentSupported) 
            {
                list.Add(new SignageStatusUnsupportedContent(typeof(DocumentContent).Name));
            }

            if (!MicrosoftOfficeHelper.IsExcelInstalled) 
            {
                list.Add(new SignageStatusUnsupportedContent(typeof(ExcelContent).Name));
            }

            return list;
        }
    }
}
