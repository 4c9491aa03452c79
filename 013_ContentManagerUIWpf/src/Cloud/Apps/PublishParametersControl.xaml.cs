/*
 * Presents a parameter list view model in an Infragistics tree grid and keeps its layout in user
 * settings. Until Init runs, UserSettings restores group expansion as records are created. Init
 * then applies the saved column positions to both field layouts and stops further expansion
 * restoring, and WriteSettings records the current column order and expanded groups. When the
 * DataContext becomes a ParameterListViewModel, the control subscribes to its move and import
 * events and adds undo and redo shortcuts. Double-clicks on definition, default value and
 * visibility cells pass the parameter's view model a callback that opens the matching editor
 * dialog.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.Wpf.Cloud.Apps.Editors;
using ContentManager.Util;
using ZalvaTro.UtilWpf;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyBinding = System.Windows.Input.KeyBinding;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace ContentManager.UI.Wpf.Cloud.Apps;

/// <summary>
///     Interaction logic for PublishParametersControl.xaml
/// </summary>
public partial class PublishParametersControl : UserControl
{
    /// <summary>
    /// Captured when the DataContext changes, and used by the import handler to reach
    /// ParameterImport.
    /// </summary>
    private ParameterListViewModel? _viewModel;

    public PublishParametersControl()
    {
        InitializeComponent();

        TreeGrid.InitializeRecord += TreeGrid_InitializeRecord;
    }

    /// <summary>
    /// Must be assigned before records are initialized for expansion state to be restored; if it is
    /// left null, nothing is restored and Init moves no columns.
    /// </summary>
    internal CloudAppUserSettings? UserSettings { get; set; }

    /// <summary>
    /// The null-forgiving operator assumes the control sits inside a window whenever a dialog or
    /// message box is opened.
    /// </summary>
    private Window ParentWindow => this.GetParentWindow()!;

    private void TreeGrid_InitializeRecord(object sender, InitializeRecordEventArgs e)
    {
        if (UserSettings?.GroupExpanders != null)
        {
            // Keys are group ids as strings: a saved entry "7" = true expands the group with Id 7,
            // and groups with no entry keep the grid's default.
            if (e.Record.IsDataRecord && e.Record.HasChildren &&
                e.Record is DataRecord { DataItem: ParameterGroupViewModel group } &&
                UserSettings.GroupExpanders.ContainsKey(group.Id.ToString()))
            {
                e.Record.IsExpanded = UserSettings.GroupExpanders[group.Id.ToString()];
            }
        }
    }

    public void Init()
    {
        // From here on, records created later no longer get their saved expansion applied.
        TreeGrid.InitializeRecord -= TreeGrid_InitializeRecord;

        if (UserSettings?.Columns?.Length > 0)
        {
            foreach (var column in UserSettings.Columns)
            {
                // The same order is applied to layouts 0 and 1, so both tree levels line up.
                // FieldPosition places the field at column Index, row 0, spanning one cell.
                TreeGrid.FieldLayouts[0].Fields[column.Name].ActualPosition = new FieldPosition(column.Index, 0, 1, 1);
                TreeGrid.FieldLayouts[1].Fields[column.Name].ActualPosition = new FieldPosition(column.Index, 0, 1, 1);
            }

            // Setting positions one field at a time can leave two fields in the same cell; this
            // resolves such overlaps.
            TreeGrid.FieldLayouts[0].EnsureUniqueFieldPositions();
            TreeGrid.FieldLayouts[1].EnsureUniqueFieldPositions();
        }
    }

    public void WriteSettings(CloudAppUserSettings settings)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Positions are read only from layout 1, since Init writes the same order to both layouts.
        settings.Columns = TreeGrid.FieldLayouts[1].Fields.Select(f => new ColumnSettings
        {
            Name = f.Name,
            Index = f.ActualPosition.Column
        })
            .ToArray();

        // The map is rebuilt rather than merged. Only expanded groups among TreeGrid.Records are
        // stored, so a collapsed group has no entry and keeps the default on restore.
        settings.GroupExpanders = new();
        foreach (var record in TreeGrid.Records)
        {
            if (record.IsExpanded &&
                record is DataRecord {DataItem: ParameterGroupViewModel group})
            {
                settings.GroupExpanders[group.Id.ToString()] = record.IsExpanded;
            }
        }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == DataContextProperty)
        {
            if (e.NewValue is ParameterListViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.ItemMoved += ViewModel_ItemMoved;
                _viewModel.ShowImportDialogRequested += ViewModel_ShowImportDialogRequested;

                // Ctrl+Z undoes, Ctrl+Shift+Z runs the undo dump command and Ctrl+Y redoes, each
                // bound to a command on the view model's Undo object.
                InputBindings.Add(
                    new KeyBinding(_viewModel.Undo.UndoCommand, new KeyGesture(Key.Z, ModifierKeys.Control)));
                InputBindings.Add(
                    new KeyBinding(_viewModel.Undo.UndoDumpCommand,
                        new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift)));
                InputBindings.Add(
                    new KeyBinding(_viewModel.Undo.RedoCommand, new KeyGesture(Key.Y, ModifierKeys.Control)));

                InputBindingBehavior.SetPropagateToWindow(this, true);
            }
        }

        base.OnPropertyChanged(e);
    }

    private void ViewModel_ItemMoved(object? sender, FieldEventArgs<ISelectable> e)
    {
        // Makes the moved item active and selected in both the grid and the view model, then
        // scrolls it into view.
        TreeGrid.ActiveDataItem = e.Value;
        TreeGrid.SelectedDataItem = e.Value;
        e.Value.IsSelected = true;
        TreeGrid.BringDataItemIntoView(e.Value, true);
    }

    private void ViewModel_ShowImportDialogRequested(object? sender, DialogEventArgs e)
    {
        var dialog = new ImportParametersDialog(_viewModel!.ParameterImport)
        {
            Owner = ParentWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        e.DialogResult = dialog.ShowDialog();
    }

    private void Definition_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Each cell's Tag carries its ParameterViewModel; the casts throw if the sender is not a
        // FrameworkElement with such a Tag.
        var viewModel = (ParameterViewModel) ((FrameworkElement) sender).Tag;
        if (!viewModel.SupportsDefinition)
        {
            // The message names the control type's description, falling back to the parameter
            // title when no control type is selected.
            MessageBox.Show(ParentWindow,
                $"The \"{viewModel.SelectedControlType?.Description ?? viewModel.Title}\" control type does not support a definition.",
                "Definition", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // The view model supplies the editor view model to this callback, which shows the editor
        // modally over the parent window.
        viewModel.EditDefinition(editorViewModel =>
        {
            var dialog = new ParameterDefinitionEditorDialog(editorViewModel)
            {
                Owner = ParentWindow
            };
            dialog.ShowDialog();
        });
    }

    private void DefaultValue_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var viewModel = (ParameterViewModel) ((FrameworkElement) sender).Tag;
        viewModel.EditDefaultValue(editorViewModel =>
        {
            var dialog = new ParameterDefaultValueEditorDialog(editorViewModel)
            {
                Owner = ParentWindow
            };

            dialog.ShowDialog();
        });
    }

    private void Visibility_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var viewModel = (ParameterViewModel) ((FrameworkElement) sender).Tag;
        if (!viewModel.SupportsVisibilityExpression)
        {
            MessageBox.Show(ParentWindow,
                $"The \"{viewModel.SelectedControlType?.Description ?? viewModel.Title}\" control type does not support a visibility expression.",
                "Visibility Expression", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        viewModel.EditVisibility(editorViewModel =>
        {
            var dialog = new ParameterVisibilityEditorDialog(editorViewModel)
            {
                Owner = ParentWindow
            };

            dialog.ShowDialog();
        });
    }
}
