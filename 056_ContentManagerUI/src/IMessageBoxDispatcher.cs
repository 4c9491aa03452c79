/*
 * Adds information, warning and prompt message boxes to the error boxes of
 * IErrorMessageBoxDispatcher, and the cancelable prompt returns a nullable bool to allow a third
 * outcome.
 */
using System.Windows.Forms;

namespace ContentManager.UI
{
    public interface IMessageBoxDispatcher : IErrorMessageBoxDispatcher
    {
        void ShowInformationMessage(string message, string caption);
        void ShowWarningMessage(string message, string caption);
        bool ShowPromptMessage(string message, string caption);
        bool? ShowCancelablePromptMessage(string message, string caption);
    }
}
