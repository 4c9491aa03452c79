/*
 * Turns an app's metadata and its parameter groups into a JSON Schema-style JSON string. ToJson
 * first fills one dictionary with the app fields, then AddParameters adds the parameter sections
 * to that same dictionary, and the result is serialized with System.Text.Json. Parameters that no
 * other parameter in their group targets go into a single shared "properties" map. Targeted
 * parameters appear only inside "dependencies" entries, where each visibility item becomes one
 * "oneOf" branch. AddGroups then records, for each group, its title, its optional toggle and the
 * names of its non-hidden parameters, and keeps the groups in their input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ContentManager.DataModel;
using ZalvaTro.Deploy;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    public static class JsonSchemaBuilder
    {
        /// <summary>
        /// Dictionary keys are written exactly as added here, because default serializer options do
        /// not rename dictionary keys.
        /// </summary>
        public static string ToJson(ICloudAppInfo appInfo, IEnumerable<ParameterGroupViewModel> groups)
        {
            var appProperties = AddAppInfoProperties(appInfo);

            AddParameters(appProperties, groups);

            var jsonString = JsonSerializer.Serialize(appProperties);
            return jsonString.ToString();
        }

        private static IDictionary<string, object> AddAppInfoProperties(ICloudAppInfo appInfo)
        {
            // These four keys are always present; a null Name or Version becomes an empty string,
            // so the key still appears.
            IDictionary<string, object> appPropertiesDictionary = new Dictionary<string, object>
                {
                    { "id", appInfo.AppId },
                    { "title", appInfo.Name ?? "" },
                    { "version", appInfo.Version ?? "" },
                    { "type", "object" }
                };

            if (!string.IsNullOrWhiteSpace(appInfo.Description))
                appPropertiesDictionary.Add("description", appInfo.Description);
            if (!string.IsNullOrWhiteSpace(appInfo.AuthorNotes))
                appPropertiesDictionary.Add("authorNotes", appInfo.AuthorNotes);
            if (appInfo.UserId != Guid.Empty)
                appPropertiesDictionary.Add("userId", appInfo.UserId);
            // Only the presence of a thumbnail URL is checked; the value written is the fixed
            // exporter thumbnail name, not the URL itself.
            if (!string.IsNullOrWhiteSpace(appInfo.ThumbnailUrl))
                appPropertiesDictionary.Add("thumbnailUrl", DeploymentExporter.ConfigurableCloudAppThumbnailName);

            return appPropertiesDictionary;
        }

        private static void AddParameters(IDictionary<string, object> appProperties, IEnumerable<ParameterGroupViewModel> groups)
        {
            var jsonSchemaGroups = new List<JsonSchemaGroup>();
            var required = new List<string>();
            var hidden = new List<string>();

            // A null or empty group list adds no properties, required, hiddenProperties, groups or
            // groupOrder keys at all.
            if (groups != null && groups.Any())
            {
                IDictionary<string, object> paramsProperties = new Dictionary<string, object>();
                IDictionary<string, object> dependenciesProperties = new Dictionary<string, object>();

                // Groups are named by position starting at one, so three groups become group1,
                // group2 and group3.
                int groupIndex = 1;
                bool hasVisibilityTargets = false;
                foreach (var group in groups)
                {
                    var jsonGroupName = "group" + groupIndex;
                    groupIndex++;

                    var jsonGroup = new JsonSchemaGroup(jsonGroupName, group);
                    jsonSchemaGroups.Add(jsonGroup);

                    // All groups write into one properties dictionary, so a top-level name
                    // repeated in another group makes Dictionary.Add throw ArgumentException.
                    foreach (var param in FindTopLevelParameters(group))
                    {
                        var paramName = param.Name.Value;
                        AddParameterProperties(paramsProperties, param);
                        if (param.IsRequired)
                            required.Add(paramName);
                        // Hidden parameters still get a full entry in properties; they are listed
                        // again under hiddenProperties.
                        if (param.SelectedType == PublishParameterType.Hidden)
                            hidden.Add(paramName);
                        // Only top-level parameters set this flag, so dependencies is written only
                        // when some top-level parameter has targets.
                        hasVisibilityTargets |= param.VisibilityExpr.HasTargets;
                    }

                    AddDependencyProperties(dependenciesProperties, group);
                }
                appProperties.Add("properties", paramsProperties);
                if (hasVisibilityTargets)
                    appProperties.Add("dependencies", dependenciesProperties);
                if (required.Count > 0)
                    appProperties.Add("required", required);
                if (hidden.Count > 0)
                    appProperties.Add("hiddenProperties", hidden);

                AddGroups(appProperties, jsonSchemaGroups);
            }
        }

        private static void AddDependencyProperties(IDictionary<string, object> dependenciesProperties, ParameterGroupViewModel group)
        {
            // Every parameter in the group that has targets gets an entry, including parameters
            // that are themselves targeted.
            IEnumerable<ParameterViewModel> paramsWithTargets = group.Parameters.Where(x => x.VisibilityExpr.HasTargets);
            foreach (ParameterViewModel paramWithTarget in paramsWithTargets)
            {
                var paramName = paramWithTarget.Name.Value;
                var property = new Dictionary<string, object>();
                var oneOfArray = new List<object>();

                // Each visibility item becomes one oneOf branch, so a parameter with two items
                // yields two branches under its name.
                foreach (var visible in paramWithTarget.VisibilityExpr.OutputVisibilityItems)
                {
                    var requiredArray = new List<string>();
                    var propertySection = new Dictionary<string, object>();
                    var paramVisibilityPropertiesDic = new Dictionary<string, object>();
                    IDictionary<string, object> propsAndTargetPropsDic = new Dictionary<string, object>();

                    var properties = new Dictionary<string, object>();
                    // The item writes its condition properties into a scratch dictionary, which is
                    // then copied so that a negation can wrap it.
                    visible.AddJsonSchemaSourceProperties(properties);

                    foreach (var kvp in properties)
                        propsAndTargetPropsDic.Add(kvp.Key, kvp.Value);

                    // A negation item wraps the condition as {"not": {...}} under the source
                    // parameter's name.
                    if (visible.IsNegationItem)
                    {
                        IDictionary<string, object> propertiesDic = new Dictionary<string, object>()
                        {
                            {"not", propsAndTargetPropsDic}
                        };
                        paramVisibilityPropertiesDic.Add(paramName, propertiesDic);
                    }
                    else
                        paramVisibilityPropertiesDic.Add(paramName, propsAndTargetPropsDic);

                    // A null Targets counts as empty; names are matched exactly (case-sensitive)
                    // within this group only, and unknown names are skipped.
                    foreach (var targetProperty in visible.Targets ?? Array.Empty<string>())
                    {
                        var param = group.Parameters.FirstOrDefault(x => x.Name.Value == targetProperty);
                        if (param != null)
                        {
                            if (param.IsRequired)
                                requiredArray.Add(param.Name.Value);

                            AddParameterProperties(paramVisibilityPropertiesDic, param);
                        }
                    }

                    propertySection.Add("properties", paramVisibilityPropertiesDic);
                    // The branch gets a required array only when at least one revealed target is
                    // itself required.
                    if (requiredArray.Count > 0)
                        propertySection.Add("required", requiredArray);
                    oneOfArray.Add(propertySection);
                }

                property.Add("oneOf", oneOfArray);
                dependenciesProperties.Add(paramWithTarget.Name.Value, property);
            }
        }

        /// <summary>
        /// Find the parameters that relate to a control, so they will be bundled together
        /// The parameters are found by checking to see if other parameters reference it
        /// </summary>
        /// <param name="group">The group to scan</param>
        /// <returns>The top level parameters</returns>
        private static IEnumerable<ParameterViewModel> FindTopLevelParameters(ParameterGroupViewModel group)
        {
            // Example: if A targets B and C and D targets nothing, the set is {B, C}, so A and D
            // are returned; matching is case-sensitive and the filter runs lazily when the caller
            // enumerates it.
            var visibilityTargets = new HashSet<string>();
            foreach (var param in group.Parameters)
                foreach (var target in param.VisibilityExpr.Targets)
                    visibilityTargets.Add(target);

            return group.Parameters.Where(x => !visibilityTargets.Contains(x.Name.Value));
        }

        private static void AddParameterProperties(IDictionary<string, object> paramsProperties, ParameterViewModel appParameter)
        {
            IDictionary<string, object> newParam;

            // A non-blank definition is used verbatim when the parameter asks for it; otherwise
            // the schema is built from the parameter's own properties.
            if(appParameter.UseDefinitionForJsonSchema && !string.IsNullOrWhiteSpace(appParameter.Definition.Value))
            {
                // Values come back as JsonElement and serialize back unchanged.
                newParam = JsonSerializer.Deserialize<IDictionary<string, object>>(appParameter.Definition.Value);
                // Title and description from the view model only fill gaps; keys already present
                // in the definition take precedence.
                if(!string.IsNullOrWhiteSpace(appParameter.Title) && !newParam.ContainsKey("title"))
                    newParam.Add("title", appParameter.Title);
                if(!string.IsNullOrWhiteSpace(appParameter.Description) && !newParam.ContainsKey("description"))
                    newParam.Add("description", appParameter.Description);
            }
            else
            {
                newParam = new Dictionary<string, object>();
                foreach (var kvp in appParameter.JsonSchemaProperties())
                    newParam.Add(kvp.Key, kvp.Value);
            }

            // The key is the parameter name, so a second parameter with the same name in the same
            // dictionary throws.
            paramsProperties.Add(appParameter.Name.Value, newParam);
        }

        private static void AddGroups(IDictionary<string, object> appProperties, IEnumerable<JsonSchemaGroup> groups)
        {
            IDictionary<string, object> appGroupsDictionary = new Dictionary<string, object>();

            foreach (var jsonSchemaGroup in groups)
            {
                IDictionary<string, object> groupDictionary = new Dictionary<string, object>();
                var group = jsonSchemaGroup.ViewModel;
                groupDictionary.Add("title", group.Title.Value);
                if (!string.IsNullOrWhiteSpace(group.Description))
                    groupDictionary.Add("description", group.Description);
                // Groups without a toggle omit isGroupToggledOn rather than writing null.
                if (group.OnOffToggle.HasValue)
                    groupDictionary.Add("isGroupToggledOn", group.OnOffToggle);
                // Lists all non-hidden member names, including targeted ones that do not appear in
                // the top-level properties.
                groupDictionary.Add("properties", jsonSchemaGroup.Parameters);
                appGroupsDictionary.Add(jsonSchemaGroup.Name, groupDictionary);
            }

            if (groups.Any())
            {
                appProperties.Add("groups", appGroupsDictionary);
                // groups is an object keyed by generated name, so groupOrder is what carries the
                // display order.
                appProperties.Add("groupOrder", groups.Select(x => x.Name));
            }
        }

        private class JsonSchemaGroup
        {
            public JsonSchemaGroup(string name, ParameterGroupViewModel viewModel)
            {
                this.Name = name;
                this.ViewModel = viewModel;
                // The name list is captured once at construction and does not follow later changes
                // to the group.
                this.Parameters = new List<string>(ViewModel.Parameters.Where(z => z.SelectedType != PublishParameterType.Hidden).Select(x => x.Name.Value));
            }
            public string Name { get; }
            public List<string> Parameters { get; }
            public ParameterGroupViewModel ViewModel { get; }
        }
    }
}
