/*
 * Manages the ordered parameter groups on the Parameters page. Add, add-group, delete, move and
 * import each run inside one ExecuteUndoTransaction call. Read and Write convert between the
 * groups and CloudApp, and LegacyParameters flattens them into the older parameter array.
 * Groups_CollectionChanged subscribes to each group as it enters the collection. It forwards the
 * group's Updated events, reruns duplicate-name checks on request and refreshes command
 * availability. A group reporting IsSelectedEffective without IsSelected is treated as the holder
 * of selected parameters. IsSelected marks the group itself, and Index holds each group's 1-based
 * position.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;
using Infragistics.Undo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO.Compression;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps {
    /// <summary>
    /// View model for the appmaker's Parameters page.
    /// </summary>
    public class ParameterListViewModel : CloudAppViewModelBase {
        /* CONSTRUCTOR */
        public ParameterListViewModel(CloudAppSettings settings) : base(settings) {
            // Wire up commands
            AddCommand = new RelayCommand(Add, CanAdd);
            AddGroupCommand = new RelayCommand(AddGroup);
            DeleteCommand = new RelayCommand(Delete, CanDelete);
            MoveUpCommand = new RelayCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new RelayCommand(MoveDown, CanMoveDown);
            ImportCommand = new RelayCommand(Import);

            // Undo/Redo buttons
            Undo = new UndoButtonsViewModel(Settings.UndoManager);

            // One import view model is reused for every import, so fetched variables and the last
            // file path persist between dialog openings.
            ParameterImport = new ParameterImportViewModel(Settings);

            // Subscribing here, while the collection is still empty, means every group added later
            // through Read, AddGroup or Import gets wired up by Groups_CollectionChanged.
            Groups = new ObservableCollectionExtendedWithUndo<ParameterGroupViewModel>(settings.UndoManager);
            Groups.CollectionChanged += Groups_CollectionChanged;
        }
        /* PUBLIC PROPERTIES */
        // Commands
        public IRelayCommand AddCommand { get; }
        public IRelayCommand AddGroupCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand MoveUpCommand { get; }
        public IRelayCommand MoveDownCommand { get; }
        public IRelayCommand ImportCommand { get; }

        // Undo/Redo buttons
        public UndoButtonsViewModel Undo { get; }

        public ParameterImportViewModel ParameterImport { get; }

        // Collection of parameters
        public ObservableCollection<ParameterGroupViewModel> Groups { get; }

        public bool IsValid {
            get {
                // An empty page counts as invalid. At least one group is needed, and every group
                // must report valid.
                if (Groups.Count > 0) {
                    return Groups.All(group => group.IsValid);
                } else {
                    return false;
                }
            }
        }
        /// <summary>
        /// Parameters as stored in the settings. For backwards compatibility.
        /// </summary>
        public SignAppMetaParameter[] LegacyParameters {
            // Each parameter writes itself into a fresh SignAppMetaParameter together with its
            // group's title, so the group structure survives only as a title per entry.
            get {
                var legacyParameters = new List<SignAppMetaParameter>();

                foreach (var group in Groups) {
                    foreach (var param in group.Parameters) {
                        var para = new SignAppMetaParameter();
                        param.Write(para, group.Title.Value);
                        legacyParameters.Add(para);
                    }
                }

                // Returns null rather than an empty array when there are no parameters, including
                // when groups exist but all are empty.
                if (legacyParameters.Count > 0) {
                    return legacyParameters.ToArray();
                } else {
                    return null;
                }
            }
        }

        /* METHODS */
        public override void Init() {
            /* Before iterating over all the groups and parameters, we check for 
             * duplicate parameter names("name" attribute). 
             * This is so that we don't check for duplicate names
             * when we iterate over each parameter.
             */
            ValidateParameterNames();
            // Each group's Init runs after the names have been validated, and base.Init runs only
            // after all groups are initialised.
            foreach (var group in Groups) {
                // Loads parameters into the auto complete here
                group.Init();
            }

            base.Init();
        }

        /* EVENTS */
        public event EventHandler<FieldEventArgs<ISelectable>>? ItemMoved;
        protected virtual void OnItemMoved(FieldEventArgs<ISelectable> e) {
            ItemMoved?.Invoke(this, e);
        }
        public event EventHandler<DialogEventArgs>? ShowImportDialogRequested;
        protected virtual void OnShowImportDialogRequested(DialogEventArgs e) {
            ShowImportDialogRequested?.Invoke(this, e);
        }
        public event EventHandler<FieldEventArgs<string>>? Error;
        protected virtual void OnError(FieldEventArgs<string> e) {
            Error?.Invoke(this, e);
        }

        /* COMMANDS */

        private bool CanAdd() {
            // Add is allowed with no selection or a single selected group, so the target group in
            // Add is never ambiguous.
            var selectedVMs = new List<ParameterGroupViewModel>(Groups.Where(group => group.IsSelectedEffective));

            return (selectedVMs.Count == 0 || selectedVMs.Count == 1);
        }

        // Add a new Parameter in view model
        private void Add() {
            var suffix = 1;
            // Collects existing names starting with NewProperty, compared case-insensitively.
            // Example: with "NewProperty" and "newproperty2" present, suffix 1 and 2 are taken, so
            // the new parameter becomes "NewProperty3" titled "New Property (3)". Suffix 1 means
            // no number at all.
            var names = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var group in Groups) {
                foreach (var vm in group.Parameters) {
                    if (vm.Name.Value?.StartsWith("NewProperty", StringComparison.CurrentCultureIgnoreCase) == true) {
                        names.Add(vm.Name.Value);
                    }
                }
            }
            while (names.Contains($"NewProperty{(suffix > 1 ? suffix.ToString() : string.Empty)}")) {
                suffix++;
            }

            ExecuteUndoTransaction(() => {
                // With no groups yet, a group is created first so Groups[0] below exists.
                if (Groups.Count == 0) {
                    AddGroup();
                }
                // The target is the effectively selected group, or otherwise the first group.
                var addGroup = Groups.FirstOrDefault(g => g.IsSelectedEffective) ?? Groups[0];
                // Add parameter here
                var newParam = new ParameterViewModel(Settings);
                addGroup.Parameters.Add(newParam);
                newParam.Name.Value = $"NewProperty{(suffix > 1 ? suffix.ToString() : string.Empty)}";
                newParam.Title = $"New Property{(suffix > 1 ? $" ({suffix})" : string.Empty)}";
                // The target group is expanded so the new parameter is visible. ItemMoved then
                // reports the new item, the same event used after moves.
                addGroup.IsExpanded = true;
                OnItemMoved(FieldEventArgs.Create<ISelectable>(newParam));
            }, "Add Parameter");
        }

        private void AddGroup() {
            ExecuteUndoTransaction(() => {
                // Add group here
                var newGroup = new ParameterGroupViewModel(Settings) { Index = Groups.Count + 1 };
                Groups.Add(newGroup);
                newGroup.Title.Value = "New Group";
                OnItemMoved(FieldEventArgs.Create<ISelectable>(newGroup));
            }, "Add Group");
        }

        private bool CanDelete() {
            // Delete needs any effective selection, while Add and the moves restrict how many
            // groups may be selected.
            return Groups.Any(group => group.IsSelectedEffective);
        }

        // Delete the selected parameter in view model
        private void Delete() {
            ExecuteUndoTransaction(() => {
                // ToList snapshots the selection because removing from Groups while enumerating a
                // query over it would modify the collection mid-iteration.
                foreach (var group in Groups.Where(group => group.IsSelectedEffective).ToList()) {
                    // A group that is itself selected is removed with all its parameters.
                    // Otherwise only its selected parameters are deleted. Names are revalidated
                    // after each step so duplicate flags clear once one of the duplicates is gone.
                    if (group.IsSelected) {
                        Groups.Remove(group);
                        ValidateParameterNames();
                    } else {
                        group.DeleteSelected();
                        ValidateParameterNames();
                    }
                }
                // Closes the gaps left by removed groups. Example: deleting the second of three
                // groups leaves indexes 1 and 2.
                ReindexGroups();
            }, "Delete Parameters");
        }

        private void ReindexGroups() {
            var index = 1;
            foreach (var group in Groups) {
                group.Index = index;
                index++;
            }
        }

        private bool CanMoveUp() {
            var selectedGroups = Groups.Where(group => group.IsSelectedEffective).ToList();
            // Moving needs exactly one effectively selected group. A selected group can move up
            // unless it is first.
            if (selectedGroups.Count == 1) {
                var group = selectedGroups[0];
                var groupIndex = Groups.IndexOf(group);
                if (group.IsSelected) return groupIndex > 0;

                var selectedParameters = group.Parameters.Where(param => param.IsSelected).ToList();
                // A single selected parameter can move up within its group or, when first in it,
                // hop into the previous group, unless this is also the first group.
                if (selectedParameters.Count == 1) {
                    var parameter = selectedParameters[0];
                    return group.Parameters.IndexOf(parameter) > 0 || groupIndex > 0;
                }
            }
            return false;
        }

        private void MoveUp() {
            ExecuteUndoTransaction(() => {
                // Relies on CanMoveUp having passed. First would throw if nothing were selected.
                var group = Groups.First(g => g.IsSelectedEffective);
                var groupIndex = Groups.IndexOf(group);
                if (group.IsSelected) {
                    Groups.Move(groupIndex, groupIndex - 1);
                    OnItemMoved(FieldEventArgs.Create<ISelectable>(group));
                    // Groups are renumbered after the move so Index matches the new order.
                    ReindexGroups();
                } else {
                    var parameter = group.Parameters.First(param => param.IsSelected);
                    var paramIndex = group.Parameters.IndexOf(parameter);
                    if (paramIndex > 0) {
                        group.Parameters.Move(paramIndex, paramIndex - 1);
                    } else {
                        // The first parameter of a group leaves it and is appended at the end of
                        // the previous group. Example: index 0 of group 2 becomes the last
                        // parameter of group 1. The target is expanded and its required-parameter
                        // validation rerun.
                        group.Parameters.RemoveAt(paramIndex);
                        var targetGroup = Groups[groupIndex - 1];
                        targetGroup.IsExpanded = true;
                        targetGroup.Parameters.Add(parameter);
                        targetGroup.ValidateParameterRequired();
                    }
                    OnItemMoved(FieldEventArgs.Create<ISelectable>(parameter));
                }
            }, "Move Parameter Up");
        }

        private bool CanMoveDown() {
            var selectedGroups = Groups.Where(group => group.IsSelectedEffective).ToList();
            if (selectedGroups.Count == 1) {
                var group = selectedGroups[0];
                var groupIndex = Groups.IndexOf(group);
                // Mirror of CanMoveUp: a selected group cannot move down when it is last.
                if (group.IsSelected) return groupIndex < (Groups.Count - 1);

                var selectedParameters = group.Parameters.Where(param => param.IsSelected).ToList();
                if (selectedParameters.Count == 1) {
                    var parameter = selectedParameters[0];
                    // A parameter can move down inside its group or, when last in it, cross into
                    // the next group, unless its group is also last.
                    return group.Parameters.IndexOf(parameter) < (group.Parameters.Count - 1) || groupIndex < (Groups.Count - 1);
                }
            }
            return false;
        }

        private void MoveDown() {
            ExecuteUndoTransaction(() => {
                var group = Groups.First(g => g.IsSelectedEffective);
                var groupIndex = Groups.IndexOf(group);
                if (group.IsSelected) {
                    Groups.Move(groupIndex, groupIndex + 1);
                    OnItemMoved(FieldEventArgs.Create<ISelectable>(group));
                    ReindexGroups();
                } else {
                    var parameter = group.Parameters.First(param => param.IsSelected);
                    var paramIndex = group.Parameters.IndexOf(parameter);
                    if (paramIndex < group.Parameters.Count - 1) {
                        group.Parameters.Move(paramIndex, paramIndex + 1);
                    } else {
                        group.Parameters.RemoveAt(paramIndex);
                        var targetGroup = Groups[groupIndex + 1];
                        targetGroup.IsExpanded = true;
                        // When crossing down, the parameter is inserted at the top of the next
                        // group, so it stays adjacent to where it was.
                        targetGroup.Parameters.Insert(0, parameter);
                        targetGroup.ValidateParameterRequired();
                    }
                    OnItemMoved(FieldEventArgs.Create<ISelectable>(parameter));
                }
            }, "Move Parameter Down");
        }

        private void Import() {
            /* Fetch the variables, if not done yet, before
             * displaying the dialog.
             */
            ParameterImport.Fetch();
            var dialogResult = new DialogEventArgs();
            OnShowImportDialogRequested(dialogResult);
            // Nothing changes unless the dialog returns true, and all imported items form a single
            // undo transaction.
            if (dialogResult.DialogResult == true) {
                ExecuteUndoTransaction(() => {
                    // Get all selected (check boxes e.g., Name checked)
                    // Create the new parameters, and load them

                    // If Import from Variables
                    if (ParameterImport.IsFromVariables) {
                        if (Groups.Count == 0) {
                            AddGroup();
                        }
                        // Same target rule as Add: the effectively selected group, or otherwise
                        // the first group.
                        var importGroup = Groups.FirstOrDefault(g => g.IsSelectedEffective) ?? Groups[0];
                        importGroup.IsExpanded = true;
                        // Only checked report items are imported. The item name serves as both
                        // parameter name and title, and the value becomes the default only if its
                        // value box is ticked.
                        foreach (var item in ParameterImport.Variables.ReportItems) {
                            if (item.IsSelected) {
                                var newParam = new ParameterViewModel(Settings);
                                importGroup.Parameters.Add(newParam);
                                newParam.Name.Value = item.Name;
                                newParam.Title = item.Name;
                                if (item.IsValueSelected) {
                                    newParam.DefaultValue.Value = item.Value;
                                }
                            }
                        }
                    } else if (ParameterImport.IsFromFile && File.Exists(ParameterImport.FilePath)) {
                        string jsonRaw;
                        try {
                            // The file is opened as a zip archive, and only the entry named
                            // CloudApp.JsonFileName is read from it.
                            using (var file = File.OpenRead(ParameterImport.FilePath))
                            using (var archive = new ZipArchive(file, ZipArchiveMode.Read)) {
                                var entry = archive.GetEntry(CloudApp.JsonFileName);
                                if (entry == null) {
                                    OnError(FieldEventArgs.Create<string>("Appmaker does not contain the required file for import."));
                                    // The return leaves the transaction callback before any group
                                    // or parameter has been added, after raising Error for the
                                    // view.
                                    return;
                                }
                                using (var stream = entry.Open()) {
                                    using (var reader = new StreamReader(stream)) {
                                        jsonRaw = reader.ReadToEnd();
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Logging.Logger.Debug("Error reading appmaker.", ex);
                            OnError(FieldEventArgs.Create<string>("Error opening appmaker file."));
                            return;
                        }
                        CloudAppJson jsonContent;
                        try {
                            // Parsing is caught separately so a malformed JSON file gets its own
                            // message, distinct from an unreadable archive.
                            jsonContent = JsonBuilder.FromJson(jsonRaw);
                        } catch (Exception ex) {
                            Logging.Logger.Debug("Invalid appmaker JSON.", ex);
                            OnError(FieldEventArgs.Create<string>("Error reading appmaker file."));
                            return;
                        }
                        foreach (var jsonGroup in jsonContent.Groups) {
                            // Groups are matched by title, case-insensitively. A match receives
                            // the imported parameters appended to its own, and otherwise a new
                            // group with the file's description and toggle is added at the end.
                            var targetGroup = Groups.FirstOrDefault(g => string.Equals(g.Title.Value, jsonGroup.Title, StringComparison.CurrentCultureIgnoreCase));
                            if (targetGroup == null) {
                                targetGroup = new ParameterGroupViewModel(Settings) { Index = Groups.Count + 1, Description = jsonGroup.Description, OnOffToggle = jsonGroup.OnOffToggle };
                                Groups.Add(targetGroup);
                                targetGroup.Title.Value = jsonGroup.Title;
                            }
                            targetGroup.IsExpanded = true;
                            // Every parameter in the file is added as a new view model, with no
                            // check against names already present.
                            foreach (var jsonParameter in jsonGroup.Parameters) {
                                var newParam = new ParameterViewModel(Settings);
                                targetGroup.Parameters.Add(newParam);
                                newParam.Name.Value = jsonParameter.Name;
                                newParam.Title = jsonParameter.Title;
                                newParam.SelectedType = jsonParameter.ParameterType;
                                newParam.IsRequired = jsonParameter.IsRequired;
                                newParam.Description = jsonParameter.Description;
                                newParam.Definition.Value = jsonParameter.Definition;
                                newParam.DefaultValue.Value = jsonParameter.DefaultValue;
                                newParam.VisibilityExpression.Value = jsonParameter.VisibilityExpression;
                            }
                        }
                    }
                }, "Import Parameters");
            }
        }

        // Deselects all view models, used to set IsSelected to false to select items
        public void ClearSelected() {
            foreach (ParameterGroupViewModel vmGroup in Groups) {
                // Delegates to each group, which clears its own and its parameters' selection.
                vmGroup.ClearSelected();
            }
        }

        private void Groups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Only Add and Remove change subscriptions. Old groups are detached so removed groups
            // stop driving this view model. Each added or removed group raises GroupCreated or
            // GroupDeleted once.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove) {
                if (e.OldItems != null) {
                    foreach (ParameterGroupViewModel group in e.OldItems) {
                        group.IsSelectedChanged -= Group_IsSelectedChanged;
                        group.Updated -= Group_Updated;
                        group.ValidateParameterNamesRequested -= Group_ValidateParameterNamesRequested;
                        OnUpdated(new PropertyUpdateEventArgs(PropertyUpdateAction.GroupDeleted));
                    }
                }

                if (e.NewItems != null) {
                    foreach (ParameterGroupViewModel group in e.NewItems) {
                        group.IsSelectedChanged += Group_IsSelectedChanged;
                        group.Updated += Group_Updated;
                        group.ValidateParameterNamesRequested += Group_ValidateParameterNamesRequested;
                        OnUpdated(new PropertyUpdateEventArgs(PropertyUpdateAction.GroupCreated));
                    }
                }
                // Add and Delete depend on which groups are selected, so their availability is
                // refreshed when membership changes.
                AddCommand.NotifyCanExecuteChanged();
                DeleteCommand.NotifyCanExecuteChanged();
            } else if (e.Action == NotifyCollectionChangedAction.Move) {
                // A Move only reorders groups, so listeners get GroupReordered and no subscription
                // changes.
                OnUpdated(new PropertyUpdateEventArgs(PropertyUpdateAction.GroupReordered));
            }

            // Move availability depends on positions, so it is refreshed after every collection
            // change, including moves.
            MoveDownCommand.NotifyCanExecuteChanged();
            MoveUpCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Selection changes inside any group alter which commands apply, so all four
        /// selection-based commands re-query CanExecute.
        /// </summary>
        private void Group_IsSelectedChanged(object? sender, EventArgs e) {
            AddCommand.NotifyCanExecuteChanged();
            DeleteCommand.NotifyCanExecuteChanged();
            MoveDownCommand.NotifyCanExecuteChanged();
            MoveUpCommand.NotifyCanExecuteChanged();
        }

        public event EventHandler<PropertyUpdateEventArgs>? Updated;
        protected virtual void OnUpdated(PropertyUpdateEventArgs e) {
            Updated?.Invoke(this, e);
        }
        /// <summary>
        /// Forwards each group's updates so listeners need to subscribe only to this view model.
        /// </summary>
        private void Group_Updated(object? sender, PropertyUpdateEventArgs e) {
            OnUpdated(e);
        }
        private void Group_ValidateParameterNamesRequested(object? sender, EventArgs e) {
            ValidateParameterNames();
        }
        private void ValidateParameterNames() {
            // Names are bucketed case-insensitively across all groups, so "Speed" in one group and
            // "speed" in another count as duplicates.
            var nameValues = new Dictionary<string, List<ParameterValueViewModel>>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var group in Groups) {
                foreach (var param in group.Parameters) {
                    // Only valid names take part. Their messages are cleared first, while invalid
                    // names keep their existing messages.
                    if (param.IsNameValid) {
                        if (!nameValues.ContainsKey(param.Name.Value)) {
                            nameValues[param.Name.Value] = new List<ParameterValueViewModel>();
                        }
                        nameValues[param.Name.Value].Add(param.Name);
                        param.Name.ClearMessage();
                    }
                }
            }

            foreach (var valueGroup in nameValues.Values) {
                // Every member of a bucket with two or more entries gets the DuplicateName
                // message, not just the later ones.
                if (valueGroup.Count > 1) {
                    foreach (var value in valueGroup) {
                        value.AddMessage(ValidationMessages.Get(ValidationMessage.DuplicateName));
                    }
                }
            }
        }

        /* Load data model into view model */
        public void Read(CloudApp cloudApp) {
            // A null or empty group list adds nothing. Read appends to whatever Groups already
            // holds, with Index continuing from the current count.
            var groups = cloudApp.Groups?.ToList();
            if (groups?.Count > 0) {
                foreach (var group in groups) {
                    // Create group in view model
                    ParameterGroupViewModel groupVM = new ParameterGroupViewModel(Settings) { Index = Groups.Count + 1 };
                    // The group loads its data before joining Groups, so the collection handler
                    // sees a fully read group.
                    groupVM.Read(group);
                    Groups.Add(groupVM);
                }
            }
        }

        /* Write view model into data model */
        public void Write(CloudApp cloudApp) {
            var groups = new List<CloudAppGroupInfo>();
            foreach (ParameterGroupViewModel groupVM in Groups) {
                var group = new CloudAppGroupInfo();
                groupVM.Write(group);
                groups.Add(group);
            }
            // Replaces cloudApp.Groups wholesale. With no groups it is set to an empty list,
            // unlike LegacyParameters, which yields null.
            cloudApp.Groups = groups;
        }
    }
}
