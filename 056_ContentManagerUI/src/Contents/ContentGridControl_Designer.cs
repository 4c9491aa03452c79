/*
 * Builds the control's layout and menus. A two-row table holds an auto-sized button row (New and
 * Options) above the tree grid, which fills the rest. The context menus, grid columns and event
 * wiring are defined here. Cleanup unhooks the grid's mouse, key and drag handlers wired here. The
 * New menu and both New Content drop-downs are empty here and get their items from Initialize at
 * runtime.
 */
namespace ContentManager.UI.Contents
{
    partial class ContentGridControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Menus created with this components container are disposed along with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The Suspend/BeginInit calls at the start and the matching Resume/EndInit calls at the
        /// end keep layout from running while properties are set one by one.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contentPanel = new System.Windows.Forms.TableLayoutPanel();
            this.contentButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.contentNewButton = new ContentManager.UI.Controls.BlueMenuButton();
            this.contentNewContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contentOptionsButton = new ContentManager.UI.Controls.BlueMenuButton();
            this.contentOptionsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contentImportLibraryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentExportLibraryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._contentGrid = new ContentManager.UI.TreeGrid.TreeGrid();
            this._contentNameColumn = new NineRays.Windows.Forms.Grids.TreeViewColumn();
            this._contentAlternateColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentGridDeploymentBehaviorColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentDescriptionColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentDurationColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentFallbackColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentMediaTypeColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentLocationColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentRecurrenceColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentStatusColumn = new NineRays.Windows.Forms.Grids.Column();
            this._contentCreationDateColumn = new NineRays.Windows.Forms.Grids.Column();
            this.contentGridHeaderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contentGridHeaderContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridHeaderContextMenuAddContent = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridHeaderContextMenuAddCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contentGridContextMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemViewProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemDuplicate = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemDuplicateInCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemImport = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemPreview = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemUpload = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.contentGridContextMenuItemEditLayout = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemEditWayfinding = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemWorkflow = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemRequestApproval = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemSelfApprove = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemApproveReject = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemCancelApprovalRequest = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemRevertToApproved = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemWorkflowHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemAddToCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemAddSubCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemRemoveFromCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemCondition = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemVariables = new System.Windows.Forms.ToolStripMenuItem();
            this.contentGridContextMenuItemHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.contentPanel.SuspendLayout();
            this.contentButtonPanel.SuspendLayout();
            this.contentOptionsContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._contentGrid)).BeginInit();
            this.contentGridHeaderContextMenu.SuspendLayout();
            this.contentGridContextMenuItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = System.Drawing.Color.White;
            this.contentPanel.ColumnCount = 1;
            this.contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.contentPanel.Controls.Add(this.contentButtonPanel, 0, 0);
            this.contentPanel.Controls.Add(this._contentGrid, 0, 1);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Margin = new System.Windows.Forms.Padding(0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.RowCount = 2;
            this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.contentPanel.Size = new System.Drawing.Size(512, 230);
            this.contentPanel.TabIndex = 11;
            // 
            // contentButtonPanel
            // 
            this.contentButtonPanel.AutoSize = true;
            this.contentButtonPanel.Controls.Add(this.contentNewButton);
            this.contentButtonPanel.Controls.Add(this.contentOptionsButton);
            this.contentButtonPanel.Location = new System.Drawing.Point(0, 5);
            this.contentButtonPanel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.contentButtonPanel.Name = "contentButtonPanel";
            this.contentButtonPanel.Size = new System.Drawing.Size(144, 31);
            this.contentButtonPanel.TabIndex = 0;
            // 
            // contentNewButton
            // 
            this.contentNewButton.ContextMenuStrip = this.contentNewContextMenu;
            this.contentNewButton.Location = new System.Drawing.Point(10, 0);
            this.contentNewButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.contentNewButton.Name = "contentNewButton";
            this.contentNewButton.Size = new System.Drawing.Size(53, 31);
            this.contentNewButton.TabIndex = 0;
            this.contentNewButton.Text = "New";
            // 
            // contentNewContextMenu
            // 
            this.contentNewContextMenu.Name = "contentNewContextMenu";
            this.contentNewContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // contentOptionsButton
            // 
            this.contentOptionsButton.ContextMenuStrip = this.contentOptionsContextMenu;
            this.contentOptionsButton.Location = new System.Drawing.Point(73, 0);
            this.contentOptionsButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.contentOptionsButton.Name = "contentOptionsButton";
            this.contentOptionsButton.Size = new System.Drawing.Size(71, 31);
            this.contentOptionsButton.TabIndex = 1;
            this.contentOptionsButton.Text = "Options";
            // 
            // contentOptionsContextMenu
            // 
            this.contentOptionsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentImportLibraryMenuItem,
            this.contentExportLibraryMenuItem,
            this.manageColumnsToolStripMenuItem});
            this.contentOptionsContextMenu.Name = "contentOptionsContextMenu";
            this.contentOptionsContextMenu.Size = new System.Drawing.Size(181, 92);
            // 
            // contentImportLibraryMenuItem
            // 
            this.contentImportLibraryMenuItem.Name = "contentImportLibraryMenuItem";
            this.contentImportLibraryMenuItem.Size = new System.Drawing.Size(180, 22);
            this.contentImportLibraryMenuItem.Text = "&Import Library...";
            this.contentImportLibraryMenuItem.Click += new System.EventHandler(this.ContentImportLibraryMenuItem_Click);
            // 
            // contentExportLibraryMenuItem
            // 
            this.contentExportLibraryMenuItem.Name = "contentExportLibraryMenuItem";
            this.contentExportLibraryMenuItem.Size = new System.Drawing.Size(180, 22);
            this.contentExportLibraryMenuItem.Text = "&Export Library...";
            this.contentExportLibraryMenuItem.Click += new System.EventHandler(this.ContentExportLibraryMenuItem_Click);
            // 
            // manageColumnsToolStripMenuItem
            // 
            this.manageColumnsToolStripMenuItem.Name = "manageColumnsToolStripMenuItem";
            this.manageColumnsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.manageColumnsToolStripMenuItem.Text = "Manage Columns...";
            this.manageColumnsToolStripMenuItem.Click += new System.EventHandler(this.ContentOptionsManageColumnsMenuItem_Click);
            // 
            // _contentGrid
            // 
            this._contentGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._contentGrid.Columns.HeadersHeight = 30;
            this._contentGrid.Columns.Items.AddRange(new NineRays.Windows.Forms.Grids.Column[] {
            this._contentNameColumn,
            this._contentAlternateColumn,
            this._contentGridDeploymentBehaviorColumn,
            this._contentDescriptionColumn,
            this._contentDurationColumn,
            this._contentFallbackColumn,
            this._contentMediaTypeColumn,
            this._contentLocationColumn,
            this._contentRecurrenceColumn,
            this._contentStatusColumn,
            this._contentCreationDateColumn});
            this._contentGrid.Columns.Options = ((NineRays.Windows.Forms.Grids.ColumnsOptions)((((((((((NineRays.Windows.Forms.Grids.ColumnsOptions.AllowDropListAssign | NineRays.Windows.Forms.Grids.ColumnsOptions.WidthsFromCells) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CanSelectorsAutoResize) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CanMove) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.KeepColumnsWidthsSumEqualToGridWidth) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CellMergingByEditModeForce) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CanResize) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.ResizeToFit) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CanSort) 
            | NineRays.Windows.Forms.Grids.ColumnsOptions.CanHide)));
            this._contentGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._contentGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._contentGrid.Location = new System.Drawing.Point(0, 41);
            this._contentGrid.Margin = new System.Windows.Forms.Padding(0);
            this._contentGrid.Name = "_contentGrid";
            this._contentGrid.Opacity = 1D;
            this._contentGrid.Options = ((NineRays.Windows.Forms.Grids.GridOptions)(4447));
            this._contentGrid.Rows.DefaultRowHeight = 30;
            this._contentGrid.SelectedBackColor = System.Drawing.Color.Gainsboro;
            this._contentGrid.SelectedForeColor = System.Drawing.SystemColors.ControlText;
            this._contentGrid.SelectedUnfocusedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._contentGrid.SelectedUnfocusedForeColor = System.Drawing.SystemColors.ControlText;
            this._contentGrid.Size = new System.Drawing.Size(512, 189);
            this._contentGrid.TabIndex = 3;
            this._contentGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.ContentGrid_DragDrop);
            this._contentGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.ContentGrid_DragOver);
            this._contentGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ContentGrid_KeyUp);
            this._contentGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ContentGrid_MouseClick);
            this._contentGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ContentGrid_MouseDoubleClick);
            this._contentGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ContentGrid_MouseDown);
            // 
            // _contentNameColumn
            // 
            this._contentNameColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentNameColumn.Caption = "Name";
            this._contentNameColumn.CheckBoxesReadOnly = false;
            this._contentNameColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentNameColumn.HotTrack = true;
            this._contentNameColumn.ImageKey = null;
            this._contentNameColumn.ShowCheckBoxes = false;
            this._contentNameColumn.ShowImages = true;
            this._contentNameColumn.ShowLines = false;
            this._contentNameColumn.ShowOutline = true;
            this._contentNameColumn.ShowOutlineWithPrintPreview = true;
            this._contentNameColumn.ShowRootLines = true;
            this._contentNameColumn.Width = 39;
            // 
            // _contentAlternateColumn
            // 
            this._contentAlternateColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentAlternateColumn.Caption = "Alternate Content";
            this._contentAlternateColumn.FieldName = "AlternateContent";
            this._contentAlternateColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentAlternateColumn.ImageKey = null;
            this._contentAlternateColumn.Width = 103;
            // 
            // _contentGridDeploymentBehaviorColumn
            // 
            this._contentGridDeploymentBehaviorColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentGridDeploymentBehaviorColumn.Caption = "Deployment Behavior";
            this._contentGridDeploymentBehaviorColumn.FieldName = "DeploymentBehavior";
            this._contentGridDeploymentBehaviorColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentGridDeploymentBehaviorColumn.ImageKey = null;
            this._contentGridDeploymentBehaviorColumn.Width = 124;
            // 
            // _contentDescriptionColumn
            // 
            this._contentDescriptionColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentDescriptionColumn.Caption = "Description";
            this._contentDescriptionColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentDescriptionColumn.ImageKey = null;
            this._contentDescriptionColumn.Width = 69;
            // 
            // _contentDurationColumn
            // 
            this._contentDurationColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentDurationColumn.Caption = "Duration";
            this._contentDurationColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentDurationColumn.ImageKey = null;
            this._contentDurationColumn.Width = 54;
            // 
            // _contentFallbackColumn
            // 
            this._contentFallbackColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentFallbackColumn.Caption = "Fallback Content";
            this._contentFallbackColumn.FieldName = "FallbackContent";
            this._contentFallbackColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentFallbackColumn.ImageKey = null;
            this._contentFallbackColumn.Width = 97;
            // 
            // _contentMediaTypeColumn
            // 
            this._contentMediaTypeColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentMediaTypeColumn.Caption = "Media Type";
            this._contentMediaTypeColumn.FieldName = "MediaType";
            this._contentMediaTypeColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentMediaTypeColumn.ImageKey = null;
            this._contentMediaTypeColumn.Width = 70;
            // 
            // _contentLocationColumn
            // 
            this._contentLocationColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentLocationColumn.Caption = "Location";
            this._contentLocationColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentLocationColumn.ImageKey = null;
            this._contentLocationColumn.Trimming = System.Drawing.StringTrimming.EllipsisPath;
            this._contentLocationColumn.Width = 53;
            // 
            // _contentRecurrenceColumn
            // 
            this._contentRecurrenceColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentRecurrenceColumn.Caption = "Recurrence";
            this._contentRecurrenceColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentRecurrenceColumn.ImageKey = null;
            this._contentRecurrenceColumn.Width = 67;
            // 
            // _contentStatusColumn
            // 
            this._contentStatusColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentStatusColumn.Caption = "Status";
            this._contentStatusColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentStatusColumn.ImageKey = null;
            this._contentStatusColumn.Width = 40;
            // 
            // _contentCreationDateColumn
            // 
            this._contentCreationDateColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._contentCreationDateColumn.Caption = "Creation Date";
            this._contentCreationDateColumn.FieldName = "CreationTime";
            this._contentCreationDateColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Fill;
            this._contentCreationDateColumn.ImageKey = null;
            this._contentCreationDateColumn.Width = 82;
            // 
            // contentGridHeaderContextMenu
            // 
            this.contentGridHeaderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentGridHeaderContextMenuImport,
            this.contentGridHeaderContextMenuAddContent,
            this.contentGridHeaderContextMenuAddCategory});
            this.contentGridHeaderContextMenu.Name = "contentGridHeaderContextMenu";
            this.contentGridHeaderContextMenu.Size = new System.Drawing.Size(159, 70);
            // 
            // contentGridHeaderContextMenuImport
            // 
            this.contentGridHeaderContextMenuImport.Name = "contentGridHeaderContextMenuImport";
            this.contentGridHeaderContextMenuImport.Size = new System.Drawing.Size(158, 22);
            this.contentGridHeaderContextMenuImport.Text = "&Import...";
            this.contentGridHeaderContextMenuImport.Click += new System.EventHandler(this.ContentImportLibraryMenuItem_Click);
            // 
            // contentGridHeaderContextMenuAddContent
            // 
            this.contentGridHeaderContextMenuAddContent.Name = "contentGridHeaderContextMenuAddContent";
            this.contentGridHeaderContextMenuAddContent.Size = new System.Drawing.Size(158, 22);
            this.contentGridHeaderContextMenuAddContent.Text = "&New Content";
            // 
            // contentGridHeaderContextMenuAddCategory
            // 
            this.contentGridHeaderContextMenuAddCategory.Name = "contentGridHeaderContextMenuAddCategory";
            this.contentGridHeaderContextMenuAddCategory.Size = new System.Drawing.Size(158, 22);
            this.contentGridHeaderContextMenuAddCategory.Text = "New &Category...";
            this.contentGridHeaderContextMenuAddCategory.Click += new System.EventHandler(this.ContentHeaderContextMenuAddCategory_Click);
            // 
            // contentGridContextMenuItem
            // 
            this.contentGridContextMenuItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentGridContextMenuItemEdit,
            this.contentGridContextMenuItemViewProperties,
            this.contentGridContextMenuItemDuplicate,
            this.contentGridContextMenuItemDuplicateInCategory,
            this.contentGridContextMenuItemImport,
            this.contentGridContextMenuItemPreview,
            this.contentGridContextMenuItemDownload,
            this.contentGridContextMenuItemUpload,
            this.contentGridContextMenuItemDelete,
            this.contentGridContextMenuItemSeparator1,
            this.contentGridContextMenuItemEditLayout,
            this.contentGridContextMenuItemEditWayfinding,
            this.contentGridContextMenuItemView,
            this.contentGridContextMenuItemWorkflow,
            this.contentGridContextMenuItemAddToCategory,
            this.contentGridContextMenuItemAddSubCategory,
            this.contentGridContextMenuItemRemoveFromCategory,
            this.contentGridContextMenuItemCondition,
            this.contentGridContextMenuItemVariables,
            this.contentGridContextMenuItemHistory});
            this.contentGridContextMenuItem.Name = "contentGridContextMenuItem";
            this.contentGridContextMenuItem.Size = new System.Drawing.Size(198, 428);
            this.contentGridContextMenuItem.Opening += new System.ComponentModel.CancelEventHandler(this.ContentGridContextMenuItem_Opening);
            // 
            // contentGridContextMenuItemEdit
            // 
            this.contentGridContextMenuItemEdit.Name = "contentGridContextMenuItemEdit";
            this.contentGridContextMenuItemEdit.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemEdit.Text = "&Edit...";
            this.contentGridContextMenuItemEdit.Click += new System.EventHandler(this.ContentGridContextMenuItemEdit_Click);
            // 
            // contentGridContextMenuItemViewProperties
            // 
            this.contentGridContextMenuItemViewProperties.Name = "contentGridContextMenuItemViewProperties";
            this.contentGridContextMenuItemViewProperties.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemViewProperties.Text = "View Proper&ties";
            this.contentGridContextMenuItemViewProperties.Click += new System.EventHandler(this.ContentGridContextMenuItemViewProperties_Click);
            // 
            // contentGridContextMenuItemDuplicate
            // 
            this.contentGridContextMenuItemDuplicate.Name = "contentGridContextMenuItemDuplicate";
            this.contentGridContextMenuItemDuplicate.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemDuplicate.Text = "&Duplicate";
            this.contentGridContextMenuItemDuplicate.Click += new System.EventHandler(this.ContentGridContextMenuItemDuplicate_Click);
            // 
            // contentGridContextMenuItemDuplicateInCategory
            // 
            this.contentGridContextMenuItemDuplicateInCategory.Name = "contentGridContextMenuItemDuplicateInCategory";
            this.contentGridContextMenuItemDuplicateInCategory.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemDuplicateInCategory.Text = "&Duplicate in Category";
            this.contentGridContextMenuItemDuplicateInCategory.Click += new System.EventHandler(this.ContentGridContextMenuItemDuplicateInCategory_Click);
            // 
            // contentGridContextMenuItemImport
            // 
            this.contentGridContextMenuItemImport.Name = "contentGridContextMenuItemImport";
            this.contentGridContextMenuItemImport.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemImport.Text = "&Import...";
            this.contentGridContextMenuItemImport.Click += new System.EventHandler(this.ContentGridContextMenuImport_Click);
            // 
            // contentGridContextMenuItemPreview
            // 
            this.contentGridContextMenuItemPreview.Name = "contentGridContextMenuItemPreview";
            this.contentGridContextMenuItemPreview.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemPreview.Text = "&Preview";
            this.contentGridContextMenuItemPreview.Click += new System.EventHandler(this.ContentGridContextMenuItemPreview_Click);
            // 
            // contentGridContextMenuItemDownload
            // 
            this.contentGridContextMenuItemDownload.Name = "contentGridContextMenuItemDownload";
            this.contentGridContextMenuItemDownload.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemDownload.Text = "Down&load";
            this.contentGridContextMenuItemDownload.Click += new System.EventHandler(this.ContentGridContextMenuItemDownload_Click);
            // 
            // contentGridContextMenuItemUpload
            // 
            this.contentGridContextMenuItemUpload.Name = "contentGridContextMenuItemUpload";
            this.contentGridContextMenuItemUpload.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemUpload.Text = "Upload &Files...";
            this.contentGridContextMenuItemUpload.Click += new System.EventHandler(this.ContentGridContextMenuItemUpload_Click);
            // 
            // contentGridContextMenuItemDelete
            // 
            this.contentGridContextMenuItemDelete.Name = "contentGridContextMenuItemDelete";
            this.contentGridContextMenuItemDelete.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemDelete.Text = "De&lete";
            this.contentGridContextMenuItemDelete.Click += new System.EventHandler(this.ContentGridContextMenuItemDelete_Click);
            // 
            // contentGridContextMenuItemSeparator1
            // 
            this.contentGridContextMenuItemSeparator1.Name = "contentGridContextMenuItemSeparator1";
            this.contentGridContextMenuItemSeparator1.Size = new System.Drawing.Size(194, 6);
            // 
            // contentGridContextMenuItemEditLayout
            // 
            this.contentGridContextMenuItemEditLayout.Name = "contentGridContextMenuItemEditLayout";
            this.contentGridContextMenuItemEditLayout.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemEditLayout.Text = "Edit &Layout...";
            this.contentGridContextMenuItemEditLayout.Click += new System.EventHandler(this.ContentGridContextMenuItemEditLayout_Click);
            // 
            // contentGridContextMenuItemEditWayfinding
            // 
            this.contentGridContextMenuItemEditWayfinding.Name = "contentGridContextMenuItemEditWayfinding";
            this.contentGridContextMenuItemEditWayfinding.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemEditWayfinding.Text = "Edit &Wayfinding...";
            this.contentGridContextMenuItemEditWayfinding.Click += new System.EventHandler(this.ContentGridContextMenuItemEditWayfinding_Click);
            // 
            // contentGridContextMenuItemView
            // 
            this.contentGridContextMenuItemView.Name = "contentGridContextMenuItemView";
            this.contentGridContextMenuItemView.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemView.Text = "&View";
            this.contentGridContextMenuItemView.Click += new System.EventHandler(this.ContentGridContextMenuItemView_Click);
            // 
            // contentGridContextMenuItemWorkflow
            // 
            this.contentGridContextMenuItemWorkflow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentGridContextMenuItemRequestApproval,
            this.contentGridContextMenuItemSelfApprove,
            this.contentGridContextMenuItemApproveReject,
            this.contentGridContextMenuItemCancelApprovalRequest,
            this.contentGridContextMenuItemRevertToApproved,
            this.contentGridContextMenuItemWorkflowHistory});
            this.contentGridContextMenuItemWorkflow.Name = "contentGridContextMenuItemWorkflow";
            this.contentGridContextMenuItemWorkflow.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemWorkflow.Text = "&Workflow";
            // 
            // contentGridContextMenuItemRequestApproval
            // 
            this.contentGridContextMenuItemRequestApproval.Name = "contentGridContextMenuItemRequestApproval";
            this.contentGridContextMenuItemRequestApproval.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemRequestApproval.Text = "&Request Approval...";
            this.contentGridContextMenuItemRequestApproval.Click += new System.EventHandler(this.ContentGridContextMenuItemRequestApproval_Click);
            // 
            // contentGridContextMenuItemSelfApprove
            // 
            this.contentGridContextMenuItemSelfApprove.Name = "contentGridContextMenuItemSelfApprove";
            this.contentGridContextMenuItemSelfApprove.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemSelfApprove.Text = "&Self Approve";
            this.contentGridContextMenuItemSelfApprove.Click += new System.EventHandler(this.ContentGridContextMenuItemSelfApprove_Click);
            // 
            // contentGridContextMenuItemApproveReject
            // 
            this.contentGridContextMenuItemApproveReject.Name = "contentGridContextMenuItemApproveReject";
            this.contentGridContextMenuItemApproveReject.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemApproveReject.Text = "&Approve/Reject...";
            this.contentGridContextMenuItemApproveReject.Click += new System.EventHandler(this.ContentGridContextMenuItemApproveReject_Click);
            // 
            // contentGridContextMenuItemCancelApprovalRequest
            // 
            this.contentGridContextMenuItemCancelApprovalRequest.Name = "contentGridContextMenuItemCancelApprovalRequest";
            this.contentGridContextMenuItemCancelApprovalRequest.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemCancelApprovalRequest.Text = "&Cancel Approval Request...";
            this.contentGridContextMenuItemCancelApprovalRequest.Click += new System.EventHandler(this.ContentGridContextMenuItemCancelApprovalRequest_Click);
            // 
            // contentGridContextMenuItemRevertToApproved
            // 
            this.contentGridContextMenuItemRevertToApproved.Name = "contentGridContextMenuItemRevertToApproved";
            this.contentGridContextMenuItemRevertToApproved.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemRevertToApproved.Text = "Re&vert to Approved";
            this.contentGridContextMenuItemRevertToApproved.Click += new System.EventHandler(this.ContentGridContextMenuItemRevertToApproved_Click);
            // 
            // contentGridContextMenuItemWorkflowHistory
            // 
            this.contentGridContextMenuItemWorkflowHistory.Name = "contentGridContextMenuItemWorkflowHistory";
            this.contentGridContextMenuItemWorkflowHistory.Size = new System.Drawing.Size(215, 22);
            this.contentGridContextMenuItemWorkflowHistory.Text = "&Workflow History";
            this.contentGridContextMenuItemWorkflowHistory.Click += new System.EventHandler(this.ContentGridContextMenuItemWorkflowHistory_Click);
            // 
            // contentGridContextMenuItemAddToCategory
            // 
            this.contentGridContextMenuItemAddToCategory.Name = "contentGridContextMenuItemAddToCategory";
            this.contentGridContextMenuItemAddToCategory.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemAddToCategory.Text = "&New Content";
            // 
            // contentGridContextMenuItemAddSubCategory
            // 
            this.contentGridContextMenuItemAddSubCategory.Name = "contentGridContextMenuItemAddSubCategory";
            this.contentGridContextMenuItemAddSubCategory.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemAddSubCategory.Text = "New &Category";
            this.contentGridContextMenuItemAddSubCategory.Click += new System.EventHandler(this.ContentGridContextMenuItemAddSubCategory_Click);
            // 
            // contentGridContextMenuItemRemoveFromCategory
            // 
            this.contentGridContextMenuItemRemoveFromCategory.Name = "contentGridContextMenuItemRemoveFromCategory";
            this.contentGridContextMenuItemRemoveFromCategory.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemRemoveFromCategory.Text = "&Remove from Category";
            this.contentGridContextMenuItemRemoveFromCategory.Click += new System.EventHandler(this.ContentGridContextMenuItemRemoveFromCategory_Click);
            // 
            // contentGridContextMenuItemCondition
            // 
            this.contentGridContextMenuItemCondition.Name = "contentGridContextMenuItemCondition";
            this.contentGridContextMenuItemCondition.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemCondition.Text = "Co&nditions";
            this.contentGridContextMenuItemCondition.Click += new System.EventHandler(this.ContentGridContextMenuItemCondition_Click);
            // 
            // contentGridContextMenuItemVariables
            // 
            this.contentGridContextMenuItemVariables.Name = "contentGridContextMenuItemVariables";
            this.contentGridContextMenuItemVariables.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemVariables.Text = "&Variables";
            this.contentGridContextMenuItemVariables.Click += new System.EventHandler(this.ContentGridContextMenuItemVariables_Click);
            // 
            // contentGridContextMenuItemHistory
            // 
            this.contentGridContextMenuItemHistory.Name = "contentGridContextMenuItemHistory";
            this.contentGridContextMenuItemHistory.Size = new System.Drawing.Size(197, 22);
            this.contentGridContextMenuItemHistory.Text = "&History";
            this.contentGridContextMenuItemHistory.Click += new System.EventHandler(this.ContentGridContextMenuItemHistory_Click);
            // 
            // ContentGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contentPanel);
            this.Name = "ContentGridControl";
            this.Size = new System.Drawing.Size(512, 230);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.contentButtonPanel.ResumeLayout(false);
            this.contentButtonPanel.PerformLayout();
            this.contentOptionsContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._contentGrid)).EndInit();
            this.contentGridHeaderContextMenu.ResumeLayout(false);
            this.contentGridContextMenuItem.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel contentPanel;
        private System.Windows.Forms.ContextMenuStrip contentGridHeaderContextMenu;
        private System.Windows.Forms.ToolStripMenuItem contentGridHeaderContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem contentGridHeaderContextMenuAddContent;
        private System.Windows.Forms.ToolStripMenuItem contentGridHeaderContextMenuAddCategory;
        /// <summary>
        /// Every handler in the main file works through this grid; its columns bind by FieldName
        /// where one is set, and Name and Status are kept out of the column chooser.
        /// </summary>
        private ContentManager.UI.TreeGrid.TreeGrid _contentGrid;
        private NineRays.Windows.Forms.Grids.TreeViewColumn _contentNameColumn;
        private NineRays.Windows.Forms.Grids.Column _contentDescriptionColumn;
        private NineRays.Windows.Forms.Grids.Column _contentMediaTypeColumn;
        private NineRays.Windows.Forms.Grids.Column _contentRecurrenceColumn;
        private NineRays.Windows.Forms.Grids.Column _contentLocationColumn;
        private NineRays.Windows.Forms.Grids.Column _contentDurationColumn;
        private NineRays.Windows.Forms.Grids.Column _contentFallbackColumn;
        private NineRays.Windows.Forms.Grids.Column _contentAlternateColumn;
        private NineRays.Windows.Forms.Grids.Column _contentStatusColumn;
        private NineRays.Windows.Forms.Grids.Column _contentCreationDateColumn;
        private ContentManager.UI.Controls.BlueMenuButton contentOptionsButton;
        private System.Windows.Forms.ContextMenuStrip contentOptionsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem contentImportLibraryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contentExportLibraryMenuItem;
        private ContentManager.UI.Controls.BlueMenuButton contentNewButton;
        /// <summary>
        /// Gets no items here; Initialize adds a Category entry, a separator and one entry per
        /// content type.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contentNewContextMenu;
        private NineRays.Windows.Forms.Grids.Column _contentGridDeploymentBehaviorColumn;
        /// <summary>
        /// Its Opening event drives the per-selection visibility logic, and its Tag carries the
        /// right-clicked content.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contentGridContextMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemImport;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemEditLayout;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemEditWayfinding;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemViewProperties;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemDuplicate;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemDuplicateInCategory;
        /// <summary>
        /// No click handler here: Initialize fills its drop-down with content types that create new
        /// content in the right-clicked category.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemAddToCategory;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemAddSubCategory;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemRemoveFromCategory;
        /// <summary>
        /// Has no handler of its own; it only groups the workflow items and is shown when any of
        /// them is visible.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemWorkflow;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemRequestApproval;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemSelfApprove;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemApproveReject;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemCancelApprovalRequest;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemRevertToApproved;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemCondition;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemVariables;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemHistory;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemWorkflowHistory;
        private System.Windows.Forms.FlowLayoutPanel contentButtonPanel;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemUpload;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemView;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemDownload;
        private System.Windows.Forms.ToolStripMenuItem contentGridContextMenuItemPreview;
        private System.Windows.Forms.ToolStripSeparator contentGridContextMenuItemSeparator1;
        private System.Windows.Forms.ToolStripMenuItem manageColumnsToolStripMenuItem;
    }
}
