#pragma warning disable CS1591
namespace ContentManager.UI.Apps
{
    partial class AppGridControl
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ContextMenuStrip appGridHeaderContextMenu;
        private System.Windows.Forms.ToolStripMenuItem appGridHeaderContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem appGridHeaderContextMenuAddCategory;
        private System.Windows.Forms.ContextMenuStrip appGridContextMenu;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuAddSubCategory;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuRemoveFromCategory;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuEdit;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuConfigure;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuViewConfiguration;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuDocumentation;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuAdditionalFiles;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuAdditionalFilesOpenFolder;
        private System.Windows.Forms.ToolStripSeparator appGridContextMenuAdditionalFilesSeparator1;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuWorkflow;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuRequestApproval;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuSelfApprove;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuApproveReject;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuCancelApprovalRequest;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuRevertToApproved;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuCondition;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuDownload;
        private System.Windows.Forms.ToolStripSeparator appGridContextMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuDelete;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuHistory;
        private System.Windows.Forms.ToolStripMenuItem appGridContextMenuWorkflowHistory;

        private TreeGrid.TreeGrid _appGrid;
        private NineRays.Windows.Forms.Grids.TreeViewColumn _appsNameColumn;
        private NineRays.Windows.Forms.Grids.Column _appsDescriptionColumn;
        private NineRays.Windows.Forms.Grids.Column _appsVersionColumn;
        private NineRays.Windows.Forms.Grids.Column _appsStatusColumn;
        private NineRays.Windows.Forms.Grids.Column _appsTagsColumn;
        private NineRays.Windows.Forms.Grids.Column _appsResolutionsColumn;
        private NineRays.Windows.Forms.Grids.Column _appsAspectRatiosColumn;
        private NineRays.Windows.Forms.Grids.Column _appsHardwareColumn;
        private NineRays.Windows.Forms.Grids.Column _appsPlatformsColumn;
        private NineRays.Windows.Forms.Grids.Column _appsVerticalIndustriesColumn;
        private NineRays.Windows.Forms.Grids.Column _appsRecurrenceColumn;
        private System.Windows.Forms.TableLayoutPanel appsPanel;
        private System.Windows.Forms.FlowLayoutPanel appsButtonPanel;
        private ContentManager.UI.Controls.BlueMenuButton appsNewCategoryButton;
        private ContentManager.UI.Controls.BlueMenuButton optionsButton;
        private System.Windows.Forms.ContextMenuStrip appGridOptionsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manageColumnsToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.appsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.appsButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.appsNewCategoryButton = new ContentManager.UI.Controls.BlueMenuButton();
            this.optionsButton = new ContentManager.UI.Controls.BlueMenuButton();
            this.appGridOptionsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._appGrid = new ContentManager.UI.TreeGrid.TreeGrid();
            this._appsNameColumn = new NineRays.Windows.Forms.Grids.TreeViewColumn();
            this._appsVersionColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsStatusColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsDescriptionColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsTagsColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsResolutionsColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsAspectRatiosColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsHardwareColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsPlatformsColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsVerticalIndustriesColumn = new NineRays.Windows.Forms.Grids.Column();
            this._appsRecurrenceColumn = new NineRays.Windows.Forms.Grids.Column();
            this.appGridHeaderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.appGridHeaderContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridHeaderContextMenuAddCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.appGridContextMenuConfigure = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuViewConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.appGridContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuDocumentation = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuAdditionalFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuAdditionalFilesOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuAdditionalFilesSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.appGridContextMenuWorkflow = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuRequestApproval = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuSelfApprove = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuApproveReject = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuCancelApprovalRequest = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuRevertToApproved = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuWorkflowHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuAddSubCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuRemoveFromCategory = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuCondition = new System.Windows.Forms.ToolStripMenuItem();
            this.appGridContextMenuHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.appsPanel.SuspendLayout();
            this.appsButtonPanel.SuspendLayout();
            this.appGridOptionsContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._appGrid)).BeginInit();
            this.appGridHeaderContextMenu.SuspendLayout();
            this.appGridContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // appsPanel
            // 
            this.appsPanel.BackColor = System.Drawing.Color.White;
            this.appsPanel.ColumnCount = 1;
            this.appsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.appsPanel.Controls.Add(this.appsButtonPanel, 0, 0);
            this.appsPanel.Controls.Add(this._appGrid, 0, 1);
            this.appsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.appsPanel.Location = new System.Drawing.Point(0, 0);
            this.appsPanel.Name = "appsPanel";
            this.appsPanel.RowCount = 2;
            this.appsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.appsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.appsPanel.Size = new System.Drawing.Size(512, 230);
            this.appsPanel.TabIndex = 14;
            // 
            // appsButtonPanel
            // 
            this.appsButtonPanel.AutoSize = true;
            this.appsButtonPanel.Controls.Add(this.appsNewCategoryButton);
            this.appsButtonPanel.Controls.Add(this.optionsButton);
            this.appsButtonPanel.Location = new System.Drawing.Point(0, 5);
            this.appsButtonPanel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.appsButtonPanel.Name = "appsButtonPanel";
            this.appsButtonPanel.Size = new System.Drawing.Size(195, 31);
            this.appsButtonPanel.TabIndex = 0;
            // 
            // appsNewCategoryButton
            // 
            this.appsNewCategoryButton.Location = new System.Drawing.Point(10, 0);
            this.appsNewCategoryButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.appsNewCategoryButton.Name = "appsNewCategoryButton";
            this.appsNewCategoryButton.Size = new System.Drawing.Size(104, 31);
            this.appsNewCategoryButton.TabIndex = 0;
            this.appsNewCategoryButton.Text = "New Category";
            this.appsNewCategoryButton.Click += new System.EventHandler(this.AppsNewCategoryButton_Click);
            // 
            // optionsButton
            // 
            this.optionsButton.ContextMenuStrip = this.appGridOptionsContextMenu;
            this.optionsButton.Location = new System.Drawing.Point(124, 0);
            this.optionsButton.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.optionsButton.Name = "optionsButton";
            this.optionsButton.Size = new System.Drawing.Size(71, 31);
            this.optionsButton.TabIndex = 1;
            this.optionsButton.Text = "Options";
            // 
            // appGridOptionsContextMenu
            // 
            this.appGridOptionsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importToolStripMenuItem,
            this.manageColumnsToolStripMenuItem});
            this.appGridOptionsContextMenu.Name = "appGridOptionsContextMenu";
            this.appGridOptionsContextMenu.Size = new System.Drawing.Size(181, 70);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.importToolStripMenuItem.Text = "Import...";
            this.importToolStripMenuItem.Click += new System.EventHandler(this.AppsImportButton_Click);
            // 
            // manageColumnsToolStripMenuItem
            // 
            this.manageColumnsToolStripMenuItem.Name = "manageColumnsToolStripMenuItem";
            this.manageColumnsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.manageColumnsToolStripMenuItem.Text = "Manage Columns...";
            this.manageColumnsToolStripMenuItem.Click += new System.EventHandler(this.manageColumnsToolStripMenuItem_Click);
            // 
            // _appGrid
            // 
            this._appGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._appGrid.Columns.HeadersHeight = 30;
            this._appGrid.Columns.Items.AddRange(new NineRays.Windows.Forms.Grids.Column[] {
            this._appsNameColumn,
            this._appsVersionColumn,
            this._appsStatusColumn,
            this._appsDescriptionColumn,
            this._appsTagsColumn,
            this._appsResolutionsColumn,
            this._appsAspectRatiosColumn,
            this._appsHardwareColumn,
            this._appsPlatformsColumn,
            this._appsVerticalIndustriesColumn,
            this._appsRecurrenceColumn});
            this._appGrid.Columns.Options = NineRays.Windows.Forms.Grids.ColumnsOptions.Autosize;
            this._appGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._appGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._appGrid.Location = new System.Drawing.Point(0, 41);
            this._appGrid.Margin = new System.Windows.Forms.Padding(0);
            this._appGrid.Name = "_appGrid";
            this._appGrid.Opacity = 1D;
            this._appGrid.Options = (NineRays.Windows.Forms.Grids.GridOptions)4447;
            this._appGrid.Rows.DefaultRowHeight = 30;
            this._appGrid.SelectedBackColor = System.Drawing.Color.Gainsboro;
            this._appGrid.SelectedForeColor = System.Drawing.SystemColors.ControlText;
            this._appGrid.SelectedUnfocusedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._appGrid.SelectedUnfocusedForeColor = System.Drawing.SystemColors.ControlText;
            this._appGrid.Size = new System.Drawing.Size(512, 189);
            this._appGrid.TabIndex = 3;
            this._appGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.AppGrid_DragDrop);
            this._appGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.AppGrid_DragOver);
            this._appGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AppGrid_KeyUp);
            this._appGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.AppGrid_MouseClick);
            this._appGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.AppGrid_MouseDoubleClick);
            this._appGrid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AppGrid_MouseDown);
            // 
            // _appsNameColumn
            // 
            this._appsNameColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsNameColumn.Caption = "Name";
            this._appsNameColumn.CheckBoxesReadOnly = false;
            this._appsNameColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsNameColumn.HotTrack = true;
            this._appsNameColumn.ImageKey = null;
            this._appsNameColumn.ShowCheckBoxes = false;
            this._appsNameColumn.ShowImages = true;
            this._appsNameColumn.ShowLines = false;
            this._appsNameColumn.ShowOutline = true;
            this._appsNameColumn.ShowOutlineWithPrintPreview = true;
            this._appsNameColumn.ShowRootLines = true;
            this._appsNameColumn.Width = 39;
            // 
            // _appsVersionColumn
            // 
            this._appsVersionColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsVersionColumn.Caption = "Version";
            this._appsVersionColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsVersionColumn.ImageKey = null;
            this._appsVersionColumn.Width = 47;
            // 
            // _appsStatusColumn
            // 
            this._appsStatusColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsStatusColumn.Caption = "Status";
            this._appsStatusColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsStatusColumn.ImageKey = null;
            this._appsStatusColumn.Width = 40;
            // 
            // _appsDescriptionColumn
            // 
            this._appsDescriptionColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsDescriptionColumn.Caption = "Description";
            this._appsDescriptionColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsDescriptionColumn.ImageKey = null;
            this._appsDescriptionColumn.Width = 69;
            // 
            // _appsTagsColumn
            // 
            this._appsTagsColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsTagsColumn.Caption = "Tags";
            this._appsTagsColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsTagsColumn.ImageKey = null;
            this._appsTagsColumn.Width = 32;
            // 
            // _appsResolutionsColumn
            // 
            this._appsResolutionsColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsResolutionsColumn.Caption = "Resolutions";
            this._appsResolutionsColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsResolutionsColumn.ImageKey = null;
            this._appsResolutionsColumn.Width = 69;
            // 
            // _appsAspectRatiosColumn
            // 
            this._appsAspectRatiosColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsAspectRatiosColumn.Caption = "Aspect Ratios";
            this._appsAspectRatiosColumn.FieldName = "AspectRatios";
            this._appsAspectRatiosColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsAspectRatiosColumn.ImageKey = null;
            this._appsAspectRatiosColumn.Width = 80;
            // 
            // _appsHardwareColumn
            // 
            this._appsHardwareColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsHardwareColumn.Caption = "Hardware";
            this._appsHardwareColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsHardwareColumn.ImageKey = null;
            this._appsHardwareColumn.Width = 59;
            // 
            // _appsPlatformsColumn
            // 
            this._appsPlatformsColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsPlatformsColumn.Caption = "Platforms";
            this._appsPlatformsColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsPlatformsColumn.ImageKey = null;
            this._appsPlatformsColumn.Width = 58;
            // 
            // _appsVerticalIndustriesColumn
            // 
            this._appsVerticalIndustriesColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsVerticalIndustriesColumn.Caption = "Vertical Industries";
            this._appsVerticalIndustriesColumn.FieldName = "VerticalIndustries";
            this._appsVerticalIndustriesColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsVerticalIndustriesColumn.ImageKey = null;
            this._appsVerticalIndustriesColumn.Width = 103;
            // 
            // _appsRecurrenceColumn
            // 
            this._appsRecurrenceColumn.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(228)))), ((int)(((byte)(229)))));
            this._appsRecurrenceColumn.Caption = "Suggested Recurrence";
            this._appsRecurrenceColumn.FieldName = "SuggestedRecurrence";
            this._appsRecurrenceColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.AllCellsFill;
            this._appsRecurrenceColumn.ImageKey = null;
            this._appsRecurrenceColumn.Width = 128;
            // 
            // appGridHeaderContextMenu
            // 
            this.appGridHeaderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.appGridHeaderContextMenuImport,
            this.appGridHeaderContextMenuAddCategory});
            this.appGridHeaderContextMenu.Name = "appGridHeaderContextMenu";
            this.appGridHeaderContextMenu.Size = new System.Drawing.Size(159, 48);
            this.appGridHeaderContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.AppGridHeaderContextMenu_Opening);
            // 
            // appGridHeaderContextMenuImport
            // 
            this.appGridHeaderContextMenuImport.Name = "appGridHeaderContextMenuImport";
            this.appGridHeaderContextMenuImport.Size = new System.Drawing.Size(158, 22);
            this.appGridHeaderContextMenuImport.Text = "&Import...";
            this.appGridHeaderContextMenuImport.Click += new System.EventHandler(this.AppGridHeaderContextMenuImport_Click);
            // 
            // appGridHeaderContextMenuAddCategory
            // 
            this.appGridHeaderContextMenuAddCategory.Name = "appGridHeaderContextMenuAddCategory";
            this.appGridHeaderContextMenuAddCategory.Size = new System.Drawing.Size(158, 22);
            this.appGridHeaderContextMenuAddCategory.Text = "&New Category...";
            this.appGridHeaderContextMenuAddCategory.Click += new System.EventHandler(this.AppGridHeaderContextMenuAddCategory_Click);
            // 
            // appGridContextMenu
            // 
            this.appGridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.appGridContextMenuConfigure,
            this.appGridContextMenuViewConfiguration,
            this.appGridContextMenuEdit,
            this.appGridContextMenuDownload,
            this.appGridContextMenuDelete,
            this.appGridContextMenuSeparator1,
            this.appGridContextMenuImport,
            this.appGridContextMenuDocumentation,
            this.appGridContextMenuAdditionalFiles,
            this.appGridContextMenuWorkflow,
            this.appGridContextMenuAddSubCategory,
            this.appGridContextMenuRemoveFromCategory,
            this.appGridContextMenuCondition,
            this.appGridContextMenuHistory});
            this.appGridContextMenu.Name = "appGridContextMenu";
            this.appGridContextMenu.Size = new System.Drawing.Size(198, 296);
            this.appGridContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.AppGridContextMenu_Opening);
            // 
            // appGridContextMenuConfigure
            // 
            this.appGridContextMenuConfigure.Name = "appGridContextMenuConfigure";
            this.appGridContextMenuConfigure.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuConfigure.Text = "&Configure...";
            this.appGridContextMenuConfigure.Click += new System.EventHandler(this.AppGridContextMenuConfigure_Click);
            // 
            // appGridContextMenuViewConfiguration
            // 
            this.appGridContextMenuViewConfiguration.Name = "appGridContextMenuViewConfiguration";
            this.appGridContextMenuViewConfiguration.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuViewConfiguration.Text = "&View Configuration";
            this.appGridContextMenuViewConfiguration.Click += new System.EventHandler(this.AppGridContextMenuViewConfiguration_Click);
            // 
            // appGridContextMenuEdit
            // 
            this.appGridContextMenuEdit.Name = "appGridContextMenuEdit";
            this.appGridContextMenuEdit.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuEdit.Text = "&Edit...";
            this.appGridContextMenuEdit.Click += new System.EventHandler(this.AppGridContextMenuEdit_Click);
            // 
            // appGridContextMenuDownload
            // 
            this.appGridContextMenuDownload.Name = "appGridContextMenuDownload";
            this.appGridContextMenuDownload.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuDownload.Text = "Down&load";
            this.appGridContextMenuDownload.Click += new System.EventHandler(this.AppGridContextMenuDownload_Click);
            // 
            // appGridContextMenuDelete
            // 
            this.appGridContextMenuDelete.Name = "appGridContextMenuDelete";
            this.appGridContextMenuDelete.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuDelete.Text = "&Delete";
            this.appGridContextMenuDelete.Click += new System.EventHandler(this.AppGridContextMenuDelete_Click);
            // 
            // appGridContextMenuSeparator1
            // 
            this.appGridContextMenuSeparator1.Name = "appGridContextMenuSeparator1";
            this.appGridContextMenuSeparator1.Size = new System.Drawing.Size(194, 6);
            // 
            // appGridContextMenuImport
            // 
            this.appGridContextMenuImport.Name = "appGridContextMenuImport";
            this.appGridContextMenuImport.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuImport.Text = "&Import...";
            this.appGridContextMenuImport.Click += new System.EventHandler(this.AppGridContextMenuImport_Click);
            // 
            // appGridContextMenuDocumentation
            // 
            this.appGridContextMenuDocumentation.Name = "appGridContextMenuDocumentation";
            this.appGridContextMenuDocumentation.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuDocumentation.Text = "Docu&mentation";
            this.appGridContextMenuDocumentation.Click += new System.EventHandler(this.AppGridContextMenuDocumentation_Click);
            // 
            // appGridContextMenuAdditionalFiles
            // 
            this.appGridContextMenuAdditionalFiles.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.appGridContextMenuAdditionalFilesOpenFolder,
            this.appGridContextMenuAdditionalFilesSeparator1});
            this.appGridContextMenuAdditionalFiles.Name = "appGridContextMenuAdditionalFiles";
            this.appGridContextMenuAdditionalFiles.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuAdditionalFiles.Text = "&Additional Files";
            // 
            // appGridContextMenuAdditionalFilesOpenFolder
            // 
            this.appGridContextMenuAdditionalFilesOpenFolder.Name = "appGridContextMenuAdditionalFilesOpenFolder";
            this.appGridContextMenuAdditionalFilesOpenFolder.Size = new System.Drawing.Size(139, 22);
            this.appGridContextMenuAdditionalFilesOpenFolder.Text = "&Open Folder";
            this.appGridContextMenuAdditionalFilesOpenFolder.Click += new System.EventHandler(this.AppGridContextMenuAdditionalFilesOpenFolder_Click);
            // 
            // appGridContextMenuAdditionalFilesSeparator1
            // 
            this.appGridContextMenuAdditionalFilesSeparator1.Name = "appGridContextMenuAdditionalFilesSeparator1";
            this.appGridContextMenuAdditionalFilesSeparator1.Size = new System.Drawing.Size(136, 6);
            // 
            // appGridContextMenuWorkflow
            // 
            this.appGridContextMenuWorkflow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.appGridContextMenuRequestApproval,
            this.appGridContextMenuSelfApprove,
            this.appGridContextMenuApproveReject,
            this.appGridContextMenuCancelApprovalRequest,
            this.appGridContextMenuRevertToApproved,
            this.appGridContextMenuWorkflowHistory});
            this.appGridContextMenuWorkflow.Name = "appGridContextMenuWorkflow";
            this.appGridContextMenuWorkflow.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuWorkflow.Text = "&Workflow";
            // 
            // appGridContextMenuRequestApproval
            // 
            this.appGridContextMenuRequestApproval.Name = "appGridContextMenuRequestApproval";
            this.appGridContextMenuRequestApproval.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuRequestApproval.Text = "&Request Approval...";
            this.appGridContextMenuRequestApproval.Click += new System.EventHandler(this.AppGridContextMenuRequestApproval_Click);
            // 
            // appGridContextMenuSelfApprove
            // 
            this.appGridContextMenuSelfApprove.Name = "appGridContextMenuSelfApprove";
            this.appGridContextMenuSelfApprove.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuSelfApprove.Text = "&Self Approve";
            this.appGridContextMenuSelfApprove.Click += new System.EventHandler(this.AppGridContextMenuSelfApprove_Click);
            // 
            // appGridContextMenuApproveReject
            // 
            this.appGridContextMenuApproveReject.Name = "appGridContextMenuApproveReject";
            this.appGridContextMenuApproveReject.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuApproveReject.Text = "&Approve/Reject...";
            this.appGridContextMenuApproveReject.Click += new System.EventHandler(this.AppGridContextMenuApproveReject_Click);
            // 
            // appGridContextMenuCancelApprovalRequest
            // 
            this.appGridContextMenuCancelApprovalRequest.Name = "appGridContextMenuCancelApprovalRequest";
            this.appGridContextMenuCancelApprovalRequest.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuCancelApprovalRequest.Text = "&Cancel Approval Request...";
            this.appGridContextMenuCancelApprovalRequest.Click += new System.EventHandler(this.AppGridContextMenuCancelApprovalRequest_Click);
            // 
            // appGridContextMenuRevertToApproved
            // 
            this.appGridContextMenuRevertToApproved.Name = "appGridContextMenuRevertToApproved";
            this.appGridContextMenuRevertToApproved.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuRevertToApproved.Text = "Re&vert to Approved";
            this.appGridContextMenuRevertToApproved.Click += new System.EventHandler(this.AppGridContextMenuRevertToApproved_Click);
            // 
            // appGridContextMenuWorkflowHistory
            // 
            this.appGridContextMenuWorkflowHistory.Name = "appGridContextMenuWorkflowHistory";
            this.appGridContextMenuWorkflowHistory.Size = new System.Drawing.Size(215, 22);
            this.appGridContextMenuWorkflowHistory.Text = "&Workflow History";
            this.appGridContextMenuWorkflowHistory.Click += new System.EventHandler(this.AppGridContextMenuWorkflowHistory_Click);
            // 
            // appGridContextMenuAddSubCategory
            // 
            this.appGridContextMenuAddSubCategory.Name = "appGridContextMenuAddSubCategory";
            this.appGridContextMenuAddSubCategory.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuAddSubCategory.Text = "New &Category";
            this.appGridContextMenuAddSubCategory.Click += new System.EventHandler(this.AppGridContextMenuAddSubCategory_Click);
            // 
            // appGridContextMenuRemoveFromCategory
            // 
            this.appGridContextMenuRemoveFromCategory.Name = "appGridContextMenuRemoveFromCategory";
            this.appGridContextMenuRemoveFromCategory.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuRemoveFromCategory.Text = "&Remove from Category";
            this.appGridContextMenuRemoveFromCategory.Click += new System.EventHandler(this.AppGridContextMenuRemoveFromCategory_Click);
            // 
            // appGridContextMenuCondition
            // 
            this.appGridContextMenuCondition.Name = "appGridContextMenuCondition";
            this.appGridContextMenuCondition.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuCondition.Text = "Co&nditions";
            this.appGridContextMenuCondition.Click += new System.EventHandler(this.AppGridContextMenuCondition_Click);
            // 
            // appGridContextMenuHistory
            // 
            this.appGridContextMenuHistory.Name = "appGridContextMenuHistory";
            this.appGridContextMenuHistory.Size = new System.Drawing.Size(197, 22);
            this.appGridContextMenuHistory.Text = "&History";
            this.appGridContextMenuHistory.Click += new System.EventHandler(this.AppGridContextMenuHistory_Click);
            // 
            // AppGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.appsPanel);
            this.Name = "AppGridControl";
            this.Size = new System.Drawing.Size(512, 230);
            this.appsPanel.ResumeLayout(false);
            this.appsPanel.PerformLayout();
            this.appsButtonPanel.ResumeLayout(false);
            this.appsButtonPanel.PerformLayout();
            this.appGridOptionsContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._appGrid)).EndInit();
            this.appGridHeaderContextMenu.ResumeLayout(false);
            this.appGridContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
#pragma warning restore CS1591
