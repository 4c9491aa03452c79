/*
 * Builds and edits the parameter form for one sign app's configuration. The manifest's meta
 * parameters are grouped by group name, and each one becomes a typed parameter view model chosen
 * by its recommended control type. Subclasses supply the configuration, the manifest and each
 * parameter's current and default values, and they must call LoadParameterGroups once those are
 * available. Dependent parameters are then linked to their activation parameters. The values the
 * user enters are read back through Parameters, and ApplyChanges writes them into the
 * configuration together with the display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZALVATRO.Import.Apps;
using static Logging;

namespace ContentManager.UI.ViewModels.Apps
{
    /// <summary>
    /// Base for the library and scheduled variants. A derived constructor must set its own fields
    /// before calling LoadParameterGroups, because that method reads Manifest and calls
    /// SupplyValueInfo.
    /// </summary>
    public abstract class AppConfigurationViewModel
    {
        private const string ParameterGroupGeneral = "General";

        private readonly ObservableCollection<AppParameterGroupViewModel> _parameterGroups = [];
        /// <summary>
        /// Group keys are compared case-insensitively through this comparer. It is built with
        /// ParameterGroupGeneral, and the same instance is later used to convert the translated
        /// group names.
        /// </summary>
        private readonly MappedStringComparer _groupNameComparer = new(StringComparer.InvariantCultureIgnoreCase, AppConfigurationViewModel.ParameterGroupGeneral);

        private readonly IAppConfigurationDialogRequests _appDialogRequests;
        private readonly IPlayerContext _context;

        public AppConfigurationViewModel(IAppConfigurationDialogRequests appDialogRequests, IPlayerContext context)
        {
            _appDialogRequests = appDialogRequests;
            _context = context;

            // Built from the context's data helper. It is initialized with every parameter view
            // model in HookDependentParameters.
            this.VisibilityManager = new AppParameterVisibilityProcessor(_context.DataHelper);
        }

        public string? AppDisplayName { get; set; }

        public ObservableCollection<AppParameterGroupViewModel> ParameterGroups => _parameterGroups;

        /// <summary>
        /// Builds a new dictionary on each read, so it is never actually null. Parameters whose
        /// StringResultValue is null are left out. If two groups hold the same parameter name, the
        /// later group's value wins.
        /// </summary>
        public Dictionary<string, string>? Parameters
        {
            get
            {
                Dictionary<string, string>? parameters = [];

                foreach (var groupVM in _parameterGroups)
                {
                    foreach (var paramVM in groupVM.Parameters)
                    {
                        string? val = paramVM.StringResultValue;

                        if (val != null)
                        {
                            parameters[paramVM.Name] = val;
                        }
                    }
                }

                return parameters;
            }
        }

        /// <summary>
        /// Copies the collected values into the configuration returned by the subclass. Nothing is
        /// written when Configuration is null. Parameters is evaluated twice here, and each read
        /// rebuilds the dictionary.
        /// </summary>
        public void ApplyChanges()
        {
            if (this.Parameters != null)
            {
                SignAppConfiguration? workingCopy = this.Configuration;

                if (workingCopy != null)
                {
                    workingCopy.EffectiveParameters = this.Parameters;
                    // Can't set Name, which has a custom XML serialization name
                    workingCopy.DisplayName = this.AppDisplayName;
                }
            }
        }

        /// <summary>
        /// Passes cleanup on to every group, which in turn handles its own parameters.
        /// </summary>
        public void Cleanup()
        {
            foreach (AppParameterGroupViewModel groupVM in this.ParameterGroups)
            {
                groupVM.Cleanup();
            }
        }

        public abstract SignAppConfiguration Configuration { get; }

        public abstract ScheduledSignApp CreatePreviewObject(IDictionary<string, string?>? parameters);

        public abstract SignAppManifest Manifest { get; }

        /// <summary>
        /// Appends to ParameterGroups and never clears it, so calling it twice duplicates the
        /// groups. A manifest with no meta parameters leaves the form empty.
        /// </summary>
        protected void LoadParameterGroups()
        {
            var metaParams = this.Manifest.MetaParameters;

            if (metaParams == null)
            {
                return;
            }

            var translations = this.Manifest.Translations;

            IEnumerable<IGrouping<string, SignAppMetaParameter>> grouped = metaParams.GroupBy(m => m.Group, _groupNameComparer);
            // SupplyValueInfo is called for every meta parameter before any view model is built.
            // ToDictionary throws ArgumentException if two meta parameters share a Name.
            Dictionary<string, AppConfigValueInfo> paramValues = metaParams.ToDictionary(metaParam => metaParam.Name, metaParam => this.SupplyValueInfo(metaParam));

            List<AppParameterViewModel> allParameterViewModels = [];

            foreach (IGrouping<string, SignAppMetaParameter> group in grouped)
            {
                // N.B. The group name may have no translations available.
                string groupName = translations.GetValue(group.Key, group.Key, translations.DefaultCulture);
                // The translated name is passed through the group comparer's Converted before it
                // becomes the displayed group title.
                groupName = _groupNameComparer.Converted(groupName);

                List<AppParameterViewModel> groupViewModels = [];

                foreach (SignAppMetaParameter metaParameter in group)
                {
                    AppParameterViewModel? pvm = CreateAppParameterViewModel(metaParameter, translations, paramValues[metaParameter.Name]);

                    // A null result is skipped, so a group can end up with fewer parameters than
                    // the manifest lists, or with none.
                    if (pvm != null) groupViewModels.Add(pvm);
                }

                this.ParameterGroups.Add(new AppParameterGroupViewModel(groupName, groupViewModels));

                allParameterViewModels.AddRange(groupViewModels);
            }

            // Runs after all groups are built, because activation and dependent parameters may sit
            // in different groups.
            HookDependentParameters(allParameterViewModels);
        }

        protected abstract AppConfigValueInfo SupplyValueInfo(SignAppMetaParameter metaParam);

        /// <summary>
        /// Chooses the view model class from the helper's RecommendedControlType. An invalid
        /// definition is only logged, and a view model is still built for it. Each listed case
        /// constructs a new object. An unlisted control type throws ArgumentException, which stops
        /// LoadParameterGroups.
        /// </summary>
        private AppParameterViewModel CreateAppParameterViewModel(SignAppMetaParameter metaParameter, Translations translations, AppConfigValueInfo valueInfo)
        {
            AppParameterViewModel? pvm = null;

            ParameterControlInfo helper = new(metaParameter);
            var controlType = helper.RecommendedControlType;

            if (!helper.IsValid)
            {
                Logger.Warn($"Definition for control \"{metaParameter.Name}\" is invalid: {helper.ValidationMessage}");
            }

            switch (controlType)
            {
                case SignAppMetaParameter.ControlType.TextBox:
                    pvm = new AppStringParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.Checkbox:
                    pvm = new AppBoolParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.Date:
                    pvm = new AppDateParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.Time:
                    pvm = new AppTimeParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.NumberSpinner:
                    // N.B. -- We're only supporting editing of Integer values for now.
                    // The remaining supported types are NOT currently editable.
                    if (helper.DataType == ParameterControlInfo.ParameterDataType.Integer)
                    {
                        pvm = new AppIntegerParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    }
                    else
                    {
                        pvm = new AppDoubleParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    }
                    break;

                case SignAppMetaParameter.ControlType.Dropdown:
                    pvm = new AppDropdownParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.TimeSpan:
                    pvm = new AppTimespanParameterViewModel(metaParameter, _context, translations, valueInfo, helper);
                    break;

                case SignAppMetaParameter.ControlType.Url:
                    pvm = new AppUrlParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    break;

                case SignAppMetaParameter.ControlType.UrlDialog:
                    // The helper's OutputDynamicUrlAsJson flag decides which URL-dialog view model
                    // is used.
                    if (helper.OutputDynamicUrlAsJson)
                    {
                        pvm = new AppUrlDialogJsonParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    }
                    else
                    {
                        pvm = new AppUrlDialogParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    }
                    break;

                case SignAppMetaParameter.ControlType.Table:
                    {
                        pvm = new AppTableParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    }
                    break;

                case SignAppMetaParameter.ControlType.TextFormat:
                    {
                        pvm = new AppTextFormatParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    }
                    break;
                case SignAppMetaParameter.ControlType.Color:
                    {
                        pvm = new AppColorParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests);
                    }
                    break;
                case SignAppMetaParameter.ControlType.ContentFeed:
                    {
                        // Only the content feed view model also receives the context's data
                        // helper.
                        pvm = new AppContentFeedParameterViewModel(metaParameter, _context, translations, valueInfo, helper, _appDialogRequests, _context.DataHelper);
                    }
                    break;
                default:
                    {
                        throw new ArgumentException("Unexpected control type: " + metaParameter.Control.ToString());
                    }
            }

            return pvm;
        }

        private AppParameterVisibilityProcessor VisibilityManager { get; }

        /// <summary>
        /// Initializes visibility handling for every parameter first. Then it links only those
        /// dependent parameters that have no VisibilityExpression. They are grouped by
        /// ActivationParameterName, and each group is attached to the first parameter with that
        /// name. A group is silently ignored when no parameter has that name or when the match does
        /// not implement IAppActivationParameter. For example, parameters B and C with activation
        /// name "A" and empty expressions are both added to A's dependents.
        /// </summary>
        private void HookDependentParameters(IEnumerable<AppParameterViewModel> allParamViewModels)
        {
            this.VisibilityManager.Initialize(allParamViewModels);

            if (allParamViewModels.Any(x => x.IsDependentParameter))
            {
                // For each activation parameter, find its dependent parameters
                var activationParams = allParamViewModels.Where(s => s.IsDependentParameter && string.IsNullOrEmpty(s.VisibilityExpression))
                                                         .GroupBy(x => x.ActivationParameterName);

                foreach (var activationParamGroup in activationParams)
                {
                    if (allParamViewModels.FirstOrDefault(x => x.Name == activationParamGroup.Key) is IAppActivationParameter activationParam)
                    {
                        foreach (var depParamVm in activationParamGroup)
                        {
                            activationParam.AddDependentParameter(depParamVm);
                        }
                    }
                }
            }
        }
    }
}
