/*
 * Hosts a tree grid of format templates, template categories and regions, and turns menu clicks,
 * keys, mouse clicks and drag and drop on it into calls on a TemplateGridController. The control
 * keeps little state of its own: the mediator handed over by Initialize, and the item last
 * right-clicked, which is stored in the Tag of a context menu and read back through
 * SelectedTemplateOrCategory. Initialize must run before the user can act, because most handlers
 * dereference the mediator and DataProvider returns null until then. Edits that open dialogs are
 * wrapped in the mediator's SuspendPreview and RestorePreview calls. Actions for which the
 * controller reports a change reload the grid through RefreshTemplateGrid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.UI.Wpf.Settings;
using ContentManager.Util;
using NineRays.Windows.Drawing;
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;
using Rectangle = System.Drawing.Rectangle;

namespace ContentManager.UI.Templates
{
    public class TemplateGridControl : UserControl
    {
        /// <summary>
        /// Set only by Initialize. Until then DataProvider and DragDropHandler yield null, and
        /// handlers that call _mediator directly would throw.
        /// </summary>
        private MainFormMediator _mediator;

        /// <summary>
        /// Created together with the control so the constructor can wire it to the grid before
        /// Initialize supplies the mediator.
        /// </summary>
        public TemplateGridController Controller { get; } = new TemplateGridController();

        public TemplateGridControl()
        {
            // Must come first, because _templateGrid is created here and the wrapper below wraps
            // that instance. The label subscription made next is removed again in Cleanup.
            InitializeComponent();
            Controller.GridLabelUpdateRequested += GridControlUtil.GridLabelUpdateRequested;
            Controller.SetViewIntegration(new FlyGridWrapper(_templateGrid)); 
        }
        
        private IDataProviderService DataProvider => _mediator?.DataProvider;
        /// <summary>
        /// Reads the mediator's NodeDragDropHandler member, which is separate from the
        /// DragDropHandler member that Initialize registers the grid with.
        /// </summary>
        private Controls.ControlDragDropHandler DragDropHandler => _mediator?.NodeDragDropHandler;

        /// <summary>
        /// Stores the mediator, registers the grid as a drag-and-drop target, and applies the
        /// shared stylist and image list. The controller is initialized last, after the grid has
        /// its images and styling.
        /// </summary>
        public void Initialize(MainFormMediator mediator, FlyGridStylist stylist, ImageList treeImages)
        {
            _mediator = mediator;
            _mediator.DragDropHandler.Register(_templateGrid);

            _templateGrid.Stylist = stylist;
            _templateGrid.Images = treeImages;

            Controller.Initialize(mediator);
        }

        /// <summary>
        /// Detaches the six grid handlers wired in InitializeComponent and the constructor's label
        /// subscription. It leaves the drag-and-drop registration and the controller's own state
        /// untouched.
        /// </summary>
        public void Cleanup()
        {
            _templateGrid.KeyUp -= TemplateGrid_KeyUp;
            _templateGrid.MouseClick -= TemplateGrid_MouseClick;
            _templateGrid.MouseDoubleClick -= TemplateGrid_MouseDoubleClick;
            _templateGrid.MouseDown -= TemplateGrid_MouseDown;
            _templateGrid.DragOver -= TemplateGrid_DragOver;
            _templateGrid.DragDrop -= TemplateGrid_DragDrop;
            Controller.GridLabelUpdateRequested -= GridControlUtil.GridLabelUpdateRequested;
        }

        public TreeGrid.TreeGrid TemplateGrid => _templateGrid;

        /// <summary>
        /// The item from the last right-click on a template or category row. A header click sets it
        /// to null. A region click stores into the region menu's Tag instead, so this property
        /// keeps its earlier value.
        /// </summary>
        public ILevel SelectedTemplateOrCategory => (ILevel)templateGridContextMenu.Tag;


        public void RestoreGridState(FlyGridState templateGridState)
        {
            // A null state leaves the grid's current layout as it is.
            if (templateGridState != null)
            {
                templateGridState.Restore(_templateGrid);  
            }
        }


        /// <summary>
        /// Three cases. With users, each item follows its own permission check; for example, if
        /// CanUseTemplates is false, export is disabled and the button panel is hidden, while New
        /// Template still follows CanCreateRootTemplate. Without users but with a connection,
        /// everything is enabled. With neither, nothing is changed and the controls keep their
        /// earlier state.
        /// </summary>
        public void SetControlEnablement(bool hasUsers, bool hasConnection)
        {
            OperationChecker permissions = Controller.OpChecker;
            IDataLookupHelper mainData = DataProvider;
            if (hasUsers)
			{
				templateNewMenuItem.Enabled = permissions.CanCreateRootTemplate(mainData);
				templateAddCategoryMenuItem.Enabled = permissions.CanCreateRootTemplateCategory(mainData);
				if (permissions.CanUseTemplates(mainData))
				{
					templateExportLibraryMenuItem.Enabled = true;
					templateButtonPanel.Visible = true;
				}
				else
				{
					templateExportLibraryMenuItem.Enabled = false;
					templateButtonPanel.Visible = false;
				}
			}
			else if (hasConnection)
			{
				templateAddCategoryMenuItem.Enabled = true;
				templateButtonPanel.Visible = true;
				templateExportLibraryMenuItem.Enabled = true;
				templateNewMenuItem.Enabled = true;
			}
		}


		private void TemplateNewMenuItem_Click(object sender, EventArgs e)
		{
			// A null category creates the template at the root level.
			Controller.NewTemplate(null);
		}

		/// <summary>
		/// Shared by the New button's Category item and the header menu's New Category item. Null
		/// creates a root category, and the grid reloads only if the controller reports a change.
		/// </summary>
		private void AddTemplateCategoryContextItem_Click(object sender, EventArgs e)
		{
			bool updated = Controller.CreateAndAddTemplateCategory(null);
			if(updated)
				RefreshTemplateGrid();
		}

		private void TemplateImportLibraryMenuItem_Click(object sender, EventArgs e)
		{
			// The mediator's callback is passed so that it can handle name conflicts found during
			// the import.
			Controller.ImportTemplateLibrary(null, _mediator.OnLibraryImportConflictsDetected);
		}

		private void TemplateExportLibraryMenuItem_Click(object sender, EventArgs e)
		{
			ExportTemplates();
		}


		private void TemplateGrid_KeyUp(object sender, KeyEventArgs e)
		{
			// Delete without Alt deletes the current selection. It is built from
			// SelectedTemplateOrCategory with false as the second argument, whereas the context
			// menu handlers pass true. Every key, Delete included, is then forwarded to the
			// mediator.
			if (e.KeyValue == (char)Keys.Delete && !e.Alt)
			{
				var selectedItems = Controller.GetSelectedTemplateItems(SelectedTemplateOrCategory, false);
				Controller.DeleteTemplatesAndCategories(selectedItems, true);
			}
			_mediator.HandleFloatingPaneKeyUp(e);
		}

		private void TemplateGrid_MouseDown(object sender, MouseEventArgs e)
		{
			var hitInfo = Controller.GridHitTest(e.Location);
			// A drag is registered only when the press lands on a node the controller holds.
			// Clicks on empty space or the header start nothing.
			if (hitInfo != null && Controller.ContainsValue(hitInfo))
			{
				DragDropHandler.RegisterMouseDown(e, hitInfo, DragDropEffects.Scroll | DragDropEffects.Move | DragDropEffects.Copy, _templateGrid);
			}
		}

		private void TemplateGrid_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Only the left button acts. The value from SuspendPreview is handed back to
			// RestorePreview after any dialog closes. If the hit is on nothing, the level matches
			// no branch and only the preview is restored.
			if (e.Button == MouseButtons.Left)
			{
				var selected = _mediator.SuspendPreview();
				
				var hitInfo = Controller.GridHitTest(e.Location);
                ILevel level = Controller.LevelFromNode(hitInfo);

				// Regions are edited through the mediator rather than the controller. Template
				// edits do not reload the grid here; category edits reload only when reported as
				// changed.
				if (level is FormatTemplateRegion region)
				{
					_mediator.EditFormatTemplateRegion(region, null);
				}
				else if (level is FormatTemplate template)
				{
					Controller.EditFormatTemplate(template, null);
				}
				else if (level is FormatTemplateCategory templateCategory)
				{
					if (Controller.EditTemplateCategory(templateCategory))
					{
						RefreshTemplateGrid();
					}
				}
				
				_mediator.RestorePreview(selected);
			}
		}
		
		
		private void TemplateGrid_DragOver(object sender, DragEventArgs e)
		{
			IDataProviderService mainData = DataProvider;
			// The provider's category and template lookups are passed as method groups so the
			// shared utility can resolve the dragged items.
			GridControlUtil.TemplateOrAppGridDragOver(e, Controller, mainData.FindTemplateCategory, mainData.FindTemplate);
		}

		private void TemplateGrid_DragDrop(object sender, DragEventArgs e)
		{
			IDataProviderService mainData = DataProvider;
			var droppedItemsInfo = GridControlUtil.TemplateOrAppGridItemsMoved(e, Controller, mainData.FindTemplateCategory, mainData.FindTemplate);
			// A null result means the drop yields nothing to move. Otherwise Item1 is the target
			// category and Item2 holds the dragged levels.
			if (droppedItemsInfo != null)
			{
				FormatTemplateCategory targetCategory = (FormatTemplateCategory)droppedItemsInfo.Item1;
				IEnumerable<ILevel> droppedItems = droppedItemsInfo.Item2;
				if (Controller.MoveToTemplateCategory(droppedItems, targetCategory))
				{
					RefreshTemplateGrid();
				}
			}
		}


		/// <summary>
		/// Only right clicks act. A header hit clears the main menu's Tag and opens the header
		/// menu. A region opens the region menu. Templates and categories share one menu, and the
		/// type of the stored Tag decides which items show. A miss shows no menu.
		/// </summary>
		private void TemplateGrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ITreeGridNode hitInfo = Controller.TemplateGridMouseClickHitTest(new System.Drawing.Point(e.X, e.Y), out bool clickedOnHeader);
                if (clickedOnHeader)
                {
                    templateGridContextMenu.Tag = null;
                    templateGridHeaderContextMenu.Show(_templateGrid, e.Location);
                    return;
                }

                if (hitInfo != null)
                {
                    ILevel level = Controller.LevelFromNode(hitInfo);
                    if (level is FormatTemplateRegion region)
                    {
                        templateGridRegionContextMenu.Tag = region;
                        templateGridRegionContextMenu.Show(_templateGrid, e.Location);
                    }
                    else if (level is FormatTemplate template)
                    {
                        templateGridContextMenu.Tag = template;
                        templateGridContextMenu.Show(_templateGrid, e.Location);
                    }
                    else if (level is FormatTemplateCategory templateCategory)
                    {
                        templateGridContextMenu.Tag = templateCategory;
                        templateGridContextMenu.Show(_templateGrid, e.Location);
                    }
                }
            }	
        }

		/// <summary>
		/// Every ToolStripMenuItem is hidden first, and the populate methods then show what
		/// applies. Separators are not ToolStripMenuItem, so the populate methods set their
		/// visibility. Exactly one selected item uses the single layout; zero or two or more use
		/// the multiple layout.
		/// </summary>
		private void TemplateGridContextMenu_Opening(object sender, CancelEventArgs e)
		{
			var selectedItems = Controller.GetSelectedTemplateItems(SelectedTemplateOrCategory, true);

			foreach (object item in templateGridContextMenu.Items)
			{
				if (item is ToolStripMenuItem mi)
				{
					mi.Visible = false;
				}
			}

			if (selectedItems.Count() == 1)
			{
				PopulateTemplateGridContextMenuSingle();
			}
			else
			{
				PopulateTemplateGridContextMenuMultiple();
			}
		}

		private void TemplateGridContextMenuAddRegion_Click(object sender, EventArgs e)
		{
			var selected = _mediator.SuspendPreview();

			// The cast relies on the item being visible only when a template is selected. A
			// preview restart is checked only if a region was added, but the preview is restored
			// either way.
			var template = (FormatTemplate) SelectedTemplateOrCategory;
			if (Controller.AddRegionToTemplate(template))
			{
				_mediator.CheckForPreviewRestart();
			}
			_mediator.RestorePreview(selected);
		}

		private void TemplateGridContextMenuDelete_Click(object sender, EventArgs e)
		{
			var selectedItems = Controller.GetSelectedTemplateItems(SelectedTemplateOrCategory, true);
			Controller.DeleteTemplatesAndCategories(selectedItems, true);
		}

        private void TemplateGridContextMenuHistory_Click(object sender, EventArgs e)
        {
            // Shown only to administrators; the selected level is cast to
            // ExternallyReferencedLevel for the dialog.
            HistoryDialog.ShowHistory(_templateGrid.Images, DataProvider, (ExternallyReferencedLevel)SelectedTemplateOrCategory);
        }

        private void TemplateGridContextMenuCopy_Click(object sender, EventArgs e)
        {
            if (Controller.DuplicateTemplateOrTemplateCategory(SelectedTemplateOrCategory))
            {
                RefreshTemplateGrid();
            }
        }

		/// <summary>
		/// Duplicates into the item's own parent category. A top-level item, whose parent is not a
		/// FormatTemplateCategory, does nothing, and the grid reloads only if the controller
		/// reports a change.
		/// </summary>
		private void TemplateGridContextMenuDuplicateInCategory_Click(object sender, EventArgs e)
		{
			bool widgetsChanged = false;
			FormatTemplateCategory parent = SelectedTemplateOrCategory.Parent as FormatTemplateCategory;

			if (parent != null)
			{
				if (SelectedTemplateOrCategory is FormatTemplate template)
				{
					widgetsChanged = Controller.AddDuplicatedTemplateToCategory(template, parent);
				}
				else if (SelectedTemplateOrCategory is FormatTemplateCategory category)
				{
					widgetsChanged = Controller.AddDuplicatedTemplateCategoryToCategory(category, parent);
				}
			}

			if (widgetsChanged)
			{
				RefreshTemplateGrid();
			}
		}

		private void TemplateGridContextMenuAddToCategory_Click(object sender, EventArgs e)
		{
			// The cast relies on the selected item being a category whenever this item is shown.
			FormatTemplateCategory category = (FormatTemplateCategory) SelectedTemplateOrCategory;
			Controller.NewTemplate(category);
		}

		private void TemplateGridContextMenuAddSubCategory_Click(object sender, EventArgs e)
		{
			FormatTemplateCategory category = (FormatTemplateCategory) SelectedTemplateOrCategory;
			bool updated = Controller.CreateAndAddTemplateCategory(category);
			if(updated)
				RefreshTemplateGrid();
		}

		private void TemplateGridContextMenuRemoveFromCategory_Click(object sender, EventArgs e)
		{
			var selectedItems = Controller.GetSelectedTemplateItems(SelectedTemplateOrCategory, true);
			// A null target moves the items out of their category. Any() keeps an empty selection
			// from reaching the controller.
			if (selectedItems.Any() && Controller.MoveToTemplateCategory(selectedItems, null))
			{
				RefreshTemplateGrid();
			}
		}

		private void TemplateGridContextMenuEdit_Click(object sender, EventArgs e)
		{
			var selected = _mediator.SuspendPreview();

			if (SelectedTemplateOrCategory is FormatTemplate template)
			{
				Controller.EditFormatTemplate(template, null);
			}
			else if (SelectedTemplateOrCategory is FormatTemplateCategory category)
			{
				if (Controller.EditTemplateCategory(category))
				{
					RefreshTemplateGrid();
				}
			}
			
			_mediator.RestorePreview(selected);
		}

		private void TemplateGridContextMenuEditProperties_Click(object sender, EventArgs e)
		{
            var selected = _mediator.SuspendPreview();

			// The cast relies on the Properties item being shown only for a template.
			Controller.EditFormatTemplateProperties((FormatTemplate) SelectedTemplateOrCategory, null);

			_mediator.RestorePreview(selected);
		}

		private void TemplateGridContextMenuExport_Click(object sender, EventArgs e)
		{
			ExportTemplates();
		}

		private void TemplateGridContextMenuCondition_Click(object sender, EventArgs e)
		{
			var selected = _mediator.SuspendPreview();

			Controller.EditFormatTemplateCondition((FormatTemplate) SelectedTemplateOrCategory);

			_mediator.RestorePreview(selected);
		}

		private void TemplateGridContextMenuVariables_Click(object sender, EventArgs e)
		{
			var selected = _mediator.SuspendPreview();

			Controller.EditFormatTemplateVariables((FormatTemplate) SelectedTemplateOrCategory);

			_mediator.RestorePreview(selected);
		}

		private void TemplateGridContextMenuImport_Click(object sender, EventArgs e)
		{
			FormatTemplateCategory selectedCategory = (FormatTemplateCategory) SelectedTemplateOrCategory;
			// Same import as the library import, with the selected category passed as an extra
			// argument.
			Controller.ImportTemplateLibrary(null, _mediator.OnLibraryImportConflictsDetected, selectedCategory);
		}

		private void TemplateGridHeaderContextMenu_Opening(object sender, CancelEventArgs e)
		{
			// Only the category item is permission-checked here; Import and New Template stay
			// enabled.
			addTemplateCategoryContextItem.Enabled = Controller.OpChecker.CanCreateRootTemplateCategory(DataProvider);
		}

		private void TemplateGridHeaderContextMenuImport_Click(object sender, EventArgs e)
		{
			Controller.ImportTemplateLibrary(null, _mediator.OnLibraryImportConflictsDetected);
		}

		private void AddTemplateContextItem_Click(object sender, EventArgs e)
		{
			Controller.NewTemplate(null);
		}

		private void TemplateGridRegionContextMenu_Opening(object sender, CancelEventArgs e)
		{
			var region = templateGridRegionContextMenu.Tag as FormatTemplateRegion;
			if (region != null)
			{
				// The name is quoted into the label, so a region named Header reads "&Edit
				// 'Header'", and the ampersand makes E the access key.
				string regionName = $"'{region.Name}'";
				templateGridRegionContextMenuEdit.Text = "&Edit " + regionName;
			}
		}

		private void TemplateGridRegionContextMenuEdit_Click(object sender, EventArgs e)
		{
			var region = templateGridRegionContextMenu.Tag as FormatTemplateRegion;
			if (region != null)
			{
				var selected = _mediator.SuspendPreview();
				_mediator.EditFormatTemplateRegion(region, null);
				_mediator.RestorePreview(selected);
			}
		}
		
		private void TemplateGridRegionContextMenuVariables_Click(object sender, EventArgs e)
		{
			var region = templateGridRegionContextMenu.Tag as FormatTemplateRegion;
			if (region != null)
			{
                var selected = _mediator.SuspendPreview();

				Controller.EditFormatTemplateRegionVariables(region);

                _mediator.RestorePreview(selected);
			}
		}

		private void TemplateGridRegionContextMenuDelete_Click(object sender, EventArgs e)
		{
			var region = templateGridRegionContextMenu.Tag as FormatTemplateRegion;
			// A region is deleted only when its parent is a FormatTemplate, and a preview restart
			// is checked only after a reported deletion. Unlike the edit actions, no preview
			// suspension wraps this call.
			if (region != null && region.Parent is FormatTemplate parent)
			{
				if (Controller.DeleteRegion(region, parent))
				{
					_mediator.CheckForPreviewRestart();
				}
			}
		}


		/// <summary>
		/// Runs after every item was hidden. For a category named News, the labels become
		/// "&amp;Edit 'News'", "D&amp;uplicate 'News'" and so on. Import and the two add items
		/// depend on controller checks, and their labels are rewritten only for categories. The
		/// template-only items are shown in the last block.
		/// </summary>
		private void PopulateTemplateGridContextMenuSingle()
		{
			ILevel selectedItem = SelectedTemplateOrCategory;
			// A chained assignment, so these four items share one visibility: shown for a selected
			// item, hidden for null.
			templateGridContextMenuEdit.Visible = templateGridContextMenuCopy.Visible = templateGridContextMenuDelete.Visible = templateGridContextMenuSeparator1.Visible = selectedItem != null;

			if (selectedItem != null)
			{
				string selectedItemName = $"'{selectedItem.Name}'";
				if (selectedItem is FormatTemplateCategory)
				{
					templateGridContextMenuImport.Visible = Controller.CanAddToTemplateCategory(selectedItem);
					templateGridContextMenuAddToCategory.Text = "New Template in this C&ategory " + selectedItemName;
					templateGridContextMenuAddSubCategory.Text = "New Category in this &Category " + selectedItemName;
				}

				templateGridContextMenuHistory.Visible = DataProvider.IsAdministrator;
				templateGridContextMenuEdit.Text = "&Edit " + selectedItemName;
				templateGridContextMenuCopy.Text = "D&uplicate " + selectedItemName;
				templateGridContextMenuRemoveFromCategory.Text = "&Remove " + selectedItemName + " from Category";
				templateGridContextMenuDelete.Text = "&Delete " + selectedItemName;
				templateGridContextMenuDuplicateInCategory.Text = "Du&plicate " + selectedItemName + " in Category";

				templateGridContextMenuExport.Visible = true;
				templateGridContextMenuAddToCategory.Visible = Controller.CanAddToTemplateCategory(selectedItem);
				templateGridContextMenuAddSubCategory.Visible = Controller.CanAddCategoryToTemplateCategory(selectedItem);
				templateGridContextMenuRemoveFromCategory.Visible = Controller.CanRemoveFromTemplateCategory(selectedItem);
				templateGridContextMenuDuplicateInCategory.Visible = Controller.CanDuplicateInTemplateCategory(selectedItem);
			}

			if (SelectedTemplateOrCategory is FormatTemplate selectedTemplate)
			{
				templateGridContextMenuAddRegion.Visible = true;
				templateGridContextMenuEditProperties.Visible = true;
				templateGridContextMenuEditProperties.Text = "Edit &Properties";
				templateGridContextMenuCondition.Visible = true;
				// The checkmarks show state: Conditions when the template has a condition,
				// Variables when its collection is non-null and not empty.
				templateGridContextMenuCondition.Checked = selectedTemplate.Condition != null;
				templateGridContextMenuVariables.Visible = true;
				templateGridContextMenuVariables.Checked = selectedTemplate.Variables != null && selectedTemplate.Variables.Any();
			}
		}

		/// <summary>
		/// Shows Delete with a plain label and hides the separator. Remove from Category appears
		/// only if every selected item has a parent. For example, if three items are selected and
		/// one sits at the root, Remove is not offered. All returns true for an empty selection, so
		/// Remove is shown then.
		/// </summary>
		private void PopulateTemplateGridContextMenuMultiple()
		{
			templateGridContextMenuDelete.Text = "&Delete";
			templateGridContextMenuDelete.Visible = true;

			if (Controller.GetSelectedTemplateItems(SelectedTemplateOrCategory, true).All(x => x.Parent != null))
			{
				templateGridContextMenuRemoveFromCategory.Text = "&Remove from Category";
				templateGridContextMenuRemoveFromCategory.Visible = true;
			}
			templateGridContextMenuSeparator1.Visible = false;
		}
		
        private void RefreshTemplateGrid()
        {
            // Reloads the whole grid from the controller rather than patching single rows.
            Controller.LoadTemplateGrid();
        }
        
        /// <summary>
        /// Exports only the ids the controller reports as visible. Any exception is logged and
        /// shown in an error box, so it never leaves the menu click handler.
        /// </summary>
        private void ExportTemplates()
        {
            try
            {
                var exportController = new ExportController(new ExportDialogDispatcher(ParentForm));
                exportController.ExportTemplateLibrary(Controller.VisibleIds, DataProvider);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception while exporting templates.", ex);
                MessageBox.Show($"There was an error exporting the templates: {ex.Message}", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void manageColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The wrapper reads the current column settings from the live grid and, on
            // confirmation, writes them back to it.
            FlyGridWrapper wrapper = new FlyGridWrapper(_templateGrid);
            List<ColumnSettings> currentSettings = wrapper.GetColumnSettings();
            List<ColumnSettings> nonNameColumns = currentSettings;
            // Do not allow changes to the NAME column
            nonNameColumns.Remove(nonNameColumns.FirstOrDefault(c => string.Equals(c.Name, "Name", StringComparison.OrdinalIgnoreCase)));
            ManageColumnsViewModel model = new ManageColumnsViewModel(nonNameColumns);
            ManageColumnsDialog dialog = new ManageColumnsDialog(model);
            bool? result = dialog.ShowFromWinForms(this);
            // Columns are updated only on an explicit true; cancel (false) or a null result leaves
            // the grid unchanged.
            if (result == true)
            {
                wrapper.RestoreColumnVisibilityForGrid(model.ColumnSettings);
            }
        }
        

        #region NonSignificantCode
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The context menus are created with this container, so disposing it also disposes
            // them.
            if( disposing && components != null)
            {
                components.Dispose();    
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.templatePanel = new System.Windows.Forms.TableLayoutPanel();
			this.templateButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.templateNewButton = new ContentManager.UI.Controls.BlueMenuButton();
			this.templateNewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.templateNewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.templateAddCategoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.templateOptionsButton = new ContentManager.UI.Controls.BlueMenuButton();
			this.templateOptionsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.templateImportLibraryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.templateExportLibraryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.manageColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._templateGrid = new ContentManager.UI.TreeGrid.TreeGrid();
			this._templatesNameColumn = new NineRays.Windows.Forms.Grids.TreeViewColumn();
			this._templatesDescriptionColumn = new NineRays.Windows.Forms.Grids.Column();
			this._templatesRecurrenceColumn = new NineRays.Windows.Forms.Grids.Column();
			this._templatesBackgroundColumn = new NineRays.Windows.Forms.Grids.Column();
			this._templatesWidthColumn = new NineRays.Windows.Forms.Grids.Column();
			this._templatesHeightColumn = new NineRays.Windows.Forms.Grids.Column();
			this.templateGridHeaderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.templateGridHeaderContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
			this.addTemplateContextItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addTemplateCategoryContextItem = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.templateGridContextMenuEditProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuDuplicateInCategory = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuExport = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.templateGridContextMenuAddRegion = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuAddToCategory = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuAddSubCategory = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuRemoveFromCategory = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuCondition = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuVariables = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridContextMenuHistory = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridRegionContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.templateGridRegionContextMenuEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridRegionContextMenuVariables = new System.Windows.Forms.ToolStripMenuItem();
			this.templateGridRegionContextMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.templatePanel.SuspendLayout();
			this.templateButtonPanel.SuspendLayout();
			this.templateNewContextMenu.SuspendLayout();
			this.templateOptionsContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._templateGrid)).BeginInit();
			this.templateGridHeaderContextMenu.SuspendLayout();
			this.templateGridContextMenu.SuspendLayout();
			this.templateGridRegionContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// templatePanel
			// 
			this.templatePanel.BackColor = System.Drawing.Color.White;
			this.templatePanel.ColumnCount = 1;
			this.templatePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.templatePanel.Controls.Add(this.templateButtonPanel, 0, 0);
			this.templatePanel.Controls.Add(this._templateGrid, 0, 1);
			this.templatePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.templatePanel.Location = new System.Drawing.Point(0, 0);
			this.templatePanel.Margin = new System.Windows.Forms.Padding(0);
			this.templatePanel.Name = "templatePanel";
			this.templatePanel.RowCount = 2;
			this.templatePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.templatePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.templatePanel.Size = new System.Drawing.Size(512, 230);
			this.templatePanel.TabIndex = 12;
			// 
			// templateButtonPanel
			// 
			this.templateButtonPanel.AutoSize = true;
			this.templateButtonPanel.Controls.Add(this.templateNewButton);
			this.templateButtonPanel.Controls.Add(this.templateOptionsButton);
			this.templateButtonPanel.Location = new System.Drawing.Point(0, 5);
			this.templateButtonPanel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
			this.templateButtonPanel.Name = "templateButtonPanel";
			this.templateButtonPanel.Size = new System.Drawing.Size(144, 31);
			this.templateButtonPanel.TabIndex = 0;
			// 
			// templateNewButton
			// 
			this.templateNewButton.ContextMenuStrip = this.templateNewContextMenu;
			this.templateNewButton.Location = new System.Drawing.Point(10, 0);
			this.templateNewButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
			this.templateNewButton.Name = "templateNewButton";
			this.templateNewButton.Size = new System.Drawing.Size(53, 31);
			this.templateNewButton.TabIndex = 0;
			this.templateNewButton.Text = "New";
			// 
			// templateNewContextMenu
			// 
			this.templateNewContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.templateNewMenuItem,
            this.templateAddCategoryMenuItem});
			this.templateNewContextMenu.Name = "templateNewContextMenu";
			this.templateNewContextMenu.Size = new System.Drawing.Size(132, 48);
			// 
			// templateNewMenuItem
			// 
			this.templateNewMenuItem.Name = "templateNewMenuItem";
			this.templateNewMenuItem.Size = new System.Drawing.Size(131, 22);
			this.templateNewMenuItem.Text = "&Template...";
			this.templateNewMenuItem.Click += new System.EventHandler(this.TemplateNewMenuItem_Click);
			// 
			// templateAddCategoryMenuItem
			// 
			this.templateAddCategoryMenuItem.Name = "templateAddCategoryMenuItem";
			this.templateAddCategoryMenuItem.Size = new System.Drawing.Size(131, 22);
			this.templateAddCategoryMenuItem.Text = "&Category...";
			this.templateAddCategoryMenuItem.Click += new System.EventHandler(this.AddTemplateCategoryContextItem_Click);
			// 
			// templateOptionsButton
			// 
			this.templateOptionsButton.ContextMenuStrip = this.templateOptionsContextMenu;
			this.templateOptionsButton.Location = new System.Drawing.Point(73, 0);
			this.templateOptionsButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
			this.templateOptionsButton.Name = "templateOptionsButton";
			this.templateOptionsButton.Size = new System.Drawing.Size(71, 31);
			this.templateOptionsButton.TabIndex = 1;
			this.templateOptionsButton.Text = "Options";
			// 
			// templateOptionsContextMenu
			// 
			this.templateOptionsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.templateImportLibraryMenuItem,
            this.templateExportLibraryMenuItem,
            this.manageColumnsToolStripMenuItem});
			this.templateOptionsContextMenu.Name = "templateOptionsContextMenu";
			this.templateOptionsContextMenu.Size = new System.Drawing.Size(181, 92);
			// 
			// templateImportLibraryMenuItem
			// 
			this.templateImportLibraryMenuItem.Name = "templateImportLibraryMenuItem";
			this.templateImportLibraryMenuItem.Size = new System.Drawing.Size(180, 22);
			this.templateImportLibraryMenuItem.Text = "&Import Library...";
			this.templateImportLibraryMenuItem.Click += new System.EventHandler(this.TemplateImportLibraryMenuItem_Click);
			// 
			// templateExportLibraryMenuItem
			// 
			this.templateExportLibraryMenuItem.Name = "templateExportLibraryMenuItem";
			this.templateExportLibraryMenuItem.Size = new System.Drawing.Size(180, 22);
			this.templateExportLibraryMenuItem.Text = "&Export Library...";
			this.templateExportLibraryMenuItem.Click += new System.EventHandler(this.TemplateExportLibraryMenuItem_Click);
			// 
			// manageColumnsToolStripMenuItem
			// 
			this.manageColumnsToolStripMenuItem.Name = "manageColumnsToolStripMenuItem";
			this.manageColumnsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
			this.manageColumnsToolStripMenuItem.Text = "Manage Columns...";
			this.manageColumnsToolStripMenuItem.Click += new System.EventHandler(this.manageColumnsToolStripMenuItem_Click);
			// 
			// _templateGrid
			// 
			this._templateGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._templateGrid.Columns.HeadersHeight = 30;
			this._templateGrid.Columns.Items.AddRange(new NineRays.Windows.Forms.Grids.Column[] {
            this._templatesNameColumn,
            this._templatesDescriptionColumn,
            this._templatesRecurrenceColumn,
            this._templatesBackgroundColumn,
            this._templatesWidthColumn,
            this._templatesHeightColumn});
			this._templateGrid.Columns.Options = ((NineRays.Windows.Forms.Grids.ColumnsOptions)((((((((((NineRays.Windows.Forms.Grids.ColumnsOptions.AutoWidthFit | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowHeaders) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.ToolTip) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.Sizable) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.Movable) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.Customizable) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.Hideable) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.Sorting) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.AutoSortOnInsert) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.MenuPositioning)));
			this._templateGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this._templateGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
			this._templateGrid.Location = new System.Drawing.Point(0, 41);
			this._templateGrid.Margin = new System.Windows.Forms.Padding(0);
			this._templateGrid.Name = "_templateGrid";
			this._templateGrid.Opacity = 1;
			this._templateGrid.Options = ((NineRays.Windows.Forms.Grids.GridOptions)(((((((((((NineRays.Windows.Forms.Grids.GridOptions.Gridlines | NineRays.Windows.Forms.Grids.GridOptions.Emphasized) 
            | NineRays.Windows.Forms.Grids.GridOptions.FullRowSelect) 
            | NineRays.Windows.Forms.Grids.GridOptions.AutoSortOnInsert) 
            | NineRays.Windows.Forms.Grids.GridOptions.CustomColumns) 
            | NineRays.Windows.Forms.Grids.GridOptions.NamespacesSupport) 
            | NineRays.Windows.Forms.Grids.GridOptions.DynamicTooltip) 
            | NineRays.Windows.Forms.Grids.GridOptions.RememberHideState) 
            | NineRays.Windows.Forms.Grids.GridOptions.ClickSelect) 
            | NineRays.Windows.Forms.Grids.GridOptions.ExpandOnClick) 
            | NineRays.Windows.Forms.Grids.GridOptions.NonParentsSelectable)));
			this._templateGrid.Rows.DefaultRowHeight = 30;
			this._templateGrid.Rows.Options = 0;
			this._templateGrid.SelectedBackColor = System.Drawing.Color.Gainsboro;
			this._templateGrid.SelectedForeColor = System.Drawing.SystemColors.ControlText;
			this._templateGrid.SelectedUnfocusedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
			this._templateGrid.SelectedUnfocusedForeColor = System.Drawing.SystemColors.ControlText;
			this._templateGrid.Size = new System.Drawing.Size(512, 189);
			this._templateGrid.TabIndex = 3;
			this._templateGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.TemplateGrid_DragDrop);
			this._templateGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.TemplateGrid_DragOver);
			this._templateGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TemplateGrid_KeyUp);
			this._templateGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TemplateGrid_MouseClick);
			this._templateGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TemplateGrid_MouseDoubleClick);
			this._templateGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TemplateGrid_MouseDown);
			// 
			// _templatesNameColumn
			// 
			this._templatesNameColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesNameColumn.Caption = "Name";
			this._templatesNameColumn.CheckBoxesReadOnly = false;
			this._templatesNameColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesNameColumn.HotTrack = true;
			this._templatesNameColumn.ImageKey = null;
			this._templatesNameColumn.ShowCheckBoxes = false;
			this._templatesNameColumn.ShowImages = true;
			this._templatesNameColumn.ShowLines = false;
			this._templatesNameColumn.ShowOutline = true;
			this._templatesNameColumn.ShowOutlineWithPrintPreview = true;
			this._templatesNameColumn.ShowRootLines = true;
			this._templatesNameColumn.Width = 39;
			// 
			// _templatesDescriptionColumn
			// 
			this._templatesDescriptionColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesDescriptionColumn.Caption = "Description";
			this._templatesDescriptionColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesDescriptionColumn.ImageKey = null;
			this._templatesDescriptionColumn.Width = 69;
			// 
			// _templatesRecurrenceColumn
			// 
			this._templatesRecurrenceColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesRecurrenceColumn.Caption = "Suggested Recurrence";
			this._templatesRecurrenceColumn.FieldName = "SuggestedRecurrence";
			this._templatesRecurrenceColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesRecurrenceColumn.ImageKey = null;
			this._templatesRecurrenceColumn.Width = 128;
			// 
			// _templatesBackgroundColumn
			// 
			this._templatesBackgroundColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesBackgroundColumn.Caption = "Background Image";
			this._templatesBackgroundColumn.FieldName = "BackgroundImage";
			this._templatesBackgroundColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesBackgroundColumn.ImageKey = null;
			this._templatesBackgroundColumn.Width = 109;
			// 
			// _templatesWidthColumn
			// 
			this._templatesWidthColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesWidthColumn.Caption = "Width";
			this._templatesWidthColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesWidthColumn.ImageKey = null;
			this._templatesWidthColumn.Width = 39;
			// 
			// _templatesHeightColumn
			// 
			this._templatesHeightColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
			this._templatesHeightColumn.Caption = "Height";
			this._templatesHeightColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AutoSize;
			this._templatesHeightColumn.ImageKey = null;
			this._templatesHeightColumn.Width = 43;
			// 
			// templateGridHeaderContextMenu
			// 
			this.templateGridHeaderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.templateGridHeaderContextMenuImport,
            this.addTemplateContextItem,
            this.addTemplateCategoryContextItem});
			this.templateGridHeaderContextMenu.Name = "templateGridHeaderContextMenu";
			this.templateGridHeaderContextMenu.Size = new System.Drawing.Size(159, 70);
			this.templateGridHeaderContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.TemplateGridHeaderContextMenu_Opening);
			// 
			// templateGridHeaderContextMenuImport
			// 
			this.templateGridHeaderContextMenuImport.Name = "templateGridHeaderContextMenuImport";
			this.templateGridHeaderContextMenuImport.Size = new System.Drawing.Size(158, 22);
			this.templateGridHeaderContextMenuImport.Text = "&Import...";
			this.templateGridHeaderContextMenuImport.Click += new System.EventHandler(this.TemplateGridHeaderContextMenuImport_Click);
			// 
			// addTemplateContextItem
			// 
			this.addTemplateContextItem.Name = "addTemplateContextItem";
			this.addTemplateContextItem.Size = new System.Drawing.Size(158, 22);
			this.addTemplateContextItem.Text = "&New Template...";
			this.addTemplateContextItem.Click += new System.EventHandler(this.AddTemplateContextItem_Click);
			// 
			// addTemplateCategoryContextItem
			// 
			this.addTemplateCategoryContextItem.Name = "addTemplateCategoryContextItem";
			this.addTemplateCategoryContextItem.Size = new System.Drawing.Size(158, 22);
			this.addTemplateCategoryContextItem.Text = "New &Category...";
			this.addTemplateCategoryContextItem.Click += new System.EventHandler(this.AddTemplateCategoryContextItem_Click);
			// 
			// templateGridContextMenu
			// 
			this.templateGridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.templateGridContextMenuEditProperties,
            this.templateGridContextMenuCopy,
            this.templateGridContextMenuDuplicateInCategory,
            this.templateGridContextMenuImport,
            this.templateGridContextMenuExport,
            this.templateGridContextMenuDelete,
            this.templateGridContextMenuSeparator1,
            this.templateGridContextMenuAddRegion,
            this.templateGridContextMenuEdit,
            this.templateGridContextMenuAddToCategory,
            this.templateGridContextMenuAddSubCategory,
            this.templateGridContextMenuRemoveFromCategory,
            this.templateGridContextMenuCondition,
            this.templateGridContextMenuVariables,
            this.templateGridContextMenuHistory});
			this.templateGridContextMenu.Name = "templateGridContextMenu";
			this.templateGridContextMenu.Size = new System.Drawing.Size(198, 318);
			this.templateGridContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.TemplateGridContextMenu_Opening);
			// 
			// templateGridContextMenuEditProperties
			// 
			this.templateGridContextMenuEditProperties.Name = "templateGridContextMenuEditProperties";
			this.templateGridContextMenuEditProperties.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuEditProperties.Text = "&Properties...";
			this.templateGridContextMenuEditProperties.Click += new System.EventHandler(this.TemplateGridContextMenuEditProperties_Click);
			// 
			// templateGridContextMenuCopy
			// 
			this.templateGridContextMenuCopy.Name = "templateGridContextMenuCopy";
			this.templateGridContextMenuCopy.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuCopy.Text = "&Copy";
			this.templateGridContextMenuCopy.Click += new System.EventHandler(this.TemplateGridContextMenuCopy_Click);
			// 
			// templateGridContextMenuDuplicateInCategory
			// 
			this.templateGridContextMenuDuplicateInCategory.Name = "templateGridContextMenuDuplicateInCategory";
			this.templateGridContextMenuDuplicateInCategory.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuDuplicateInCategory.Text = "&Duplicate in Category";
			this.templateGridContextMenuDuplicateInCategory.Click += new System.EventHandler(this.TemplateGridContextMenuDuplicateInCategory_Click);
			// 
			// templateGridContextMenuImport
			// 
			this.templateGridContextMenuImport.Name = "templateGridContextMenuImport";
			this.templateGridContextMenuImport.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuImport.Text = "&Import...";
			this.templateGridContextMenuImport.Click += new System.EventHandler(this.TemplateGridContextMenuImport_Click);
			// 
			// templateGridContextMenuExport
			// 
			this.templateGridContextMenuExport.Name = "templateGridContextMenuExport";
			this.templateGridContextMenuExport.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuExport.Text = "E&xport...";
			this.templateGridContextMenuExport.Click += new System.EventHandler(this.TemplateGridContextMenuExport_Click);
			// 
			// templateGridContextMenuDelete
			// 
			this.templateGridContextMenuDelete.Name = "templateGridContextMenuDelete";
			this.templateGridContextMenuDelete.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuDelete.Text = "&Delete";
			this.templateGridContextMenuDelete.Click += new System.EventHandler(this.TemplateGridContextMenuDelete_Click);
			// 
			// templateGridContextMenuSeparator1
			// 
			this.templateGridContextMenuSeparator1.Name = "templateGridContextMenuSeparator1";
			this.templateGridContextMenuSeparator1.Size = new System.Drawing.Size(194, 6);
			// 
			// templateGridContextMenuAddRegion
			// 
			this.templateGridContextMenuAddRegion.Name = "templateGridContextMenuAddRegion";
			this.templateGridContextMenuAddRegion.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuAddRegion.Text = "&Add New Region...";
			this.templateGridContextMenuAddRegion.Click += new System.EventHandler(this.TemplateGridContextMenuAddRegion_Click);
			// 
			// templateGridContextMenuEdit
			// 
			this.templateGridContextMenuEdit.Name = "templateGridContextMenuEdit";
			this.templateGridContextMenuEdit.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuEdit.Text = "&Edit...";
			this.templateGridContextMenuEdit.Click += new System.EventHandler(this.TemplateGridContextMenuEdit_Click);
			// 
			// templateGridContextMenuAddToCategory
			// 
			this.templateGridContextMenuAddToCategory.Name = "templateGridContextMenuAddToCategory";
			this.templateGridContextMenuAddToCategory.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuAddToCategory.Text = "&New Content";
			this.templateGridContextMenuAddToCategory.Click += new System.EventHandler(this.TemplateGridContextMenuAddToCategory_Click);
			// 
			// templateGridContextMenuAddSubCategory
			// 
			this.templateGridContextMenuAddSubCategory.Name = "templateGridContextMenuAddSubCategory";
			this.templateGridContextMenuAddSubCategory.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuAddSubCategory.Text = "New &Category";
			this.templateGridContextMenuAddSubCategory.Click += new System.EventHandler(this.TemplateGridContextMenuAddSubCategory_Click);
			// 
			// templateGridContextMenuRemoveFromCategory
			// 
			this.templateGridContextMenuRemoveFromCategory.Name = "templateGridContextMenuRemoveFromCategory";
			this.templateGridContextMenuRemoveFromCategory.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuRemoveFromCategory.Text = "&Remove from Category";
			this.templateGridContextMenuRemoveFromCategory.Click += new System.EventHandler(this.TemplateGridContextMenuRemoveFromCategory_Click);
			// 
			// templateGridContextMenuCondition
			// 
			this.templateGridContextMenuCondition.Name = "templateGridContextMenuCondition";
			this.templateGridContextMenuCondition.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuCondition.Text = "Co&nditions";
			this.templateGridContextMenuCondition.Click += new System.EventHandler(this.TemplateGridContextMenuCondition_Click);
			// 
			// templateGridContextMenuVariables
			// 
			this.templateGridContextMenuVariables.Name = "templateGridContextMenuVariables";
			this.templateGridContextMenuVariables.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuVariables.Text = "&Variables";
			this.templateGridContextMenuVariables.Click += new System.EventHandler(this.TemplateGridContextMenuVariables_Click);
			// 
			// templateGridContextMenuHistory
			// 
			this.templateGridContextMenuHistory.Name = "templateGridContextMenuHistory";
			this.templateGridContextMenuHistory.Size = new System.Drawing.Size(197, 22);
			this.templateGridContextMenuHistory.Text = "&History";
			this.templateGridContextMenuHistory.Click += new System.EventHandler(this.TemplateGridContextMenuHistory_Click);
			// 
			// templateGridRegionContextMenu
			// 
			this.templateGridRegionContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.templateGridRegionContextMenuEdit,
            this.templateGridRegionContextMenuVariables,
            this.templateGridRegionContextMenuDelete});
			this.templateGridRegionContextMenu.Name = "templateGridRegionContextMenu";
			this.templateGridRegionContextMenu.Size = new System.Drawing.Size(121, 70);
			this.templateGridRegionContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.TemplateGridRegionContextMenu_Opening);
			// 
			// templateGridRegionContextMenuEdit
			// 
			this.templateGridRegionContextMenuEdit.Name = "templateGridRegionContextMenuEdit";
			this.templateGridRegionContextMenuEdit.Size = new System.Drawing.Size(120, 22);
			this.templateGridRegionContextMenuEdit.Text = "&Edit...";
			this.templateGridRegionContextMenuEdit.Click += new System.EventHandler(this.TemplateGridRegionContextMenuEdit_Click);
			// 
			// templateGridRegionContextMenuVariables
			// 
			this.templateGridRegionContextMenuVariables.Name = "templateGridRegionContextMenuVariables";
			this.templateGridRegionContextMenuVariables.Size = new System.Drawing.Size(120, 22);
			this.templateGridRegionContextMenuVariables.Text = "&Variables";
			this.templateGridRegionContextMenuVariables.Click += new System.EventHandler(this.TemplateGridRegionContextMenuVariables_Click);
			// 
			// templateGridRegionContextMenuDelete
			// 
			this.templateGridRegionContextMenuDelete.Name = "templateGridRegionContextMenuDelete";
			this.templateGridRegionContextMenuDelete.Size = new System.Drawing.Size(120, 22);
			this.templateGridRegionContextMenuDelete.Text = "&Delete";
			this.templateGridRegionContextMenuDelete.Click += new System.EventHandler(this.TemplateGridRegionContextMenuDelete_Click);
			// 
			// TemplateGridControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.templatePanel);
			this.Name = "TemplateGridControl";
			this.Size = new System.Drawing.Size(512, 230);
			this.templatePanel.ResumeLayout(false);
			this.templatePanel.PerformLayout();
			this.templateButtonPanel.ResumeLayout(false);
			this.templateButtonPanel.PerformLayout();
			this.templateNewContextMenu.ResumeLayout(false);
			this.templateOptionsContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._templateGrid)).EndInit();
			this.templateGridHeaderContextMenu.ResumeLayout(false);
			this.templateGridContextMenu.ResumeLayout(false);
			this.templateGridRegionContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The grid built in InitializeComponent, exposed through TemplateGrid and wrapped by
        /// FlyGridWrapper for the controller and the column dialog.
        /// </summary>
        private ContentManager.UI.TreeGrid.TreeGrid _templateGrid;
        private NineRays.Windows.Forms.Grids.Column _templatesDescriptionColumn;
        private NineRays.Windows.Forms.Grids.Column _templatesRecurrenceColumn;
        private NineRays.Windows.Forms.Grids.Column _templatesBackgroundColumn;
        private NineRays.Windows.Forms.Grids.Column _templatesWidthColumn;
        private NineRays.Windows.Forms.Grids.Column _templatesHeightColumn;
        private NineRays.Windows.Forms.Grids.TreeViewColumn _templatesNameColumn;
        private System.Windows.Forms.TableLayoutPanel templatePanel;
        private System.Windows.Forms.FlowLayoutPanel templateButtonPanel;
        private ContentManager.UI.Controls.BlueMenuButton templateNewButton;
        private System.Windows.Forms.ContextMenuStrip templateNewContextMenu;
        private System.Windows.Forms.ToolStripMenuItem templateNewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem templateAddCategoryMenuItem;
        private ContentManager.UI.Controls.BlueMenuButton templateOptionsButton;
        private System.Windows.Forms.ContextMenuStrip templateGridHeaderContextMenu;
        private System.Windows.Forms.ToolStripMenuItem templateGridHeaderContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem addTemplateContextItem;
        private System.Windows.Forms.ToolStripMenuItem addTemplateCategoryContextItem;
        private System.Windows.Forms.ContextMenuStrip templateOptionsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem templateImportLibraryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem templateExportLibraryMenuItem;
        /// <summary>
        /// Besides the menu items, its Tag holds the right-clicked template or category that
        /// SelectedTemplateOrCategory returns.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip templateGridContextMenu;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuAddRegion;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuEdit;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuEditProperties;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuCopy;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuDuplicateInCategory;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuAddToCategory;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuAddSubCategory;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuRemoveFromCategory;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuExport;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuCondition;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuVariables;
        /// <summary>
        /// Not a ToolStripMenuItem, so the hide-all loop skips it and the populate methods set its
        /// visibility explicitly.
        /// </summary>
        private System.Windows.Forms.ToolStripSeparator templateGridContextMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuDelete;
        private System.Windows.Forms.ToolStripMenuItem templateGridContextMenuHistory;
        /// <summary>
        /// Its Tag holds the right-clicked region. Each region handler reads it back with a type
        /// check and does nothing if it is not a region.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip templateGridRegionContextMenu;
        private System.Windows.Forms.ToolStripMenuItem templateGridRegionContextMenuEdit;
        private System.Windows.Forms.ToolStripMenuItem templateGridRegionContextMenuVariables;
        private System.Windows.Forms.ToolStripMenuItem templateGridRegionContextMenuDelete;
        private System.Windows.Forms.ToolStripMenuItem manageColumnsToolStripMenuItem;
        #endregion
    }
}
