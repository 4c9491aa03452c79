/*
 * Bundles the player context, user settings, content creator and list-behavior control factory
 * into one holder. Each one is rejected if null at construction, so readers can use them without
 * checks.
 */
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Shared.Triggers;
using ZalvaTro.Download.Context;
using System;

namespace ContentManager.UI.ViewModels
{
    public class UISettings
    {
        public IPlayerContext Context { get; }

        public IUserSettings UserSettings { get; }

        /// <summary>
        /// Read through UserSettings on every access rather than stored, so later changes to the
        /// settings show here.
        /// </summary>
        public string ZalvatroCloudServerUrl
        {
            get { return UserSettings.ZalvatroCloudServerUrl; }
        }

        public IContentCreator ContentCreator { get; }

        public IListBehaviorControlFactory ListBehaviorControlFactory { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UISettings"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="userSettings">The user settings.</param>
        /// <param name="contentCreator">The content creator.</param>
        /// <param name="listBehaviorControlFactory">
        /// The list behavior control factory.
        /// </param>
        public UISettings(IPlayerContext context,
            IUserSettings userSettings, IContentCreator contentCreator,
            IListBehaviorControlFactory listBehaviorControlFactory)
        {
            // Arguments are checked in parameter order, so with several nulls the exception names
            // the first one.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (userSettings == null)
            {
                throw new ArgumentNullException(nameof(userSettings));
            }

            if (contentCreator == null)
            {
                throw new ArgumentNullException(nameof(contentCreator));
            }

            if (listBehaviorControlFactory == null)
            {
                throw new ArgumentNullException(
                    nameof(listBehaviorControlFactory));
            }

            // Assigned only after all checks pass; the properties are get-only, so these
            // references never change after construction.
            Context = context;
            UserSettings = userSettings;
            ContentCreator = contentCreator;
            ListBehaviorControlFactory = listBehaviorControlFactory;
        }
    }
}
