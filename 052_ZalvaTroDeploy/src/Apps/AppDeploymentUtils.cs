/*
 * Prepares sign apps for deployment. It finds which app parameters hold content URLs and rewrites
 * their values against a player context. It also lists required parameters that are still without
 * a value and copies a channel's resources and variables into an app manifest. The manifest
 * overload of CollectUrlDialogParameters works from the Url-controlled meta parameters. The
 * scheduled-app overload maps each scheduled app to that result, and ResolveContentUrlParameters
 * then uses it to tell which keys hold plain URL strings and which hold JSON-encoded dynamic URLs.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download.LiveData;
using System.Linq;
using ZalvaTro.Download;
using System;
using ZalvaTro.Serialization;
using System.Text.Json;

namespace ZalvaTro.Deploy.Apps
{
    public static class AppDeploymentUtils
    {
        public static void ResolveContentUrlParameters( IPlayerContext tempContext, UrlDialogParameterInfo urlDialogParameterInfo, IDictionary<string, string> parameters )
        {
            // Replacements are gathered here and written back only after the loop, so that
            // parameters is never modified while it is being enumerated.
            Dictionary<string, string> pathsToReplace = new Dictionary<string, string>();
            foreach ( var parameter in parameters )
            {
                // A key listed as a string parameter takes this branch even if it is also listed
                // as a JSON parameter.
                if ( urlDialogParameterInfo.StringParameters.Contains( parameter.Key ) )
                {
                    // The resolved string is recorded only when it differs from the stored value,
                    // so values that resolve to themselves are not rewritten.
                    var path = DynamicUrlUtil.GetResolvedContentUrlString( parameter.Value, tempContext );

                    if ( path != parameter.Value )
                    {
                        pathsToReplace[ parameter.Key ] = path;
                    }

                }
                else if ( urlDialogParameterInfo.JsonParameters.Contains( parameter.Key ) && ZalvaTro.Serialization.JsonSerializer.TryParseJsonString( parameter.Value, out DynamicUrl content ) )
                {
                    // JSON values are handled only when they parse as a DynamicUrl; values that
                    // fail to parse are left exactly as they were.
                    var resolved = DynamicUrlUtil.GetResolved( content, tempContext );

                    if ( !content.Equals( resolved ) )
                    {
                        // The resolved URL is wrapped in DynamicLocationModel and written back as
                        // JSON with the shared serializer options, so the key still holds JSON
                        // after replacement.
                        pathsToReplace[ parameter.Key ] = System.Text.Json.JsonSerializer.Serialize( new DynamicLocationModel( resolved ), ContentManager.Util.JsonUtil.SerializerOptions );
                    }
                }
            }

            foreach ( KeyValuePair<string, string> replacementPair in pathsToReplace )
            {
                parameters[ replacementPair.Key ] = replacementPair.Value;
            }
        }

        /// <summary>
        /// Each manifest is scanned once per distinct SignApp, however many scheduled apps
        /// reference it. For example, three scheduled apps over two apps give two scans and three
        /// entries. scheduledApps is enumerated twice, so it must yield the same items both times.
        /// A repeated scheduled-app id keeps the last entry written.
        /// </summary>
        public static IDictionary<Guid, UrlDialogParameterInfo> CollectUrlDialogParameters( IEnumerable<ScheduledSignApp> scheduledApps )
        {
            Dictionary<Guid, UrlDialogParameterInfo> ret = new Dictionary<Guid, UrlDialogParameterInfo>();
            Dictionary<Guid, UrlDialogParameterInfo> appInfo = new Dictionary<Guid, UrlDialogParameterInfo>();

            // The set removes repeated SignApp references by the set's equality, so shared apps
            // are parsed once.
            ISet<SignApp> referencedSignApps = new HashSet<SignApp>();
            foreach ( ScheduledSignApp ssap in scheduledApps )
            {
                referencedSignApps.Add( ssap.App );
            }
            foreach ( SignApp app in referencedSignApps )
            {
                UrlDialogParameterInfo info = CollectUrlDialogParameters( app.Manifest );
                appInfo[ app.UniqueId ] = info;
            }
            foreach ( ScheduledSignApp ssap in scheduledApps )
            {
                // Every ssap.App was added to the set in the first loop, so its UniqueId has an
                // entry in appInfo.
                ret[ ssap.UniqueId ] = appInfo[ ssap.App.UniqueId ];
            }
            return ret;
        }

        /// <summary>
        /// A null MetaParameters list yields an empty info. For each Url meta parameter,
        /// ParameterControlInfo supplies the flag that AddParameter receives together with the
        /// parameter name.
        /// </summary>
        public static UrlDialogParameterInfo CollectUrlDialogParameters( SignAppManifest manifest )
        {
            UrlDialogParameterInfo ret = new UrlDialogParameterInfo();
            if ( manifest.MetaParameters != null )
            {
                foreach ( SignAppMetaParameter mp in manifest.MetaParameters.Where( delegate ( SignAppMetaParameter x ) { return x.Control == SignAppMetaParameter.ControlType.Url; } ) )
                {
                    ParameterControlInfo parameterControlInfo = new ParameterControlInfo( mp );
                    ret.AddParameter( parameterControlInfo.OutputDynamicUrlAsJson, mp.Name );
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the required meta parameters that have no non-empty value at any level. The
        /// levels are the channel's configuration for this scheduled app, the scheduled app's
        /// parameters, the app's own parameters, and finally the default value evaluated against
        /// live data. For example, a required "Url" that is empty on the scheduled app but set to
        /// "x" on the app is not returned.
        /// </summary>
        public static IEnumerable<SignAppMetaParameter> UnconfiguredRequiredParams( ScheduledSignApp scheduledApp, Channel channel, IPlayerContext context )
        {
            if ( scheduledApp.App.Manifest.MetaParameters == null )
            {
                return Enumerable.Empty<SignAppMetaParameter>();
            }

            // channelConfigs is null when the channel has no configuration map, has no entry for
            // this scheduled app, or has a null entry; a null map makes the channel level count as
            // unset.
            IDictionary<string, string> channelConfigs = channel.ScheduledAppConfigurations != null && channel.ScheduledAppConfigurations.TryGetValue( scheduledApp.UniqueId, out var cfg ) ? cfg?.Parameters : null;

            Evaluator eval = new Evaluator();

            IDictionary<string, string> schedAppParameters = scheduledApp.Configuration.Parameters;
            IDictionary<string, string> appParameters = scheduledApp.App.Configuration.Parameters;

            // The result is lazy: the filter runs, and default values are evaluated through eval,
            // only when the caller enumerates it.
            return scheduledApp.App.Manifest.MetaParameters.Where( mp =>
                    mp.IsRequired &&
                    ( channelConfigs == null || !channelConfigs.ContainsKey( mp.Name ) || string.IsNullOrEmpty( channelConfigs[ mp.Name ] ) ) &&
                    ( !schedAppParameters.ContainsKey( mp.Name ) || string.IsNullOrEmpty( schedAppParameters[ mp.Name ] ) ) &&
                    ( !appParameters.ContainsKey( mp.Name ) || string.IsNullOrEmpty( appParameters[ mp.Name ] ) ) &&
                    ( string.IsNullOrEmpty( mp.DefaultValue ) || string.IsNullOrEmpty( eval.Value( mp.DefaultValue, new LiveDataContainer( context ) ) ) )
            );
        }

        /// <summary>
        /// Deletes the machine variables whose names match meta parameter names. A null machine
        /// throws, a null metaParams list does nothing, and parameters with empty names are
        /// skipped.
        /// </summary>
        public static void RemoveVariablesThatAreParameters( Machine machine, IEnumerable<SignAppMetaParameter> metaParams )
        {
            if ( machine == null )
            {
                throw new System.ArgumentNullException( "machine" );
            }
            if ( metaParams == null )
            {
                return;
            }
            foreach ( SignAppMetaParameter mp in metaParams )
            {
                if ( !string.IsNullOrEmpty( mp.Name ) )
                {
                    machine.Variables.Remove( mp.Name );
                }
            }
        }

        /// <summary>
        /// The channel fills the list with its resource data sources; the manifest receives clones,
        /// so it shares no instances with the channel.
        /// </summary>
        public static void SetAppManifestResources( Channel channel, DatabaseSettings settings, SignAppManifest manifest )
        {
            List<ResourceDataSource> lcds = new List<ResourceDataSource>();
            channel.CollectAllResourceDataSources( lcds, settings );

            manifest.Resources = lcds.Select( x => (ResourceDataSource)x.Clone() ).ToArray();
        }

        /// <summary>
        /// Flattens the channel variables into two-element [key, value] arrays in key enumeration
        /// order; for example, {a:1, b:2} becomes [["a","1"],["b","2"]]. The array is sized from
        /// Keys.Count before filling.
        /// </summary>
        public static void SetAppManifestVariables( Channel channel, SignAppManifest manifest )
        {
            string[][] vars = new string[ channel.Variables.Keys.Count ][];
            int i = 0;
            foreach ( string key in channel.Variables.Keys )
            {
                string val = channel.Variables[ key ];
                vars[ i++ ] = new string[] { key, val };
            }

            manifest.Variables = vars;
        }
    }
}
