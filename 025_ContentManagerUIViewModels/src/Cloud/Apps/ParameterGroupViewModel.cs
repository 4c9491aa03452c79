/*
 * Holds one editable parameter group: its title, description, toggle state and an undo-tracked
 * list of parameters, and it loads from and saves to CloudAppGroupInfo. Handlers hooked onto each
 * added parameter pass selection and update events upward as this group's IsSelectedChanged and
 * Updated, and they trigger revalidation. Validation checks each parameter's visibility targets: a
 * target must be in this group, must not be the source itself, must not be hidden, and must not
 * form a cycle. A parameter that is the target of another also has its IsRequired option disabled.
 * While Read runs, IsReading suppresses visibility validation, and Init runs visibility and
 * required validation afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.Util;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    public class ParameterGroupViewModel : CloudAppViewModelBase, ISelectable
    {
        /// <summary>
        /// The three entries have distinct values (null, true and false), so the lookups below
        /// always find a match for any OnOffToggle.
        /// </summary>
        public static IEnumerable<ParameterGroupTypeViewModel> AllControlTypes { get; } =
            new List<ParameterGroupTypeViewModel>
                {
                    new ParameterGroupTypeViewModel(ParameterGroupType.None, "No Toggle"),
                    new ParameterGroupTypeViewModel(ParameterGroupType.ToggleOn, "Toggle On"),
                    new ParameterGroupTypeViewModel(ParameterGroupType.ToggleOff, "Toggle Off")
                };

        /// <summary>
        /// Each new group gets a fresh id; Read replaces it with the stored id.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();
        public ObservableCollection<ParameterViewModel> Parameters { get; }

        private bool _isExpanded = true;
        /// <summary>
        /// Expansion and selection are view state and are marked so that undo tracking skips them.
        /// </summary>
        [UndoIgnoreProperty]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                Set(ref _isExpanded, value);
            }
        }

        public ParameterValueViewModel Title { get; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                // The change is recorded as one named undo step, and Updated is raised only when
                // Set reports that the value actually changed.
                ExecuteUndoTransaction(() =>
                {
                    if (Set(ref _description, value.AsNullIfWhiteSpace()))
                    {
                        GroupValueUpdated();
                    }
                }, "Set Group Description");
            }
        }

        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                Set(ref _index, value);
            }
        }

        private bool? _onOffToggle;
        public bool? OnOffToggle
        {
            get
            {
                return _onOffToggle;
            }
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    // On a change, every parameter is revalidated against the new toggle, and both
                    // derived selectors are notified because they are computed from this value.
                    if (Set(ref _onOffToggle, value))
                    {
                        GroupValueUpdated();
                        ValidateParameterRequired();
                        OnPropertyChanged(nameof(SelectedControlType));
                        OnPropertyChanged(nameof(SelectedType));
                    }
                }, "Set Group Toggle");
            }
        }

        public ParameterGroupTypeViewModel SelectedControlType
        {
            get { return AllControlTypes.First(c => c.Value == OnOffToggle); }
            // The match is by reference, so a value that is not one of AllControlTypes makes First
            // throw InvalidOperationException.
            set { OnOffToggle = AllControlTypes.First(c => c == value).Value; }
        }

        public ParameterGroupType SelectedType
        {
            get { return AllControlTypes.First(c => c.Value == OnOffToggle).GroupType; }
            // An enum value outside None, ToggleOn and ToggleOff makes First throw
            // InvalidOperationException.
            set { OnOffToggle = AllControlTypes.First(c => c.GroupType == value).Value; }
        }


        public bool IsValid
        {
            get
            {
                return Title.IsValid && Parameters.All(p => p.IsValid);
            }
        }

        public bool IsSelectedEffective
        {
            get
            {
                // A group counts as selected when it is selected itself or when any of its
                // parameters is.
                return IsSelected || IsParameterSelected;
            }
        }

        private bool IsParameterSelected
        {
            get
            {
                return Parameters.Any(p => p.IsSelected);
            }
        }

        /// <summary>
        /// True only during Read, so that adding parameters there does not run visibility or name
        /// validation half-way through.
        /// </summary>
        private bool IsReading { get; set; }

        public event EventHandler ValidateParameterNamesRequested;
        protected virtual void OnValidateParameterNamesRequested(EventArgs e)
        {
            ValidateParameterNamesRequested?.Invoke(this, e);
        }

        private bool _isSelected;
        [UndoIgnoreProperty]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (Set(ref _isSelected, value))
                {
                    OnIsSelectedChanged(EventArgs.Empty);
                }
            }
        }

        public ParameterGroupViewModel(CloudAppSettings settings)
            : base(settings)
        {
            Title = new ParameterValueViewModel(Settings, GroupValueUpdated, ValidateTitle);
            // The undo-aware collection records adds, removes and moves with the shared undo
            // manager.
            Parameters = new ObservableCollectionExtendedWithUndo<ParameterViewModel>(Settings.UndoManager);
            Parameters.CollectionChanged += Parameters_CollectionChanged;
        }

        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Move are handled; Replace and Reset fall through with no
            // handler changes and no Updated event.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removed parameters are unhooked before the Deleted notice, so they raise no
                // further events into this group.
                if (e.OldItems != null)
                {
                    foreach (ParameterViewModel parameter in e.OldItems)
                    {
                        parameter.IsSelectedChanged -= Parameter_IsSelectedChanged;
                        parameter.Updated -= Parameter_Updated;
                        parameter.ValidateNameRequested -= Parameter_ValidateNameRequested;
                        parameter.ValidateVisibilityTargetsRequested -= Parameter_ValidateVisibilityTargetsRequested;
                        ParameterValueUpdated(parameter, PropertyUpdateAction.Deleted);
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (ParameterViewModel parameter in e.NewItems)
                    {
                        parameter.IsSelectedChanged += Parameter_IsSelectedChanged;
                        parameter.Updated += Parameter_Updated;
                        parameter.ValidateNameRequested += Parameter_ValidateNameRequested;
                        parameter.ValidateVisibilityTargetsRequested += Parameter_ValidateVisibilityTargetsRequested;
                        ParameterValueUpdated(parameter, PropertyUpdateAction.Created);
                    }
                }
                // Adding or removing a parameter can make targets appear or vanish, so all
                // visibility expressions are rechecked.
                ValidateVisibilityExpressions();
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                foreach (ParameterViewModel parameter in e.OldItems)
                {
                    ParameterValueUpdated(parameter, PropertyUpdateAction.Reordered);
                }
            }
        }

        private void Parameter_IsSelectedChanged(object sender, EventArgs e)
        {
            // Selection changes that come from parameters are raised with
            // FieldEventArgs<bool>(false), while the group's own change uses EventArgs.Empty, so
            // listeners can tell them apart.
            OnIsSelectedChanged(new FieldEventArgs<bool>(false));
        }

        private void Parameter_Updated(object sender, PropertyUpdateEventArgs e)
        {
            ParameterValueUpdated(e.Parameter, e.Action);
        }

        public event EventHandler IsSelectedChanged;
        protected virtual void OnIsSelectedChanged(EventArgs e)
        {
            IsSelectedChanged?.Invoke(this, e);
        }

        public event EventHandler<PropertyUpdateEventArgs> Updated;
        protected virtual void OnUpdated(PropertyUpdateEventArgs e)
        {
            Updated?.Invoke(this, e);
        }

        private void GroupValueUpdated()
        {
            OnUpdated(new PropertyUpdateEventArgs(PropertyUpdateAction.ValueChanged));
        }
        private void ParameterValueUpdated(ParameterViewModel parameter, PropertyUpdateAction action)
        {
            // A parameter's IsRequired change is checked against the group toggle before it is
            // relayed.
            if (action == PropertyUpdateAction.RequiredChanged)
            {
                parameter.ValidateIsRequired(OnOffToggle);
            }
            OnUpdated(new PropertyUpdateEventArgs(parameter, action));
        }
        public void ValidateParameterRequired()
        {
            foreach (var parameter in Parameters)
            {
                parameter.ValidateIsRequired(OnOffToggle);
            }
        }

        private void Parameter_ValidateNameRequested(object sender, EventArgs e)
        {
            // During Read, name checks wait until loading finishes.
            if (IsReading)
                return;

            // Listeners are asked to check the names first, then visibility is rechecked, because
            // target lookups depend on names.
            OnValidateParameterNamesRequested(e);
            ValidateVisibilityExpressions();
        }

        private void Parameter_ValidateVisibilityTargetsRequested(object sender, EventArgs e)
        {
            var pvm = (ParameterViewModel)sender;
            // A temporary copy is checked only against its own targets and leaves the IsRequired
            // state of the real parameters alone; the cast throws if the sender is not a
            // ParameterViewModel.
            if (pvm.IsTemporaryCopy)
            {
                ValidateTargetsForParameter(pvm, false);
                return;
            }
            ValidateVisibilityExpressions();
        }

        private void ValidateVisibilityExpressions()
        {
            if (IsReading)
                return;

            // Every parameter is enabled first so that the second pass alone decides which ones
            // are disabled; in the opposite order, the reset would undo the disabling.
            foreach (var parameter in Parameters)
                parameter.SetIsRequiredEnabledVisibility(true);

            // 2nd loop will set the IsRequired enabled/visibility state based on targets in a parameter
            foreach (var parameter in Parameters)
                ValidateTargetsForParameter(parameter, true);
        }

        private void ValidateTargetsForParameter(ParameterViewModel pvm, bool modifyOthers)
        {
            if (pvm.VisibilityExpr == null)
                return;

            var visibiltyValue = pvm.VisibilityExpression;
            // A fatal state keeps its existing messages and skips every further check.
            if (visibiltyValue.IsFatal)
                return;

            // Old messages are cleared, so only the problems found in this pass remain.
            visibiltyValue.ClearMessage();

            var sourceParameterName = pvm.Name.Value;

            foreach (var targetName in pvm.VisibilityExpr.Targets)
            {
                // Names are compared ignoring case (current culture) here, while the JSON export
                // matches target names exactly.
                if (string.Equals(targetName, sourceParameterName, StringComparison.CurrentCultureIgnoreCase))
                {
                    visibiltyValue.AddMessage(ValidationMessages.Get(ValidationMessage.TargetSameAsSource, sourceParameterName));
                }

                // A target that names its own source also finds the source here, so it gets both
                // the same-as-source message and the other checks below.
                var targetParameter = Parameters.FirstOrDefault(p => string.Equals(p.Name.Value, targetName, StringComparison.CurrentCultureIgnoreCase));

                if (targetParameter == null)
                {
                    visibiltyValue.AddMessage(ValidationMessages.Get(ValidationMessage.TargetNotInGroup, targetName));
                }
                else
                {
                    if (modifyOthers)
                    {
                        // can no longer be required since it is visible by targets
                        targetParameter.SetIsRequiredEnabledVisibility(false);
                    }
                    // can not be hidden since it's visible by targets
                    if (targetParameter.SelectedType == PublishParameterType.Hidden)
                    {
                        visibiltyValue.AddMessage(ValidationMessages.Get(ValidationMessage.TargetIsHidden, targetName));
                    }
                }
            }

            // The path starts with the source's name, so a target that leads back to the source is
            // reported as a cycle.
            var visitSet = new HashSet<string>() { sourceParameterName };
            if (visibiltyValue.IsValid)
                CheckTargetsForCycles(visibiltyValue, pvm, visitSet);
        }

        /// <summary>
        /// Depth-first walk that uses visitSet as the current path. Example: A targets B and B
        /// targets A; starting with {A}, B is not in the set, so the walk recurses into B with {A,
        /// B}, where target A is found and CycleFound is reported.
        /// </summary>
        private void CheckTargetsForCycles(ParameterValueViewModel topVisibilityValue, ParameterViewModel pvm, ICollection<string> visitSet)
        {
            foreach (var targetName in pvm.VisibilityExpr.Targets)
            {
                // Only the first repeated target is reported, and the loop stops there.
                if (visitSet.Contains(targetName))
                {
                    topVisibilityValue.AddMessage(ValidationMessages.Get(ValidationMessage.CycleFound, targetName));
                    break;
                }
            }
            if (topVisibilityValue.IsValid)
            {
                foreach (var targetName in pvm.VisibilityExpr.Targets)
                {
                    var targetParamater = Parameters.FirstOrDefault(p => string.Equals(p.Name.Value, targetName, StringComparison.CurrentCultureIgnoreCase));
                    if (targetParamater != null)
                    {
                        // Each branch gets its own copy of the path, so a shape like A→B→D with
                        // A→C→D is not reported as a cycle.
                        CheckTargetsForCycles(topVisibilityValue, targetParamater, new HashSet<string>(visitSet) { targetName });
                        // Stops at the first cycle, leaving one cycle message on the top
                        // parameter.
                        if (!topVisibilityValue.IsValid)
                            return;
                    }
                }
            }
        }

        private static void ValidateTitle(ParameterValueViewModel value)
        {
            // A blank or whitespace-only title gets a TitleRequired message.
            if (string.IsNullOrWhiteSpace(value.Value))
                value.AddMessage(ValidationMessages.Get(ValidationMessage.TitleRequired));
        }

        public override void Init()
        {
            // Visibility first, then required state, before base initialisation; this is also the
            // pass that runs the visibility checks skipped during Read.
            ValidateVisibilityExpressions();
            ValidateParameterRequired();
            base.Init();
        }

        public void DeleteSelected()
        {
            // The snapshot is needed because removing from the live collection while iterating it
            // would throw.
            foreach (var parameter in Parameters.Where(x => x.IsSelected).ToList())
            {
                Parameters.Remove(parameter);
            }
        }

        public void ClearSelected()
        {
            IsSelected = false;
            foreach (var parameter in Parameters)
            {
                parameter.IsSelected = false;
            }
        }

        public void Read(CloudAppGroupInfo group)
        {
            IsReading = true;
            Id = group.UniqueId;
            Title.Value = group.Name;
            // The title is validated here only when it is blank, so that the TitleRequired message
            // is shown at once.
            if (string.IsNullOrWhiteSpace(group.Name))
                Title.Validate();
            // Description and OnOffToggle go through their setters, so each change is an undo step
            // that raises Updated and, for the toggle, revalidates required state.
            Description = group.Description;
            OnOffToggle = group.OnOffToggle;

            foreach (var param in group.Parameters)
            {
                var paramViewModel = new ParameterViewModel(Settings);
                paramViewModel.Read(param);
                // Each add hooks the parameter's events; IsReading keeps the resulting visibility
                // validation from running on a partly loaded group.
                Parameters.Add(paramViewModel);
            }
            IsReading = false;
        }

        public void Write(CloudAppGroupInfo group)
        {
            group.UniqueId = Id;
            group.Name = Title.Value;
            group.Description = Description;
            group.OnOffToggle = OnOffToggle;

            // A new list replaces the group's parameters, so the written info holds exactly the
            // current parameters in their current order.
            var param = new List<CloudAppParameterInfo>();
            foreach(var p in Parameters)
            {
                var newParam = new CloudAppParameterInfo();
                p.Write(newParam);
                param.Add(newParam);
            }
            group.Parameters = param;
        }
    }
}
