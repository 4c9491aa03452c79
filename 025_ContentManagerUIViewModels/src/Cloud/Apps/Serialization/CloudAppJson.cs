/*
 * Root JSON object for a configurable cloud app. It is filled either from the app view model or by
 * deserialization. Setting Groups replaces the contents of the inner list and rebuilds three
 * lookup caches that are never serialized: group by id with its position, parameter by id with its
 * group and position, and parameter name to id. Parameter ids must be unique across all groups, or
 * the rebuild throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Serialization
{
    public class CloudAppJson
    {
        [JsonIgnore]
        public Dictionary<string, (GroupJson group, int index)> GroupsCache { get; } = new Dictionary<string, (GroupJson, int)>(StringComparer.InvariantCulture);
        [JsonIgnore]
        public Dictionary<string, (ParameterJson parameter, GroupJson group, int index)> ParametersCache { get; } = new Dictionary<string, (ParameterJson, GroupJson, int)>(StringComparer.InvariantCulture);
        [JsonIgnore]
        public Dictionary<string, string> ParametersNameCache { get; } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        private readonly List<GroupJson> _groups = new List<GroupJson>();

        public CloudAppJson()
        { }

        public CloudAppJson(ConfigurableCloudAppViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            Name = viewModel.Name;
            Description = viewModel.Description;
            AuthorNotes = viewModel.AuthorNotes;
            ThumbnailUrl = viewModel.ThumbnailUrl;
            ConditionText = viewModel.ConditionText;
            Groups = viewModel.ParametersViewModel.Groups.Select(g => new GroupJson(g)).ToList();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string AuthorNotes { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ConditionText { get; set; }
        /// <summary>
        /// The getter hands out the live list. Groups added through it are not in the caches until
        /// RebuildCache is called again.
        /// </summary>
        public List<GroupJson> Groups 
        {
            get => _groups;
            set
            {
                _groups.Clear();

                if (value != null)
                    _groups.AddRange(value);

                RebuildCache();
            }
        }

        public void RebuildCache()
        {
            GroupsCache.Clear();
            ParametersCache.Clear();
            ParametersNameCache.Clear();
            
            var groupIndex = 0;
            foreach (var group in _groups)
            {
                GroupsCache.Add(group.Id, (group, groupIndex++));

                var parameterIndex = 0;
                foreach (var parameter in group.Parameters)
                {
                    // SetParameter only creates the parameter object the first time, so later
                    // rebuilds reuse it.
                    parameter.SetParameter();
                    // The index restarts at 0 for each group. A repeated id makes Dictionary.Add
                    // throw ArgumentException.
                    ParametersCache.Add(parameter.Id, (parameter, group, parameterIndex++));
                    
                    // Blank names are skipped, and the first parameter with a name wins. For
                    // example, "Size" and then "size" both map to the first one's id.
                    if (!string.IsNullOrWhiteSpace(parameter.Name) && !ParametersNameCache.ContainsKey(parameter.Name))
                        ParametersNameCache.Add(parameter.Name, parameter.Id);
                }
            }
        }
    }
}
