/*
 * Builds the player status DataGrid's columns at run time from the column list that
 * PlayerStatusViewModel provides. Each column is tagged with its StatusColumn value through a
 * private attached property, so the current order, width and sort direction can be read back and
 * handed to the view model. This happens on Unloaded and just before the column selection dialog
 * opens. The view also answers the view model's save-file requests with a WinForms dialog owned by
 * the form that hosts it through HostControl.
 */
using ContentManager.UI.ViewModels.PlayerStatus;
using ZalvaTro.UtilWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using ContentManager.UI.Wpf.Converters;
using WF = System.Windows.Forms;

namespace ContentManager.UI.Wpf.PlayerStatus
{
	/// <summary>
	/// Interaction logic for PlayerStatusView.xaml
	/// </summary>
	public partial class PlayerStatusView : UserControl
	{
		public PlayerStatusView()
		{
			InitializeComponent();
			Loaded += PlayerStatusView_Loaded;
			Unloaded += PlayerStatusView_Unloaded;
		}

		/// <summary>
		/// Must be set by the hosting code before the column selection dialog or the save dialog is
		/// used; both rely on it to find the owning WinForms form.
		/// </summary>
		public ElementHost HostControl { get; set; }

		private bool _gridCreated;

		private void PlayerStatusView_Unloaded(object sender, RoutedEventArgs e)
		{
			var viewModel = (PlayerStatusViewModel)this.DataContext;

			// The layout is saved before UnloadCommand runs, so the view model holds the final
			// column order and widths when it unloads.
			viewModel.SetDisplayedColumns(ColumnSettingsFromColumns());

			viewModel.UnloadCommand.Execute(null);

			viewModel.ShowFileSaveDialogRequested -= ViewModel_ShowFileSaveDialogRequested;
		}

		private void PlayerStatusView_Loaded(object sender, RoutedEventArgs e)
		{
			var viewModel = (PlayerStatusViewModel)this.DataContext;

			viewModel.ShowFileSaveDialogRequested += ViewModel_ShowFileSaveDialogRequested;

			// The flag keeps a later reload from rebuilding the columns again, while the save-dialog
			// handler removed on Unloaded is added back on every load.
			if (!_gridCreated)
			{
				_gridCreated = true;
				CreateDynamicGridView();
			}

		}

		/// <summary>
		/// Clears the grid before adding columns, so calling it again after the selection dialog
		/// replaces the columns rather than appending to them. Columns are added in the order
		/// GetColumnsToDisplay returns them. Status values without a dedicated cell template fall
		/// to the default branch and become plain text columns.
		/// </summary>
		private void CreateDynamicGridView()
		{
			var viewModel = (PlayerStatusViewModel)this.DataContext;

			StatusGrid.Columns.Clear();

			var columns = viewModel.GetColumnsToDisplay();
			foreach (var column in columns)
			{
				switch(column.Column)
				{
					case StatusColumn.SequenceNumber:
                    {
						TemplatedColumn(column, "imageColumnTemplate", "SequenceNumber");
                        break;
					}
					case StatusColumn.ApplicationStatus:
                    {
						TemplatedColumn(column, "applicationStatusColumnTemplate", "ApplicationStatus");
						break;
					}
					case StatusColumn.DeviceStatus:
                    {
						TemplatedColumn(column, "deviceStatusColumnTemplate", "DeviceStatus");
						break;
					}
					case StatusColumn.Version:
                    {
						TemplatedColumn(column, "versionColumnTemplate", "Version");
						break;
					}
					case StatusColumn.Screenshot:
                    {
						TemplatedColumn(column, "screenshotColumnTemplate", "Screenshot");
						break;
					}
					case StatusColumn.ScreenshotButton:
                    {

						// The screenshot button column gets no sort member path, so it has nothing
						// to sort by.
						TemplatedColumn(column, "getScreenshotColumnTemplate", null);

						break;
					}
					default:
                    {
						GeneralStatusColumn(column);
						break;
					}
				}
			}

		}

		/// <summary>
		/// Looks the cell template up in this control's resources by key; a missing key yields
		/// null, which the cast passes through, so the column would show no content.
		/// </summary>
		private void TemplatedColumn(StatusColumnViewModel statusColumn, string templateName, string? sortMemberPath)
		{
			var imageColumn = new DataGridTemplateColumn();
			SetColumnProperties(statusColumn, imageColumn);
			var cellTemplate = (DataTemplate)(Resources[templateName]);
			imageColumn.CellTemplate = cellTemplate;
			if (!string.IsNullOrWhiteSpace(sortMemberPath))
			{
				imageColumn.SortMemberPath = sortMemberPath;
			}
			StatusGrid.Columns.Add(imageColumn);
		}

