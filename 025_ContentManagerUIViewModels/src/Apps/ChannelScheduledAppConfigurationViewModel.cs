/*
 * Configures an app scheduled on a channel, supplying the configuration, manifest and
 * per-parameter value info that the base configuration view model works from. Each parameter's
 * current value is the configuration's effective value. Its fallback is chosen from the scheduled
 * app's own parameters, then the library app's, then the app's default, with a label naming which
 * one was used. Previews use a clone of the scheduled app carrying the edited parameters.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Apps;

public class ChannelScheduledAppConfigurationViewModel : AppConfigurationViewModel
{
    private readonly ScheduledSignApp _schApp;
    private readonly ChannelSignAppConfiguration _appConfig;
    private readonly string _displayName;

    public ChannelScheduledAppConfigurationViewModel(ChannelSignAppConfiguration appConfig,
        ScheduledSignApp schApp,
        string displayName,
        IAppConfigurationDialogRequests appDialogRequests,
        IPlayerContext context) :
        base(appDialogRequests, context)
    {
        _schApp = schApp;
        _appConfig = appConfig;
        _displayName = displayName;

        // Configuration returns _appConfig, so the fields must be assigned before it is read here.
        AppDisplayName = Configuration.DisplayName;
        LoadParameterGroups();
    }

    public override SignAppConfiguration Configuration => _appConfig;

    public override ScheduledSignApp CreatePreviewObject(IDictionary<string, string> parameters)
    {
        var previewObject = (ScheduledSignApp)_schApp.Clone();
        previewObject.Configuration.Parameters = parameters;
        return previewObject;
    }

    public string DisplayName => _displayName;

    public Guid ScheduledAppId => _schApp.UniqueId;

    public override SignAppManifest Manifest => _schApp.App.Manifest;

    protected override AppConfigValueInfo SupplyValueInfo(SignAppMetaParameter metaParam)
    {
        // A name missing from the effective parameters leaves value null, which the editors treat
        // as having no value of their own.
        Configuration.EffectiveParameters.TryGetValue(metaParam.Name, out string value);

        var schAppParams = _schApp.Configuration.Parameters;
        var appParams = _schApp.App.Configuration.Parameters;
        string source;

        // An empty string counts as unset at each level: if the scheduled app holds "" and the
        // library holds "5", the fallback is "5" with source "library". If no level has a value,
        // both the fallback and the source are null.
        if (schAppParams.TryGetValue(metaParam.Name, out string valStr)
            && !string.IsNullOrEmpty(valStr))
        {
            source = "scheduled app";
        }
        else if (appParams.TryGetValue(metaParam.Name, out valStr)
                 && !string.IsNullOrEmpty(valStr))
        {
            source = "library";
        }
        else if (!string.IsNullOrEmpty(metaParam.DefaultValue))
        {
            valStr = metaParam.DefaultValue;
            source = "app default";
        }
        else
        {
            source = null;
            valStr = null;
        }

        return new AppConfigValueInfo(value, valStr, source);
    }
}
