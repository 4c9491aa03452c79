/*
 * Builds the player status DataGrid at runtime from the column list the PlayerStatusViewModel
 * supplies, and reads the grid's current order, widths and sort back into that view model. Known
 * columns get cell templates from the view's resources, and the rest become text columns bound to
 * a property named after the column. Each column is tagged with its StatusColumn through a private
 * attached property so the layout can be read back later. The view is hosted in Windows Forms: it
 * shows the column dialog and a save-file dialog owned by HostControl's form, and raises
 * CloseRequested for its host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ContentManager.UI.Converters;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;

// ReSharper disable once CheckNamespace
namespace ContentManager.UI.PlayerStatus
{
	public partial class PlayerStatusView
	{
		public PlayerStatusView()
		{
			InitializeComponent();

			Loaded += PlayerStatusView_Loaded;
			Unloaded += PlayerStatusView_Unloaded;
		}

		/// <summary>
		/// The save handler calls FindForm on this, so it must be set before the view model
		/// requests a save.
		/// </summary>
		public global::System.Windows.Forms.Integration.ElementHost HostControl { get; set; }

		void PlayerStatusView_Unloaded(object sender, RoutedEventArgs e)
		{
			// The current layout is stored back before UnloadCommand runs, so the user's column
			// order, widths and sort are kept across the unload.
			var viewModel = (PlayerStatusViewModel)DataContext;
			viewModel.SetDisplayedColumns(ColumnSettingsFromColumns());
			viewModel.UnloadCommand.Execute(null);
			viewModel.ShowFileSaveDialogRequested -= ViewModel_ShowFileSaveDialogRequested;
		}

		private bool _gridCreated;

		private void PlayerStatusView_Loaded(object sender, RoutedEventArgs e)
		{
			var viewModel = (PlayerStatusViewModel)DataContext;
			viewModel.ShowFileSaveDialogRequested += ViewModel_ShowFileSaveDialogRequested;

			// The save-dialog handler is added on every load, since unload removes it; the grid
			// is built only on the first load so a reload does not rebuild it.
			if (_gridCreated)
				return;
			_gridCreated = true;

			CreateDynamicGridView();
		}

		private void CreateDynamicGridView()
		{
			var viewModel = (PlayerStatusViewModel) DataContext;

			// Clearing first lets this rerun after the column dialog; columns are added in the
			// order GetColumnsToDisplay returns them.
			StatusGrid.Columns.Clear();
			foreach (StatusColumnViewModel statusGridColumn in viewModel.GetColumnsToDisplay())
			{
				switch (statusGridColumn.Column)
				{
					case StatusColumn.SequenceNumber:
						TemplatedColumn(statusGridColumn, "imageColumnTemplate", "SequenceNumber");
						break;
					case StatusColumn.ApplicationStatus:
						TemplatedColumn(statusGridColumn, "applicationStatusColumnTemplate", "ApplicationStatus");
						break;
					case StatusColumn.DeviceStatus:
						TemplatedColumn(statusGridColumn, "deviceStatusColumnTemplate", "DeviceStatus");
						break;
					case StatusColumn.Version:
						TemplatedColumn(statusGridColumn, "versionColumnTemplate", "Version");
						break;
					case StatusColumn.Screenshot:
						TemplatedColumn(statusGridColumn, "screenshotColumnTemplate", "Screenshot");
						break;
					case StatusColumn.ScreenshotButton:
						// The get-screenshot button column passes no sort member, so
						// TemplatedColumn leaves SortMemberPath unset for it.
						TemplatedColumn(statusGridColumn, "getScreenshotColumnTemplate", null);
						break;
					default:
						// Any column without its own template becomes a plain text column.
						GeneralStatusColumn(statusGridColumn);
						break;
				}
			}
		}

		private void TemplatedColumn(StatusColumnViewModel statusColumn, string templateName, string sortMemberPath)
		{
			var column = new DataGridTemplateColumn();
			SetColumnProperties(statusColumn, column);

			var columnTemplate = (DataTemplate)Resources[templateName];
			column.CellTemplate = columnTemplate;

			if (!string.IsNullOrWhiteSpace(sortMemberPath))
				column.SortMemberPath = sortMemberPath;

			StatusGrid.Columns.Add(column);
		}

		private void GeneralStatusColumn(StatusColumnViewModel statusColumn)
		{
			var column = new DataGridTextColumn();

			// The enum member's name is the binding path, so the row must expose a property of
			// that name; Localized columns pass the value through StringResourceLookupConverter.
			var binding = new Binding(statusColumn.Column.ToString());
			if (statusColumn.Localized)
				binding.Converter = new StringResourceLookupConverter();
			column.Binding = binding;
			SetColumnProperties(statusColumn, column);

			StatusGrid.Columns.Add(column);
		}

		private void SetColumnProperties(StatusColumnViewModel statusColumn, DataGridColumn column)
		{
			if (statusColumn.HasCaption)
			{
				// Captions use the resource key "status-" plus the enum name, for example
				// "status-Version"; FindResource throws when the key is missing.
				var caption = (string)Application.Current.FindResource("status-" + statusColumn.Column);
				column.Header = caption;
			}
			// Every generated column is read-only; sorting is allowed per column by CanSort, and a
			// null Width keeps the grid's default width.
			column.IsReadOnly = true;
			column.CanUserSort = statusColumn.CanSort;

			if (statusColumn.Width != null)
				column.Width = (double)statusColumn.Width;

			// Tagging the column with its enum lets ColumnSettingsFromColumns recover which
			// StatusColumn each grid column shows.
			column.SetValue(StatusGridColumn.StatusItemProperty, statusColumn.Column);

			if (statusColumn.SortDirection != null)
			{
				var viewModel = (PlayerStatusViewModel)DataContext;

				column.SortDirection = statusColumn.SortDirection;
				// A saved sort shows the header arrow and adds a matching SortDescription, keyed
				// by the enum name, to the default view of StatusRows.
				CollectionViewSource.GetDefaultView(viewModel.StatusRows).SortDescriptions.Add(
					new global::System.ComponentModel.SortDescription(statusColumn.Column.ToString(), (ListSortDirection)statusColumn.SortDirection));
			}
		}

		private void SelectColumnsButton_Click(object sender, RoutedEventArgs e)
		{
			var viewModel = (PlayerStatusViewModel)DataContext;

			var dialog = new PlayerStatusColumnSelectionDialog();
			dialog.DataContext = DataContext;

			// The current layout is pushed to the view model before the dialog opens, so the
			// dialog starts from what the grid shows; the grid is rebuilt only on a true result,
			// which OK sets.
			viewModel.SetDisplayedColumns(ColumnSettingsFromColumns());

			bool? result = Presentation.ShowDialogFromWinForms(dialog, HostControl, true);
			if (result == true)
				CreateDynamicGridView();
		}

		private List<StatusColumnViewModel> ColumnSettingsFromColumns()
		{
			var viewModel = (PlayerStatusViewModel) DataContext;

			var columns = new List<StatusColumnViewModel>();

			// Columns are read in on-screen DisplayIndex order, so drag-reordering is kept; width
			// is the rendered ActualWidth truncated to int, e.g. 120.7 becomes 120.
			var orderedColumns = StatusGrid.Columns.OrderBy(s => s.DisplayIndex);
			foreach (DataGridColumn column in orderedColumns)
			{
				var statusColumn = new StatusColumnViewModel
				{
					Column = (StatusColumn) column.GetValue(StatusGridColumn.StatusItemProperty),
					Width = (int)column.ActualWidth,
					SortDirection = column.SortDirection
				};

				columns.Add(statusColumn);
			}

			return columns;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			OnCloseRequested();
		}

		/// <summary>
		/// Raised by the close button; with no subscriber the click does nothing.
		/// </summary>
		public event EventHandler CloseRequested;

		private void OnCloseRequested()
		{
			if(CloseRequested != null)
				CloseRequested(this, EventArgs.Empty);
		}

		/// <summary>
		/// Answers the view model's save request by setting e.Path only when the user confirms; on
		/// cancel e.Path is left untouched, and OverwritePrompt asks before an existing file is
		/// replaced.
		/// </summary>
		void ViewModel_ShowFileSaveDialogRequested(object sender, ShowBrowseDialogEventArgs e)
		{
			var hostForm = HostControl.FindForm();

			using (var dialog = new global::System.Windows.Forms.SaveFileDialog())
			{
				dialog.Title = "Save Screenshot";
				dialog.DefaultExt = ".png";
				dialog.Filter = "PNG (*.png)|*.png";

				dialog.CheckPathExists = true;
				dialog.OverwritePrompt = true;

				if (dialog.ShowDialog(hostForm) == global::System.Windows.Forms.DialogResult.OK)
				{
					e.Path = dialog.FileName;
				}
			}
		}

		/// <summary>
		/// Private attached property holding each column's StatusColumn, registered as object with
		/// a null default; the code reads and writes it with GetValue and SetValue directly.
		/// </summary>
		private static class StatusGridColumn
		{
			public static readonly DependencyProperty StatusItemProperty =
				DependencyProperty.RegisterAttached("StatusItem", typeof(object), typeof(StatusGridColumn), new FrameworkPropertyMetadata(null));

			// ReSharper disable UnusedMember.Local
			// ReSharper disable InconsistentNaming
			public static object GetStatusItem(DependencyObject dependencyObject)
			{
				return dependencyObject.GetValue(StatusItemProperty);
			}

			public static void SetStatusItem(DependencyObject dependencyObject, Object value)
			{
				dependencyObject.SetValue(StatusItemProperty, value);
			}
			// ReSharper restore UnusedMember.Local
			// ReSharper restore InconsistentNaming
		}
	}
}