		private void GeneralStatusColumn(StatusColumnViewModel statusColumn)
		{
			var generalColumn = new DataGridTextColumn();
			// The binding path is the enum member's name, so each StatusColumn value without a
			// template needs a row property of the same name.
			var binding = new Binding(statusColumn.Column.ToString());
			if (statusColumn.Localized)
			{
				binding.Converter = new StringResourceLookupConverter();
			}
			generalColumn.Binding = binding;

			SetColumnProperties(statusColumn, generalColumn);

			StatusGrid.Columns.Add(generalColumn);
		}

		/// <summary>
		/// Every column is read-only, and every column is tagged with its StatusColumn value. The
		/// tag is what ColumnSettingsFromColumns reads back, so a column added without this call
		/// would fail the cast there.
		/// </summary>
		private void SetColumnProperties(StatusColumnViewModel statusColumn, DataGridColumn column)
		{
            if (statusColumn.HasCaption)
			{
				// The caption resource key is "status-" plus the enum name; FindResource throws if
				// that key is missing.
				var caption = (string)Application.Current.FindResource("status-" + statusColumn.Column.ToString());
				column.Header = caption;
			}

			column.IsReadOnly = true;
			column.CanUserSort = statusColumn.CanSort;
			if(statusColumn.Width.HasValue)
            {
				column.Width = statusColumn.Width.Value;
            }
			column.SetValue(StatusGridColumn.StatusItemProperty, statusColumn.Column);

			if(statusColumn.SortDirection.HasValue)
            {
				var viewModel = (PlayerStatusViewModel)this.DataContext;
				column.SortDirection = statusColumn.SortDirection;
				// Setting the column's SortDirection only draws the arrow, so a matching
				// SortDescription is also added to the rows' default view for the rows to be
				// sorted.
				CollectionViewSource.GetDefaultView(viewModel.StatusRows).SortDescriptions.Add(new System.ComponentModel.SortDescription(statusColumn.Column.ToString(), statusColumn.SortDirection.Value));
			}
		}

		private void SelectColumnsButton_Click(object sender, RoutedEventArgs e)
		{
			var viewModel = (PlayerStatusViewModel)this.DataContext;
			var dialog = new PlayerStatusColumnSelectionDialog();
			dialog.DataContext = this.DataContext;

			// The current layout is pushed to the view model first, so the dialog starts from the
			// grid as the user last arranged it.
			viewModel.SetDisplayedColumns(ColumnSettingsFromColumns());

			if (Presentation.ShowDialogFromWinForms(dialog, this.HostControl, true) == true)
			{
				CreateDynamicGridView();
			}
		}

		/// <summary>
		/// Orders columns by DisplayIndex so columns the user dragged are saved in their on-screen
		/// order. ActualWidth is truncated, so 120.7 is stored as 120.
		/// </summary>
		private List<StatusColumnViewModel> ColumnSettingsFromColumns()
		{
			var settings = new List<StatusColumnViewModel>();
			foreach (var column in StatusGrid.Columns.OrderBy(s => s.DisplayIndex))
			{
				var setting = new StatusColumnViewModel() 
				{ 
					Column = (StatusColumn)column.GetValue(StatusGridColumn.StatusItemProperty), 
					Width = (int)column.ActualWidth,
					SortDirection = column.SortDirection
				};
				settings.Add(setting);
			}

			return settings;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			OnCloseRequested();
		}

		public event EventHandler CloseRequested;

		private void OnCloseRequested()
		{
			CloseRequested?.Invoke(this, EventArgs.Empty);
		}

		private void ViewModel_ShowFileSaveDialogRequested(object sender, ZalvaTro.UtilWpf.ViewModels.ShowBrowseDialogEventArgs e)
		{
			var form = this.HostControl.FindForm();

			using (var sfd = new WF.SaveFileDialog())
			{
				sfd.Title = "Save Screenshot";
				sfd.DefaultExt = ".png";
				sfd.Filter = "PNG (*.png)|*.png";
				sfd.CheckPathExists = true;
				sfd.OverwritePrompt = true;

				// e.Path is set only when the user confirms; on cancel it keeps whatever value the
				// view model put there.
				if (sfd.ShowDialog(form) == WF.DialogResult.OK)
				{
					e.Path = sfd.FileName;
				}
			}
		}

		/// <summary>
		/// Attached property that stores a column's StatusColumn value, so a DataGrid column can be
		/// mapped back to its status item.
		/// </summary>
		private static class StatusGridColumn
		{
			public static object? GetStatusItem(DependencyObject dependencyObject)
			{
				return dependencyObject.GetValue(StatusItemProperty);
			}

			public static void SetStatusItem(DependencyObject dependencyObject, object? value)
			{
				dependencyObject.SetValue(StatusItemProperty, value);
			}

			public static readonly DependencyProperty StatusItemProperty = DependencyProperty.RegisterAttached(
				"StatusItem", typeof(object), typeof(StatusGridColumn), new FrameworkPropertyMetadata(null));

		}
	}
}
