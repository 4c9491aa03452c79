/*
 * Message naming a band dialog to open; DialogName is fixed at construction, while Result can be
 * set afterwards.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class OpenBandDialogMessage
    {
        public string DialogName { get; }

        public bool Result { get; set; }

        public OpenBandDialogMessage(string dialogName)
        {
            DialogName = dialogName;
        }
    }
}
