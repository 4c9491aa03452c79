/*
 * Builds the parameter values for a scheduled app, one per meta-parameter in its manifest. Each
 * value is taken from the first source that has it: the channel's central configuration for this
 * scheduled app, the scheduled app's configuration, the app's configuration, and finally the
 * manifest default. Non-empty values are then evaluated against live data. A null manifest or null
 * meta-parameter list yields an empty dictionary.
 */
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using System.Collections.Generic;

namespace Signage.Apps
{
    public static class AppUtils
    {
        public static IDictionary<string, string> ComputeParamValues(SignAppManifest manifest, ScheduledSignApp schApp, IPlayerContext context)
        {
            var paramValues = new Dictionary<string, string>();
            if (manifest?.MetaParameters != null)
            {
                IDictionary<string, string> appConfigCentralParamsValues = context.Channel?.ScheduledAppConfigurations != null && context.Channel.ScheduledAppConfigurations.TryGetValue(schApp.UniqueId, out var appConfig)
                    ? appConfig.Parameters
                    : null;
                var liveDataCont = new LiveDataContainer(context);
                var evaluator = new Evaluator();

                foreach (SignAppMetaParameter defaultParam in manifest.MetaParameters)
                {
                    string paramValue;
                    // For example, if central configuration lacks "title" but the scheduled
                    // configuration holds it, that value is used. Null or empty values skip
                    // evaluation and are stored as they are.
                    if (appConfigCentralParamsValues == null || !appConfigCentralParamsValues.TryGetValue(defaultParam.Name, out paramValue))
                    {
                        if (!schApp.Configuration.Parameters.TryGetValue(defaultParam.Name, out paramValue) &&
                            !schApp.App.Configuration.Parameters.TryGetValue(defaultParam.Name, out paramValue))
                        {
                            paramValue = defaultParam.DefaultValue;
                        }
                    }

                    paramValue = string.IsNullOrEmpty(paramValue) ? paramValue : evaluator.Value(paramValue, liveDataCont);
                    paramValues[defaultParam.Name] = paramValue;
                }
            }

            return paramValues;
        }
    }
}
