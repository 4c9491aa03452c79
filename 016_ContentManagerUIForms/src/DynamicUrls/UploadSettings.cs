using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Forms.DynamicUrls
{
    /// <summary>
    /// What the upload dialog needs from its host: the user's settings (storage options, cloud
    /// server URL) and the factory for the dialogs it opens.
    /// </summary>
    public class UploadSettings
    {
        public UploadSettings(IUserSettings userSettings, IDialogFactory dialogFactory)
        {
            UserSettings = userSettings;
            DialogFactory = dialogFactory;
        }

        public IUserSettings UserSettings { get; }

        public IDialogFactory DialogFactory { get; }
    }
}
