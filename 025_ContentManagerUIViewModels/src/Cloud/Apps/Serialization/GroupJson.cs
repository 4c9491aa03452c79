/*
 * JSON shape of one parameter group. The view-model constructor stores the id as a string and the
 * title's Value, and wraps each parameter in a ParameterJson in the same order. That order is the
 * index CloudAppJson records for each parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Serialization
{
    public class GroupJson
    {
        public GroupJson()
        { }
        
        public GroupJson(ParameterGroupViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            
            Id = viewModel.Id.ToString();
            Title = viewModel.Title.Value;
            Description = viewModel.Description;
            OnOffToggle = viewModel.OnOffToggle;
            Parameters = viewModel.Parameters.Select(p => new ParameterJson(p)).ToList();
        }
        
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool? OnOffToggle { get; set; }
        public List<ParameterJson> Parameters { get; set; }
    }
}
