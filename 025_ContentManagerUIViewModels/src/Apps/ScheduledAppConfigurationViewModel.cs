/*
 * Configuration form for a sign app as scheduled on a channel, reading and writing the scheduled
 * item's own configuration. Defaults come first from the library app's configured parameters and
 * then from the manifest. Previews are built from a clone of the scheduled item.
 */
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Apps
{
    public class ScheduledAppConfigurationViewModel : AppConfigurationViewModel
    {
        private readonly ScheduledSignApp _schApp;

        public ScheduledAppConfigurationViewModel(ScheduledSignApp schApp, IAppConfigurationDialogRequests appDialogRequests, IPlayerContext context) : base(appDialogRequests, context)
        {
            _schApp = schApp;
            // _schApp must be set before these calls, because Configuration, Manifest and
            // SupplyValueInfo all read it.
            AppDisplayName = this.Configuration.DisplayName;
            LoadParameterGroups();
        }

        public override SignAppConfiguration Configuration => _schApp.Configuration;

        /// <summary>
        /// The preview parameters are set on the clone only. The clone is returned directly rather
        /// than being wrapped.
        /// </summary>
        public override ScheduledSignApp CreatePreviewObject(IDictionary<string, string?>? parameters)
        {
            ScheduledSignApp clone = (ScheduledSignApp)_schApp.Clone();

            clone.Configuration.Parameters = parameters;

            return clone;
        }

        public override SignAppManifest Manifest => _schApp.App.Manifest;

        /// <summary>
        /// Picks the default in three steps. A non-empty library value is labelled "library".
        /// Failing that, a non-empty manifest default is labelled "app default". Otherwise both are
        /// null. For example, if the library has "" and the manifest has "5", TryGetValue first
        /// sets the default to "" but the empty check fails, so the result is "5" with "app
        /// default".
        /// </summary>
        protected override AppConfigValueInfo SupplyValueInfo(SignAppMetaParameter metaParam)
        {
            var effectiveParams = _schApp.Configuration.EffectiveParameters;

            effectiveParams.TryGetValue(metaParam.Name, out var effectiveValue);

            var libraryParams = _schApp.App.Configuration.Parameters;

            string? defaultValue;
            string? defaultLabel; // This controls whether the check box is enabled

            if (libraryParams.TryGetValue(metaParam.Name, out defaultValue) && !string.IsNullOrEmpty(defaultValue))
            {
                defaultLabel = "library";
            }
            else if (!string.IsNullOrEmpty(metaParam.DefaultValue))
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
