/*
 * Creates the concrete Forms.TextFormatDialog behind the ITextFormatDialogFactory interface,
 * passing the UI settings and dialog factory straight to its constructor.
 */
using ContentManager.UI.Forms;
using ContentManager.UI.ViewModels;

namespace ContentManager.UI
{
    public class TextFormatDialogFactory : ITextFormatDialogFactory
    {
        public ITextFormatDialog Create(UISettings uiSettings, IDialogFactory dialogFactory)
        {
            return new Forms.TextFormatDialog(uiSettings, dialogFactory);
        }
    }
}
