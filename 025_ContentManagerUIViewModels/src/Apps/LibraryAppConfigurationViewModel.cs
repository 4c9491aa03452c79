/*
 * Configuration form for a library sign app, reading and writing the app's own configuration.
 * Defaults come only from the manifest's meta parameters. The preview object is built from a clone
 * of the app, so the library app itself is not changed.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Apps
{
    public class LibraryAppConfigurationViewModel : AppConfigurationViewModel
    {
        private readonly SignApp _app;

        public LibraryAppConfigurationViewModel(SignApp app, IAppConfigurationDialogRequests appDialogRequests, IPlayerContext context) : base(appDialogRequests, context)
        {
            _app = app;
            // Both this line and LoadParameterGroups read _app through Configuration and Manifest,
            // so _app must be assigned before them.
            AppDisplayName = this.Configuration.DisplayName;
            LoadParameterGroups();
        }

        public override SignAppConfiguration Configuration => _app.Configuration;

        /// <summary>
        /// The parameters are set on a clone, and the clone is wrapped in a new scheduled app for
        /// previewing.
        /// </summary>
        public override ScheduledSignApp CreatePreviewObject(IDictionary<string, string?>? parameters)
        {
            var clonedApp = (SignApp)_app.Clone();

            clonedApp.Configuration.Parameters = parameters;

            return new ScheduledSignApp() { Content = clonedApp };
        }

        public override SignAppManifest Manifest => _app.Manifest;

        /// <summary>
        /// The effective value is null when the configuration has no entry for this name. A
        /// non-empty manifest default is labelled "app default". Otherwise both the default and the
        /// label are null.
        /// </summary>
        protected override AppConfigValueInfo SupplyValueInfo(SignAppMetaParameter metaParam)
        {
            var effectiveParams = _app.Configuration.EffectiveParameters;

            effectiveParams.TryGetValue(metaParam.Name, out var effectiveValue);

            string? defaultValue;
            string? defaultLabel; // This controls whether the "inherit" option is displayed

            if (!string.IsNullOrEmpty(metaParam.DefaultValue))
            {
                defaultValue = metaParam.DefaultValue;
                defaultLabel = "app default";
            }
            else
            {
                // This may not apply to channel sign apps, which have a "library" option.
                defaultLabel = null;
                defaultValue = null;
            }

            return new AppConfigValueInfo(effectiveValue, defaultValue, defaultLabel);
        }
    }
}
