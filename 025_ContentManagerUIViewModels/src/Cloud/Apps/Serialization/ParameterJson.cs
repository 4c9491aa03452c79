/*
 * JSON shape of one app parameter. It stores id, name, title, type, the required flag and the
 * description, definition, default and visibility texts. SetParameter lazily creates the
 * IAppParameter that matches ParameterType and runs the definition text through its
 * ValidateDefinition. It uses one static CloudAppSettings built from freshly constructed objects,
 * so parameter objects can be made without the application's own settings.
 */
using System;
using System.Text.Json.Serialization;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Serialization
{
    public class ParameterJson
    {
        /// <summary>
        /// Implements IUserSettings with plain auto-properties only, so its two get-only members
        /// always return their default values.
        /// </summary>
        private class UserSettings : IUserSettings
        {
            public uint[] CustomColors46 { get; set; }
            public LayoutContentUserSettings LiveDataLayout { get; set; }
            public CloudAppContentUserSettings CloudAppSettings { get; set; }
            public double AppConfigurationDialogWpfWidth { get; set; }
            public double AppConfigurationDialogWpfHeight { get; set; }
            public double AppConfigurationDialogWpfPropertiesStarWidth { get; set; }
            public double AppConfigurationDialogWpfPreviewStarWidth { get; set; }
            public System.Drawing.Size VariablesDialogSize { get; set; }
            public bool ShowAllContentStorageOptions { get; }
            public string ZalvatroCloudServerUrl { get; }
            public System.Drawing.Rectangle DeploymentDialogBounds { get; set; }
        }

        /// <summary>
        /// Created once and shared by every instance.
        /// </summary>
        private static readonly CloudAppSettings Settings = new CloudAppSettings(new CloudAccessSettings(), null, new BasicContext(), new UserSettings(), new CloudApp());
        
        public ParameterJson()
        { }

        public ParameterJson(ParameterViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));
            
            Id = viewModel.Id.ToString();
            Name = viewModel.Name.Value;
            Title = viewModel.Title;
            ParameterType = viewModel.SelectedType;
            IsRequired = viewModel.IsRequired;
            Description = viewModel.Description;
            Definition = viewModel.Definition.Value;
            DefaultValue = viewModel.DefaultValue.Value;
            VisibilityExpression = viewModel.VisibilityExpression.Value;
            // Instances built from a view model get their parameter at once. Deserialized ones get
            // it when CloudAppJson.RebuildCache calls SetParameter.
            SetParameter();
        }
        
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public PublishParameterType ParameterType { get; set; }
        public bool IsRequired { get; set; }
        public string Description { get; set; }
        public string Definition { get; set; }
        public string DefaultValue { get; set; }
        public string VisibilityExpression { get; set; }
        
        /// <summary>
        /// Not serialized, and null until SetParameter runs.
        /// </summary>
        [JsonIgnore]
        public IAppParameter Parameter { get; private set; }

        public void SetParameter()
        {
            // The null check makes repeated calls do nothing, so changing ParameterType later does
            // not replace the parameter.
            if (Parameter == null)
            {
                Parameter = new ParameterTypeViewModel(ParameterType, string.Empty)
                    .CreateParameter(Settings);
                
                // The value view model is built with no callbacks and is not stored here, so the
                // messages it collects are not kept by this class.
                Parameter.ValidateDefinition(new ParameterValueViewModel(Settings, Definition, (Action)null, (Action<ParameterValueViewModel>)null));
            }
        }
    }
}
