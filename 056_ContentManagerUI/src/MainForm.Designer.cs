namespace ContentManager.UI
{
  partial class MainForm
  { 
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockAreaPane splitHorzContDockAreaPane1 = new Infragistics.Win.UltraWinDock.DockAreaPane(Infragistics.Win.UltraWinDock.DockedLocation.DockedLeft, new System.Guid("d926c9c7-d5ab-4c4d-9219-5bd95923f59b"));
            Infragistics.Win.UltraWinDock.DockableGroupPane dockableGroupPane3 = new Infragistics.Win.UltraWinDock.DockableGroupPane(new System.Guid("81874766-7861-426e-a480-5048af70a516"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("d926c9c7-d5ab-4c4d-9219-5bd95923f59b"), -1);
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane3 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("a95c3278-9512-4bb1-a5d6-08fc60c70506"), new System.Guid("00000000-0000-0000-0000-000000000000"), 0, new System.Guid("81874766-7861-426e-a480-5048af70a516"), 0);
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane4 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("4ccff584-b28a-4cb6-b3f5-c31811ecae64"), new System.Guid("00000000-0000-0000-0000-000000000000"), 0, new System.Guid("81874766-7861-426e-a480-5048af70a516"), 1);
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane5 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("495ca0fb-9e4a-41c5-a8a2-e18a0753a356"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("81874766-7861-426e-a480-5048af70a516"), 2);
            Infragistics.Win.Appearance appearance13 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane6 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("ef84f105-7370-4fe3-b0cf-ea5778edc8cf"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("81874766-7861-426e-a480-5048af70a516"), 3);
            Infragistics.Win.Appearance appearance14 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane7 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("4a2c1340-9d86-45c8-8ac1-e5524ed3f33f"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("81874766-7861-426e-a480-5048af70a516"), 4);
            Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane8 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("9af359c1-707f-4e69-a650-29774689c1eb"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("d926c9c7-d5ab-4c4d-9219-5bd95923f59b"), -1);
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            this._contentGridControl = new ContentManager.UI.Contents.ContentGridControl();
            this._templateGridControl = new ContentManager.UI.Templates.TemplateGridControl();
            this._appsControl = new ContentManager.UI.Apps.AppGridControl();
            this._userGridControl = new ContentManager.UI.Subjects.UserGridControl();
            this._groupGridControl = new ContentManager.UI.Subjects.GroupGridControl();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._networkToolStrip = new ContentManager.UI.Controls.SystemToolStrip();
            this._previewButton = new System.Windows.Forms.ToolStripSplitButton();
            this._designButton = new System.Windows.Forms.ToolStripButton();
            this._networkMonitorButton = new System.Windows.Forms.ToolStripButton();
            this._treeGrid = new NineRays.Windows.Forms.FlyGrid();
            this.projectsColumn = new NineRays.Windows.Forms.Grids.TreeViewColumn();
            this._structureTreeImageList = new System.Windows.Forms.ImageList(this.components);
            this._previewControl = new ContentManager.UI.Preview.PlayerPreviewControl();
            this._monitorContainer = new System.Windows.Forms.Panel();
            this._templateDesignerControl = new ContentManager.UI.Templates.TemplateDesignerControl();
            this._timeline = new ContentManager.UI.Timelines.Timeline();
            this.previewAdvanceContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileNewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileOpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileCloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileRefreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileSaveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileExportDatabaseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileLogoffZalvatroCloudMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.fileExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.previewTopMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.previewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.previewCacheMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.templateLayoutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.networkMonitorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewShowAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewContentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewTemplatesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewAppsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewUsersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewGroupsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.viewResetWorkspaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.viewHistoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsReportsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsEffectiveLocalTimeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsFindMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsFindExpiredItemsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsFindFromConditionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsFindFromResourcesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsWorkflowTasks = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsTestPermissionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsSendReaderIdMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolsSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.databaseSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pluginSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpUsersGuideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpReleaseNotesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpProductDetailsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._helpMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._helpAboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.treeGridContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.treeGridDragDropContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.treeGridDragDropContextMenuPasteChild = new System.Windows.Forms.ToolStripMenuItem();
            this.treeGridDragDropContextMenuPasteSibling = new System.Windows.Forms.ToolStripMenuItem();
            this.treeGridDragDropContextMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.treeGridDragDropContextMenuCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.ultraDockManager1 = new Infragistics.Win.UltraWinDock.UltraDockManager(this.components);
            this._MainFormUnpinnedTabAreaLeft = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
            this._MainFormUnpinnedTabAreaRight = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
            this._MainFormUnpinnedTabAreaTop = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
            this._MainFormUnpinnedTabAreaBottom = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
            this._MainFormAutoHideControl = new Infragistics.Win.UltraWinDock.AutoHideControl();
            this.dockableWindow1 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this.dockableWindow6 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this.windowDockingArea6 = new Infragistics.Win.UltraWinDock.WindowDockingArea();
            this.dockableWindow5 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this.dockableWindow8 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this.dockableWindow9 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this.dockableWindow7 = new Infragistics.Win.UltraWinDock.DockableWindow();
            this._statusStrip = new System.Windows.Forms.StatusStrip();
            this._mainStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this._networkToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._treeGrid)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.treeGridDragDropContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).BeginInit();
            this.dockableWindow1.SuspendLayout();
            this.dockableWindow6.SuspendLayout();
            this.windowDockingArea6.SuspendLayout();
            this.dockableWindow5.SuspendLayout();
            this.dockableWindow8.SuspendLayout();
            this.dockableWindow9.SuspendLayout();
            this.dockableWindow7.SuspendLayout();
            this._statusStrip.SuspendLayout();
            this.SuspendLayout();
            // _contentGridControl
            this._contentGridControl.Location = new System.Drawing.Point(0, 30);
            this._contentGridControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._contentGridControl.Name = "_contentGridControl";
            this._contentGridControl.Size = new System.Drawing.Size(262, 670);
            this._contentGridControl.TabIndex = 11;
            // _templateGridControl
            this._templateGridControl.Location = new System.Drawing.Point(0, 30);
            this._templateGridControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._templateGridControl.Name = "_templateGridControl";
            this._templateGridControl.Size = new System.Drawing.Size(232, 670);
            this._templateGridControl.TabIndex = 12;
            // _appsControl
            this._appsControl.Location = new System.Drawing.Point(0, 30);
            this._appsControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._appsControl.Name = "_appsControl";
            this._appsControl.Size = new System.Drawing.Size(262, 670);
            this._appsControl.TabIndex = 14;
            // _userGridControl
            this._userGridControl.Location = new System.Drawing.Point(0, 30);
            this._userGridControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._userGridControl.Name = "_userGridControl";
            this._userGridControl.Size = new System.Drawing.Size(113, 811);
            this._userGridControl.TabIndex = 3;
            this._userGridControl.NameLinkClicked += new System.EventHandler<ContentManager.UI.ViewModels.LevelEventArgs>(Dialog_NameLinkClicked);
            this._userGridControl.KeyUp += new System.Windows.Forms.KeyEventHandler(GridControl_KeyUp);
            // _groupGridControl
            this._groupGridControl.Location = new System.Drawing.Point(0, 30);
            this._groupGridControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._groupGridControl.Name = "_groupGridControl";
            this._groupGridControl.Size = new System.Drawing.Size(232, 670);
            this._groupGridControl.TabIndex = 0;
            this._groupGridControl.NameLinkClicked += new System.EventHandler<ContentManager.UI.ViewModels.LevelEventArgs>(Dialog_NameLinkClicked);
            this._groupGridControl.NeedUserGridReloaded += new System.EventHandler(GroupGridControl_NeedUserGridReloaded);
            this._groupGridControl.KeyUp += new System.Windows.Forms.KeyEventHandler(GridControl_KeyUp);
            // splitContainer1
            this.splitContainer1.BackColor = System.Drawing.Color.Gainsboro;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // splitContainer1.Panel1
            this.splitContainer1.Panel1.Controls.Add(this._networkToolStrip);
            this.splitContainer1.Panel1.Controls.Add(this._treeGrid);
            // splitContainer1.Panel2
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(222)))), ((int)(((byte)(227)))));
            this.splitContainer1.Panel2.Controls.Add(this._previewControl);
            this.splitContainer1.Panel2.Controls.Add(this._monitorContainer);
            this.splitContainer1.Panel2.Controls.Add(this._templateDesignerControl);
            this.splitContainer1.Panel2.Controls.Add(this._timeline);
            this.splitContainer1.Size = new System.Drawing.Size(785, 736);
            this.splitContainer1.SplitterDistance = 253;
            this.splitContainer1.SplitterWidth = 2;
            this.splitContainer1.TabIndex = 14;
            // _networkToolStrip
            this._networkToolStrip.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this._networkToolStrip.BackColor = System.Drawing.Color.White;
            this._networkToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this._networkToolStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this._networkToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._networkToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._previewButton,
            this._designButton,
            this._networkMonitorButton});
            this._networkToolStrip.Location = new System.Drawing.Point(209, 0);
            this._networkToolStrip.Name = "_networkToolStrip";
            this._networkToolStrip.Size = new System.Drawing.Size(72, 25);
            this._networkToolStrip.TabIndex = 4;
            // _previewButton
            this._previewButton.AutoToolTip = false;
            this._previewButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this._previewButton.Image = global::ContentManager.UI.Properties.Resources.PlayIcon;
            this._previewButton.ImageTransparentColor = System.Drawing.Color.White;
            this._previewButton.Name = "_previewButton";
            this._previewButton.Size = new System.Drawing.Size(117, 22);
            this._previewButton.Text = @"Preview";
            this._previewButton.ButtonClick += new System.EventHandler(PreviewButton_ButtonClick);
            this._previewButton.DropDownOpening += new System.EventHandler(PreviewButton_DropDownOpening);
            // _designButton
            this._designButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._designButton.Image = global::ContentManager.UI.Properties.Resources.LayoutIcon;
            this._designButton.ImageTransparentColor = System.Drawing.Color.White;
            this._designButton.Name = "_designButton";
            this._designButton.Size = new System.Drawing.Size(23, 22);
            this._designButton.ToolTipText = "Template Layout";
            this._designButton.Click += new System.EventHandler(DesignButton_Click);
            // _networkMonitorButton
            this._networkMonitorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._networkMonitorButton.Image = global::ContentManager.UI.Properties.Resources.NetworkMonitor;
            this._networkMonitorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._networkMonitorButton.Name = "_networkMonitorButton";
            this._networkMonitorButton.Size = new System.Drawing.Size(23, 22);
            this._networkMonitorButton.ToolTipText = "Network Monitor";
            this._networkMonitorButton.Click += new System.EventHandler(NetworkMonitorButton_Click);
            // _treeGrid
            this._treeGrid.AllowDrop = true;
            this._treeGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._treeGrid.Columns.HeadersColor = System.Drawing.Color.White;
            this._treeGrid.Columns.HeadersHeight = 32;
            this._treeGrid.Columns.Items.AddRange(new NineRays.Windows.Forms.Grids.Column[] {
            this.projectsColumn});
            this._treeGrid.Columns.Options = ((NineRays.Windows.Forms.Grids.ColumnsOptions)(((((((NineRays.Windows.Forms.Grids.ColumnsOptions.ShowImages | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowText)
                        | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowCheckBoxes)
                        | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowOutline)
                        | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowLines)
                        | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowRootLines)
                        | NineRays.Windows.Forms.Grids.ColumnsOptions.ShowDividerMarks)));
            this._treeGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._treeGrid.HorizontalSplitter = false;
            this._treeGrid.Images = this._structureTreeImageList;
            this._treeGrid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._treeGrid.Location = new System.Drawing.Point(0, 0);
            this._treeGrid.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._treeGrid.Name = "_treeGrid";
            this._treeGrid.Opacity = 1D;
            this._treeGrid.Options = ((NineRays.Windows.Forms.Grids.GridOptions)((NineRays.Windows.Forms.Grids.GridOptions.ShowSplits | NineRays.Windows.Forms.Grids.GridOptions.ShowRowLines)| NineRays.Windows.Forms.Grids.GridOptions.ShowHeaders)| NineRays.Windows.Forms.Grids.GridOptions.ShowEmptyRows);
            this._treeGrid.Rows.DefaultRowHeight = 30;
            this._treeGrid.SelectedBackColor = System.Drawing.Color.Gainsboro;
            this._treeGrid.SelectedForeColor = System.Drawing.SystemColors.ControlText;
            this._treeGrid.SelectedUnfocusedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._treeGrid.SelectedUnfocusedForeColor = System.Drawing.SystemColors.ControlText;
            this._treeGrid.Size = new System.Drawing.Size(253, 736);
            this._treeGrid.Style = NineRays.Windows.Forms.Grids.GridStyle.Explorer;
            this._treeGrid.TabIndex = 0;
            this._treeGrid.NodeExpandChange += new NineRays.Windows.Forms.NodeHandler(TreeGrid_NodeExpandChange);
            this._treeGrid.SelectionChanged += new System.EventHandler(TreeGrid_SelectionChanged);
            this._treeGrid.SelectionChanging += new System.EventHandler(TreeGrid_SelectionChanging);
            this._treeGrid.TopRowChange += new NineRays.Windows.Forms.FlyGrid.NotifyEventHandler(TreeGrid_TopRowChange);
            this._treeGrid.DragDrop += new System.Windows.Forms.DragEventHandler(TreeGrid_DragDrop);
            this._treeGrid.DragEnter += new System.Windows.Forms.DragEventHandler(TreeGrid_DragEnter);
            this._treeGrid.DragOver += new System.Windows.Forms.DragEventHandler(TreeGrid_DragOver);
            this._treeGrid.DragLeave += new System.EventHandler(TreeGrid_DragLeave);
            this._treeGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(TreeGrid_KeyUp);
            this._treeGrid.MouseClick += new System.Windows.Forms.MouseEventHandler(TreeGrid_MouseClick);
            this._treeGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(TreeGrid_MouseDoubleClick);
            this._treeGrid.MouseDown += TreeGrid_MouseDown;
            // projectsColumn
            this.projectsColumn.AllowMove = false;
            this.projectsColumn.AllowSorting = false;
            this.projectsColumn.BackColor = System.Drawing.Color.Gainsboro;
            this.projectsColumn.Caption = "  Projects";
            this.projectsColumn.CheckBoxesReadOnly = false;
            this.projectsColumn.FieldName = "Projects";
            this.projectsColumn.FitMode = NineRays.Windows.Forms.Grids.ColumnFitMode.Proportional;
            this.projectsColumn.HotTrack = true;
            this.projectsColumn.ImageKey = null;
            this.projectsColumn.ImageList = this._structureTreeImageList;
            this.projectsColumn.ShowCheckBoxes = false;
            this.projectsColumn.ShowImages = true;
            this.projectsColumn.ShowLines = false;
            this.projectsColumn.ShowOutline = true;
            this.projectsColumn.ShowOutlineWithPrintPreview = true;
            this.projectsColumn.ShowRootLines = true;
            this.projectsColumn.Width = 252;
            // _structureTreeImageList
            this._structureTreeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._structureTreeImageList.ImageSize = new System.Drawing.Size(16, 16);
            this._structureTreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            // _previewControl
            this._previewControl.Location = new System.Drawing.Point(27, 210);
            this._previewControl.Margin = new System.Windows.Forms.Padding(0);
            this._previewControl.Name = "_previewControl";
            this._previewControl.Size = new System.Drawing.Size(594, 231);
            this._previewControl.TabIndex = 2;
            this._previewControl.PreviewStopped += new System.EventHandler(this.PreviewControl_PreviewStopped);
            this._previewControl.PreviewStarted += new System.EventHandler(this.PreviewControl_PreviewStarted);
            this._previewControl.PreviewAttached += new System.EventHandler(this.PreviewControl_PreviewAttached);
            this._previewControl.PreviewDetached += new System.EventHandler(this.PreviewControl_PreviewDetached);
            this._previewControl.EffectiveLocalTimeChanged += new System.EventHandler(this.PreviewControl_EffectiveLocalTimeChanged);
            // _monitorContainer
            this._monitorContainer.Location = new System.Drawing.Point(28, 129);
            this._monitorContainer.Margin = new System.Windows.Forms.Padding(0);
            this._monitorContainer.Name = "_monitorContainer";
            this._monitorContainer.Size = new System.Drawing.Size(653, 288);
            this._monitorContainer.TabIndex = 3;
            // _templateDesignerControl
            this._templateDesignerControl.Location = new System.Drawing.Point(47, 63);
            this._templateDesignerControl.Margin = new System.Windows.Forms.Padding(0);
            this._templateDesignerControl.Name = "_templateDesignerControl";
            this._templateDesignerControl.Size = new System.Drawing.Size(560, 250);
            this._templateDesignerControl.TabIndex = 2;
            this._templateDesignerControl.DesignerUserStopped += new System.EventHandler(this.TemplateDesigner_DesignerUserStopped);
            this._templateDesignerControl.DragDrop += new System.Windows.Forms.DragEventHandler(this.TemplateDesigner_DragDrop);
            this._templateDesignerControl.DragOver += new System.Windows.Forms.DragEventHandler(this.TemplateDesigner_DragOver);
            this._templateDesignerControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TemplateDesigner_MouseClick);
            this._templateDesignerControl.MouseDown += this.TemplateDesigner_MouseDown;
            // _timeline
            this._timeline.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this._timeline.BackColorEvenEven = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this._timeline.BackColorEvenOdd = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(246)))), ((int)(((byte)(246)))));
            this._timeline.BackColorOddEven = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._timeline.BackColorOddOdd = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            this._timeline.ForeColor = System.Drawing.Color.Gainsboro;
            this._timeline.HighlightNowColor = System.Drawing.Color.FromArgb(((int)(((byte)(52)))), ((int)(((byte)(60)))), ((int)(((byte)(77)))));
            this._timeline.HighlightNowForeColor = System.Drawing.Color.White;
            this._timeline.Location = new System.Drawing.Point(0, 0);
            this._timeline.Margin = new System.Windows.Forms.Padding(0);
            this._timeline.Name = "_timeline";
            this._timeline.RowHeight = 18;
            this._timeline.RowSpacing = 1;
            this._timeline.ShowGridLines = true;
            this._timeline.Size = new System.Drawing.Size(639, 331);
            this._timeline.TabIndex = 0;
            // previewAdvanceContextMenu
            this.previewAdvanceContextMenu.Name = "previewAdvanceContextMenu";
            this.previewAdvanceContextMenu.Size = new System.Drawing.Size(61, 4);
            // menuStrip1
            this.menuStrip1.BackColor = System.Drawing.Color.White;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.previewTopMenuItem,
            this.viewMenuItem,
            this.toolsMenuItem,
            this.helpMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(1049, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // fileMenuItem
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileNewMenuItem,
            this.fileOpenMenuItem,
            this.fileCloseMenuItem,
            this.fileRefreshMenuItem,
            this.saveToolStripMenuItem,
            this.fileSaveAsMenuItem,
            this.fileExportDatabaseMenuItem,
            this.fileLogoffZalvatroCloudMenuItem,
            this.fileMenuSeparator1,
            this.fileExitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileMenuItem.Text = "&File";
            // fileNewMenuItem
            this.fileNewMenuItem.Name = "fileNewMenuItem";
            this.fileNewMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.fileNewMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileNewMenuItem.Text = "&New...";
            this.fileNewMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.fileNewMenuItem.Click += new System.EventHandler(this.NewToolStripMenuItem_Click);
            // fileOpenMenuItem
            this.fileOpenMenuItem.Name = "fileOpenMenuItem";
            this.fileOpenMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.fileOpenMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileOpenMenuItem.Text = "&Open...";
            this.fileOpenMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.fileOpenMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItem_Click);
            // fileCloseMenuItem
            this.fileCloseMenuItem.Name = "fileCloseMenuItem";
            this.fileCloseMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W)));
            this.fileCloseMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileCloseMenuItem.Text = "&Close";
            this.fileCloseMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.fileCloseMenuItem.Click += new System.EventHandler(this.FileCloseMenuItem_Click);
            // fileRefreshMenuItem
            this.fileRefreshMenuItem.Name = "fileRefreshMenuItem";
            this.fileRefreshMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.fileRefreshMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileRefreshMenuItem.Text = "&Refresh";
            this.fileRefreshMenuItem.Click += new System.EventHandler(this.FileRefreshMenuItem_Click);
            // saveToolStripMenuItem
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.saveToolStripMenuItem.Text = "&Save";
            this.saveToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveToolStripMenuItem_Click);
            // fileSaveAsMenuItem
            this.fileSaveAsMenuItem.Name = "fileSaveAsMenuItem";
            this.fileSaveAsMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileSaveAsMenuItem.Text = "Save &As...";
            this.fileSaveAsMenuItem.Click += new System.EventHandler(this.SaveAsToolStripMenuItem_Click);
            // fileExportDatabaseMenuItem
            this.fileExportDatabaseMenuItem.Name = "fileExportDatabaseMenuItem";
            this.fileExportDatabaseMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileExportDatabaseMenuItem.Text = "Export &Database to File...";
            this.fileExportDatabaseMenuItem.Click += new System.EventHandler(this.FileExportDatabaseMenuItem_Click);
            // fileLogoffZalvatroCloudMenuItem
            this.fileLogoffZalvatroCloudMenuItem.Name = "fileLogoffZalvatroCloudMenuItem";
            this.fileLogoffZalvatroCloudMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileLogoffZalvatroCloudMenuItem.Text = "&Log Off ZALVATRO Cloud...";
            this.fileLogoffZalvatroCloudMenuItem.Click += new System.EventHandler(this.FileLogoffZalvatroCloudMenuItem_Click);
            // fileMenuSeparator1
            this.fileMenuSeparator1.Name = "fileMenuSeparator1";
            this.fileMenuSeparator1.Size = new System.Drawing.Size(200, 6);
            // fileExitMenuItem
            this.fileExitMenuItem.Name = "fileExitMenuItem";
            this.fileExitMenuItem.Size = new System.Drawing.Size(203, 22);
            this.fileExitMenuItem.Text = "E&xit";
            this.fileExitMenuItem.Click += new System.EventHandler(this.FileExitMenuItem_Click);
            // previewTopMenuItem
            this.previewTopMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.previewMenuItem,
            this.previewCacheMenuItem,
            this.templateLayoutMenuItem,
            this.networkMonitorMenuItem});
            this.previewTopMenuItem.Name = "previewTopMenuItem";
            this.previewTopMenuItem.Size = new System.Drawing.Size(60, 20);
            this.previewTopMenuItem.Text = "&Preview";
            // previewMenuItem
            this.previewMenuItem.Name = "previewMenuItem";
            this.previewMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Space)));
            this.previewMenuItem.Size = new System.Drawing.Size(265, 22);
            this.previewMenuItem.Text = "&Preview";
            this.previewMenuItem.Click += new System.EventHandler(this.NetworkPreviewMenuItem_Click);
            // previewCacheMenuItem
            this.previewCacheMenuItem.Name = "previewCacheMenuItem";
            this.previewCacheMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Space)));
            this.previewCacheMenuItem.Size = new System.Drawing.Size(265, 22);
            this.previewCacheMenuItem.Text = "&Clear and Preview";
            this.previewCacheMenuItem.Click += new System.EventHandler(this.NetworkPreviewCacheMenuItem_Click);
            // templateLayoutMenuItem
            this.templateLayoutMenuItem.Name = "templateLayoutMenuItem";
            this.templateLayoutMenuItem.Size = new System.Drawing.Size(265, 22);
            this.templateLayoutMenuItem.Text = "&Template Layout";
            this.templateLayoutMenuItem.Click += new System.EventHandler(this.NetworkTemplateLayoutMenuItem_Click);
            // networkMonitorMenuItem
            this.networkMonitorMenuItem.Name = "networkMonitorMenuItem";
            this.networkMonitorMenuItem.Size = new System.Drawing.Size(265, 22);
            this.networkMonitorMenuItem.Text = "Network &Monitor";
            this.networkMonitorMenuItem.Click += new System.EventHandler(this.NetworkMonitorMenuItem_Click);
            // viewMenuItem
            this.viewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewShowAllMenuItem,
            this.viewContentMenuItem,
            this.viewTemplatesMenuItem,
            this.viewAppsMenuItem,
            this.viewUsersMenuItem,
            this.viewGroupsMenuItem,
            this.viewMenuSeparator3,
            this.viewResetWorkspaceMenuItem,
            this.viewMenuSeparator1,
            this.viewHistoryMenuItem});
            this.viewMenuItem.Name = "viewMenuItem";
            this.viewMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewMenuItem.Text = "&View";
            this.viewMenuItem.DropDownOpening += new System.EventHandler(this.ViewMenuItem_DropDownOpening);
            // viewShowAllMenuItem
            this.viewShowAllMenuItem.Name = "viewShowAllMenuItem";
            this.viewShowAllMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewShowAllMenuItem.Text = "&Show All";
            this.viewShowAllMenuItem.Click += new System.EventHandler(this.ToolsShowAllPanesToolStripMenuItem_Click);
            // viewContentMenuItem
            this.viewContentMenuItem.Checked = true;
            this.viewContentMenuItem.CheckOnClick = true;
            this.viewContentMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewContentMenuItem.Name = "viewContentMenuItem";
            this.viewContentMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewContentMenuItem.Text = "&Content";
            this.viewContentMenuItem.Click += new System.EventHandler(this.ViewContentToolStripMenuItem_Click);
            // viewTemplatesMenuItem
            this.viewTemplatesMenuItem.Checked = true;
            this.viewTemplatesMenuItem.CheckOnClick = true;
            this.viewTemplatesMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewTemplatesMenuItem.Name = "viewTemplatesMenuItem";
            this.viewTemplatesMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewTemplatesMenuItem.Text = "&Templates";
            this.viewTemplatesMenuItem.Click += new System.EventHandler(this.ViewTemplatesToolStripMenuItem_Click);
            // viewAppsMenuItem
            this.viewAppsMenuItem.Checked = true;
            this.viewAppsMenuItem.CheckOnClick = true;
            this.viewAppsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewAppsMenuItem.Name = "viewAppsMenuItem";
            this.viewAppsMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewAppsMenuItem.Text = "&Apps";
            this.viewAppsMenuItem.Click += new System.EventHandler(this.ViewAppsToolStripMenuItem_Click);
            // viewUsersMenuItem
            this.viewUsersMenuItem.Checked = true;
            this.viewUsersMenuItem.CheckOnClick = true;
            this.viewUsersMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewUsersMenuItem.Name = "viewUsersMenuItem";
            this.viewUsersMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewUsersMenuItem.Text = "&Users";
            this.viewUsersMenuItem.Click += new System.EventHandler(this.ViewUsersToolStripMenuItem_Click);
            // viewGroupsMenuItem
            this.viewGroupsMenuItem.Checked = true;
            this.viewGroupsMenuItem.CheckOnClick = true;
            this.viewGroupsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewGroupsMenuItem.Name = "viewGroupsMenuItem";
            this.viewGroupsMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewGroupsMenuItem.Text = "&Groups";
            this.viewGroupsMenuItem.Click += new System.EventHandler(this.ViewGroupsToolStripMenuItem_Click);
            // viewMenuSeparator3
            this.viewMenuSeparator3.Name = "viewMenuSeparator3";
            this.viewMenuSeparator3.Size = new System.Drawing.Size(160, 6);
            // viewResetWorkspaceMenuItem
            this.viewResetWorkspaceMenuItem.Name = "viewResetWorkspaceMenuItem";
            this.viewResetWorkspaceMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewResetWorkspaceMenuItem.Text = "&Reset Workspace";
            this.viewResetWorkspaceMenuItem.Click += new System.EventHandler(this.ViewResetWorkspaceMenuItem_Click);
            // viewMenuSeparator1
            this.viewMenuSeparator1.Name = "viewMenuSeparator1";
            this.viewMenuSeparator1.Size = new System.Drawing.Size(160, 6);
            // viewHistoryMenuItem
            this.viewHistoryMenuItem.Name = "viewHistoryMenuItem";
            this.viewHistoryMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.H)));
            this.viewHistoryMenuItem.Size = new System.Drawing.Size(163, 22);
            this.viewHistoryMenuItem.Text = "&History";
            this.viewHistoryMenuItem.Click += new System.EventHandler(this.ViewHistoryMenuItem_Click);
            // toolsMenuItem
            this.toolsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolsReportsMenuItem,
            this.toolsEffectiveLocalTimeMenuItem,
            this.toolsFindMenuItem,
            this.toolsFindExpiredItemsMenuItem,
            this.toolsFindFromConditionsMenuItem,
            this.toolsFindFromResourcesMenuItem,
            this.toolsWorkflowTasks,
            this.toolsTestPermissionsMenuItem,
            this.toolsSendReaderIdMenuItem,
            this.toolsMenuSeparator1,
            this.toolsSettingsMenuItem,
            this.databaseSettingsToolStripMenuItem,
            this.pluginSettingsToolStripMenuItem});
            this.toolsMenuItem.Name = "toolsMenuItem";
            this.toolsMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsMenuItem.Text = "T&ools";
            this.toolsMenuItem.DropDownOpening += new System.EventHandler(this.ToolsMenuItem_DropDownOpening);
            // toolsReportsMenuItem
            this.toolsReportsMenuItem.Name = "toolsReportsMenuItem";
            this.toolsReportsMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsReportsMenuItem.Text = "&Reports";
            this.toolsReportsMenuItem.Click += new System.EventHandler(this.ReportsToolStripMenuItem_Click);
            // toolsEffectiveLocalTimeMenuItem
            this.toolsEffectiveLocalTimeMenuItem.Name = "toolsEffectiveLocalTimeMenuItem";
            this.toolsEffectiveLocalTimeMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsEffectiveLocalTimeMenuItem.Text = "&Effective Local Time";
            this.toolsEffectiveLocalTimeMenuItem.Click += new System.EventHandler(this.EffectiveLocalTimeToolStripMenuItem_Click);
            // toolsFindMenuItem
            this.toolsFindMenuItem.Name = "toolsFindMenuItem";
            this.toolsFindMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.toolsFindMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsFindMenuItem.Text = "&Find...";
            this.toolsFindMenuItem.Click += new System.EventHandler(this.ToolsFindToolStripMenuItem_Click);
            // toolsFindExpiredItemsMenuItem
            this.toolsFindExpiredItemsMenuItem.Name = "toolsFindExpiredItemsMenuItem";
            this.toolsFindExpiredItemsMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsFindExpiredItemsMenuItem.Text = "Find E&xpired Content";
            this.toolsFindExpiredItemsMenuItem.Click += new System.EventHandler(this.ToolsFindExpiredToolStripMenuItem_Click);
            // toolsFindFromConditionsMenuItem
            this.toolsFindFromConditionsMenuItem.Name = "toolsFindFromConditionsMenuItem";
            this.toolsFindFromConditionsMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsFindFromConditionsMenuItem.Text = "Find From &Conditions";
            this.toolsFindFromConditionsMenuItem.Click += new System.EventHandler(this.ToolsFindFromConditionsMenuItem_Click);
            // toolsFindFromResourcesMenuItem
            this.toolsFindFromResourcesMenuItem.Name = "toolsFindFromResourcesMenuItem";
            this.toolsFindFromResourcesMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsFindFromResourcesMenuItem.Text = "Find From &Resources";
            this.toolsFindFromResourcesMenuItem.Click += new System.EventHandler(this.ToolsFindFromVariablesMenuItem_Click);
            // toolsWorkflowTasks
            this.toolsWorkflowTasks.Name = "toolsWorkflowTasks";
            this.toolsWorkflowTasks.Size = new System.Drawing.Size(189, 22);
            this.toolsWorkflowTasks.Text = "&Workflow Tasks";
            this.toolsWorkflowTasks.Click += new System.EventHandler(this.ToolsWorkflowTasks_Click);
            // toolsTestPermissionsMenuItem
            this.toolsTestPermissionsMenuItem.Name = "toolsTestPermissionsMenuItem";
            this.toolsTestPermissionsMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsTestPermissionsMenuItem.Text = "Test Per&missions...";
            this.toolsTestPermissionsMenuItem.Click += new System.EventHandler(this.ToolsTestPermissionsMenuItem_Click);
            // toolsSendReaderIdMenuItem
            this.toolsSendReaderIdMenuItem.Name = "toolsSendReaderIdMenuItem";
            this.toolsSendReaderIdMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsSendReaderIdMenuItem.Text = "&Send Reader ID...";
            this.toolsSendReaderIdMenuItem.Click += new System.EventHandler(this.ToolsSendBarCodeMenuItem_Click);
            // toolsMenuSeparator1
            this.toolsMenuSeparator1.Name = "toolsMenuSeparator1";
            this.toolsMenuSeparator1.Size = new System.Drawing.Size(186, 6);
            // toolsSettingsMenuItem
            this.toolsSettingsMenuItem.Name = "toolsSettingsMenuItem";
            this.toolsSettingsMenuItem.Size = new System.Drawing.Size(189, 22);
            this.toolsSettingsMenuItem.Text = "Application Se&ttings";
            this.toolsSettingsMenuItem.Click += new System.EventHandler(this.SettingsToolStripMenuItem_Click);
            // databaseSettingsToolStripMenuItem
            this.databaseSettingsToolStripMenuItem.Name = "databaseSettingsToolStripMenuItem";
            this.databaseSettingsToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.databaseSettingsToolStripMenuItem.Text = "&Database Settings";
            this.databaseSettingsToolStripMenuItem.Click += new System.EventHandler(this.DatabaseSettingsToolStripMenuItem_Click);
            // pluginSettingsToolStripMenuItem
            this.pluginSettingsToolStripMenuItem.Name = "pluginSettingsToolStripMenuItem";
            this.pluginSettingsToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.pluginSettingsToolStripMenuItem.Text = "&Plugin Settings";
            // helpMenuItem
            this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._helpUsersGuideMenuItem,
            this._helpReleaseNotesMenuItem,
            this._helpProductDetailsMenuItem,
            this._helpMenuSeparator1,
            this._helpAboutMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpMenuItem.Text = "&Help";
            // _helpUsersGuideMenuItem
            this._helpUsersGuideMenuItem.Name = "_helpUsersGuideMenuItem";
            this._helpUsersGuideMenuItem.Size = new System.Drawing.Size(154, 22);
            this._helpUsersGuideMenuItem.Text = "&User's Guide";
            this._helpUsersGuideMenuItem.Click += new System.EventHandler(this.HelpUsersGuideMenuItem_Click);
            // _helpReleaseNotesMenuItem
            this._helpReleaseNotesMenuItem.Name = "_helpReleaseNotesMenuItem";
            this._helpReleaseNotesMenuItem.Size = new System.Drawing.Size(154, 22);
            this._helpReleaseNotesMenuItem.Text = "&Release Notes";
            this._helpReleaseNotesMenuItem.Click += new System.EventHandler(this.HelpReleaseNotesMenuItem_Click);
            // _helpProductDetailsMenuItem
            this._helpProductDetailsMenuItem.Name = "_helpProductDetailsMenuItem";
            this._helpProductDetailsMenuItem.Size = new System.Drawing.Size(154, 22);
            this._helpProductDetailsMenuItem.Text = "&Product Details";
            this._helpProductDetailsMenuItem.Click += new System.EventHandler(this.HelpProductDetailsMenuItem_Click);
            // _helpMenuSeparator1
            this._helpMenuSeparator1.Name = "_helpMenuSeparator1";
            this._helpMenuSeparator1.Size = new System.Drawing.Size(151, 6);
            // _helpAboutMenuItem
            this._helpAboutMenuItem.Name = "_helpAboutMenuItem";
            this._helpAboutMenuItem.Size = new System.Drawing.Size(154, 22);
            this._helpAboutMenuItem.Text = "&About";
            this._helpAboutMenuItem.Click += new System.EventHandler(this.HelpAboutMenuItem_Click);
            // treeGridContextMenu
            this.treeGridContextMenu.Name = "treeGridContextMenu";
            this.treeGridContextMenu.Size = new System.Drawing.Size(61, 4);
            // treeGridDragDropContextMenu
            this.treeGridDragDropContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.treeGridDragDropContextMenuPasteChild,
            this.treeGridDragDropContextMenuPasteSibling,
            this.treeGridDragDropContextMenuSeparator1,
            this.treeGridDragDropContextMenuCancel});
            this.treeGridDragDropContextMenu.Name = "treeGridDragDropContextMenu";
            this.treeGridDragDropContextMenu.Size = new System.Drawing.Size(138, 76);
            // treeGridDragDropContextMenuPasteChild
            this.treeGridDragDropContextMenuPasteChild.Name = "treeGridDragDropContextMenuPasteChild";
            this.treeGridDragDropContextMenuPasteChild.Size = new System.Drawing.Size(137, 22);
            this.treeGridDragDropContextMenuPasteChild.Text = "Paste &Into";
            this.treeGridDragDropContextMenuPasteChild.Click += new System.EventHandler(this.TreeGridDragDropContextMenuPasteChild_Click);
            // treeGridDragDropContextMenuPasteSibling
            this.treeGridDragDropContextMenuPasteSibling.Name = "treeGridDragDropContextMenuPasteSibling";
            this.treeGridDragDropContextMenuPasteSibling.Size = new System.Drawing.Size(137, 22);
            this.treeGridDragDropContextMenuPasteSibling.Text = "Paste &Below";
            this.treeGridDragDropContextMenuPasteSibling.Click += new System.EventHandler(this.TreeGridDragDropContextMenuPasteSibling_Click);
            // treeGridDragDropContextMenuSeparator1
            this.treeGridDragDropContextMenuSeparator1.Name = "treeGridDragDropContextMenuSeparator1";
            this.treeGridDragDropContextMenuSeparator1.Size = new System.Drawing.Size(134, 6);
            // treeGridDragDropContextMenuCancel
            this.treeGridDragDropContextMenuCancel.Name = "treeGridDragDropContextMenuCancel";
            this.treeGridDragDropContextMenuCancel.Size = new System.Drawing.Size(137, 22);
            this.treeGridDragDropContextMenuCancel.Text = "C&ancel";
            this.treeGridDragDropContextMenuCancel.Click += new System.EventHandler(this.TreeGridDragDropContextMenuCancel_Click);
            // ultraDockManager1
            this.ultraDockManager1.BorderStyleSplitterBars = Infragistics.Win.UIElementBorderStyle.None;
            this.ultraDockManager1.CaptionButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsXPCommand;
            this.ultraDockManager1.CompressUnpinnedTabs = false;
            appearance5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            appearance5.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance5.BorderColor = System.Drawing.Color.Gainsboro;
            this.ultraDockManager1.DefaultGroupSettings.TabAreaAppearance = appearance5;
            this.ultraDockManager1.DefaultGroupSettings.TabLocation = Infragistics.Win.UltraWinDock.Location.Bottom;
            this.ultraDockManager1.DefaultGroupSettings.TabStyle = Infragistics.Win.UltraWinTabs.TabStyle.Office2007Ribbon;
            appearance6.BackColor = System.Drawing.Color.White;
            appearance6.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance6.ForeColor = System.Drawing.Color.Black;
            this.ultraDockManager1.DefaultPaneSettings.ActiveCaptionAppearance = appearance6;
            appearance7.BackColor = System.Drawing.Color.White;
            appearance7.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance7.FontData.BoldAsString = "True";
            this.ultraDockManager1.DefaultPaneSettings.ActiveTabAppearance = appearance7;
            this.ultraDockManager1.DefaultPaneSettings.AllowPin = Infragistics.Win.DefaultableBoolean.False;
            appearance8.BackColor = System.Drawing.Color.White;
            appearance8.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance8.ForeColor = System.Drawing.Color.Black;
            this.ultraDockManager1.DefaultPaneSettings.CaptionAppearance = appearance8;
            appearance9.BackColor = System.Drawing.Color.White;
            appearance9.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance9.FontData.BoldAsString = "True";
            this.ultraDockManager1.DefaultPaneSettings.SelectedTabAppearance = appearance9;
            appearance10.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(236)))), ((int)(((byte)(237)))));
            appearance10.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance10.BorderColor = System.Drawing.Color.Gainsboro;
            appearance10.TextHAlignAsString = "Left";
            this.ultraDockManager1.DefaultPaneSettings.TabAppearance = appearance10;
            splitHorzContDockAreaPane1.ChildPaneStyle = Infragistics.Win.UltraWinDock.ChildPaneStyle.HorizontalSplit;
            splitHorzContDockAreaPane1.FloatingLocation = new System.Drawing.Point(387, 239);
            dockableGroupPane3.ChildPaneStyle = Infragistics.Win.UltraWinDock.ChildPaneStyle.TabGroup;
            dockableControlPane3.Control = this._contentGridControl;
            dockableControlPane3.FlyoutSize = new System.Drawing.Size(-1, 148);
            dockableControlPane3.Key = ContentPaneKey;
            dockableControlPane3.MinimumSize = new System.Drawing.Size(250, 150);
            dockableControlPane3.OriginalControlBounds = new System.Drawing.Rectangle(0, 287, 601, 130);
            appearance11.ImageBackground = global::ContentManager.UI.Properties.Resources.ContentTab;
            appearance11.ImageBackgroundStyle = Infragistics.Win.ImageBackgroundStyle.Stretched;
            dockableControlPane3.Settings.TabAppearance = appearance11;
            dockableControlPane3.Settings.TabWidth = 92;
            dockableControlPane3.Size = new System.Drawing.Size(100, 100);
            dockableControlPane3.Text = @"Content";
            dockableControlPane3.TextTab = @" ";
            dockableControlPane4.Control = this._templateGridControl;
            dockableControlPane4.FlyoutSize = new System.Drawing.Size(-1, 168);
            dockableControlPane4.Key = TemplatesPaneKey;
            dockableControlPane4.MinimumSize = new System.Drawing.Size(250, 150);
            dockableControlPane4.OriginalControlBounds = new System.Drawing.Rectangle(12, 423, 601, 130);
            appearance12.ImageBackground = global::ContentManager.UI.Properties.Resources.TemplatesTab;
            appearance12.ImageBackgroundStyle = Infragistics.Win.ImageBackgroundStyle.Stretched;
            dockableControlPane4.Settings.TabAppearance = appearance12;
            dockableControlPane4.Settings.TabWidth = 102;
            dockableControlPane4.Size = new System.Drawing.Size(100, 100);
            dockableControlPane4.Text = @"Templates";
            dockableControlPane4.TextTab = @" ";
            dockableControlPane5.Control = this._appsControl;
            dockableControlPane5.FlyoutSize = new System.Drawing.Size(-1, 168);
            dockableControlPane5.Key = AppsPaneKey;
            dockableControlPane5.MinimumSize = new System.Drawing.Size(250, 150);
            dockableControlPane5.OriginalControlBounds = new System.Drawing.Rectangle(12, 423, 601, 130);
            appearance13.ImageBackground = global::ContentManager.UI.Properties.Resources.AppsTab;
            appearance13.ImageBackgroundStyle = Infragistics.Win.ImageBackgroundStyle.Stretched;
            dockableControlPane5.Settings.TabAppearance = appearance13;
            dockableControlPane5.Settings.TabWidth = 72;
            dockableControlPane5.Size = new System.Drawing.Size(100, 100);
            dockableControlPane5.Text = @"Apps";
            dockableControlPane5.TextTab = @" ";
            dockableControlPane6.Closed = true;
            dockableControlPane6.Control = this._userGridControl;
            dockableControlPane6.FlyoutSize = new System.Drawing.Size(-1, 168);
            dockableControlPane6.Key = UsersPaneKey;
            dockableControlPane6.MinimumSize = new System.Drawing.Size(250, 150);
            dockableControlPane6.OriginalControlBounds = new System.Drawing.Rectangle(425, 386, 692, 392);
            appearance14.ImageBackground = global::ContentManager.UI.Properties.Resources.UsersTab;
            appearance14.ImageBackgroundStyle = Infragistics.Win.ImageBackgroundStyle.Stretched;
            dockableControlPane6.Settings.TabAppearance = appearance14;
            dockableControlPane6.Settings.TabWidth = 74;
            dockableControlPane6.Size = new System.Drawing.Size(100, 100);
            dockableControlPane6.Text = @"Users";
            dockableControlPane6.TextTab = @" ";
            dockableControlPane7.Closed = true;
            dockableControlPane7.Control = this._groupGridControl;
            dockableControlPane7.FlyoutSize = new System.Drawing.Size(-1, 168);
            dockableControlPane7.Key = GroupsPaneKey;
            dockableControlPane7.MinimumSize = new System.Drawing.Size(250, 150);
            dockableControlPane7.OriginalControlBounds = new System.Drawing.Rectangle(12, 423, 601, 130);
            appearance15.ImageBackground = global::ContentManager.UI.Properties.Resources.GroupsTab;
            appearance15.ImageBackgroundStyle = Infragistics.Win.ImageBackgroundStyle.Stretched;
            dockableControlPane7.Settings.TabAppearance = appearance15;
            dockableControlPane7.Settings.TabWidth = 87;
            dockableControlPane7.Size = new System.Drawing.Size(100, 100);
            dockableControlPane7.Text = @"Groups";
            dockableControlPane7.TextTab = @" ";
            dockableGroupPane3.Panes.AddRange(new Infragistics.Win.UltraWinDock.DockablePaneBase[] {
            dockableControlPane3,
            dockableControlPane4,
            dockableControlPane5,
            dockableControlPane6,
            dockableControlPane7});
            dockableGroupPane3.Size = new System.Drawing.Size(200, 632);
            dockableControlPane8.Control = this.splitContainer1;
            dockableControlPane8.FlyoutSize = new System.Drawing.Size(758, -1);
            dockableControlPane8.Key = TimelinePaneKey;
            dockableControlPane8.MinimumSize = new System.Drawing.Size(1, 1);
            dockableControlPane8.OriginalControlBounds = new System.Drawing.Rectangle(101, 105, 786, 351);
            dockableControlPane8.Settings.AllowClose = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.AllowDragging = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.AllowMaximize = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.AllowMinimize = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.AllowPin = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Settings.ShowCaption = Infragistics.Win.DefaultableBoolean.False;
            dockableControlPane8.Size = new System.Drawing.Size(600, 207);
            dockableControlPane8.Text = @"Content/Timeline";
            splitHorzContDockAreaPane1.Panes.AddRange(new Infragistics.Win.UltraWinDock.DockablePaneBase[] {
            dockableGroupPane3,
            dockableControlPane8});
            splitHorzContDockAreaPane1.SelectedTabIndex = 1;
            splitHorzContDockAreaPane1.Size = new System.Drawing.Size(1049, 712);
            splitHorzContDockAreaPane1.UnfilledSize = new System.Drawing.Size(899, 632);
            this.ultraDockManager1.DockAreas.AddRange(new Infragistics.Win.UltraWinDock.DockAreaPane[] {
            splitHorzContDockAreaPane1});
            this.ultraDockManager1.DragWindowColor = System.Drawing.Color.Gainsboro;
            this.ultraDockManager1.HostControl = this;
            this.ultraDockManager1.ImageSizeCaption = new System.Drawing.Size(0, 28);
            this.ultraDockManager1.ImageSizeTab = new System.Drawing.Size(16, 30);
            this.ultraDockManager1.LayoutStyle = Infragistics.Win.UltraWinDock.DockAreaLayoutStyle.FillContainer;
            this.ultraDockManager1.SettingsKey = "MainForm.ultraDockManager1";
            appearance16.BackColor = System.Drawing.Color.Gainsboro;
            this.ultraDockManager1.SplitterBarAppearance = appearance16;
            this.ultraDockManager1.SplitterBarWidth = 2;
            this.ultraDockManager1.UnpinnedTabAreaAppearance = appearance16;
            this.ultraDockManager1.WindowStyle = Infragistics.Win.UltraWinDock.WindowStyle.Office2007Ribbon;
            // _MainFormUnpinnedTabAreaLeft
            this._MainFormUnpinnedTabAreaLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this._MainFormUnpinnedTabAreaLeft.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this._MainFormUnpinnedTabAreaLeft.Location = new System.Drawing.Point(0, 24);
            this._MainFormUnpinnedTabAreaLeft.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._MainFormUnpinnedTabAreaLeft.Name = "_MainFormUnpinnedTabAreaLeft";
            this._MainFormUnpinnedTabAreaLeft.Owner = this.ultraDockManager1;
            this._MainFormUnpinnedTabAreaLeft.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._MainFormUnpinnedTabAreaLeft.Size = new System.Drawing.Size(0, 736);
            this._MainFormUnpinnedTabAreaLeft.TabIndex = 3;
            // _MainFormUnpinnedTabAreaRight
            this._MainFormUnpinnedTabAreaRight.Dock = System.Windows.Forms.DockStyle.Right;
            this._MainFormUnpinnedTabAreaRight.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this._MainFormUnpinnedTabAreaRight.Location = new System.Drawing.Point(1049, 24);
            this._MainFormUnpinnedTabAreaRight.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._MainFormUnpinnedTabAreaRight.Name = "_MainFormUnpinnedTabAreaRight";
            this._MainFormUnpinnedTabAreaRight.Owner = this.ultraDockManager1;
            this._MainFormUnpinnedTabAreaRight.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._MainFormUnpinnedTabAreaRight.Size = new System.Drawing.Size(0, 736);
            this._MainFormUnpinnedTabAreaRight.TabIndex = 4;
            // _MainFormUnpinnedTabAreaTop
            this._MainFormUnpinnedTabAreaTop.Dock = System.Windows.Forms.DockStyle.Top;
            this._MainFormUnpinnedTabAreaTop.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this._MainFormUnpinnedTabAreaTop.Location = new System.Drawing.Point(0, 24);
            this._MainFormUnpinnedTabAreaTop.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._MainFormUnpinnedTabAreaTop.Name = "_MainFormUnpinnedTabAreaTop";
            this._MainFormUnpinnedTabAreaTop.Owner = this.ultraDockManager1;
            this._MainFormUnpinnedTabAreaTop.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._MainFormUnpinnedTabAreaTop.Size = new System.Drawing.Size(1049, 0);
            this._MainFormUnpinnedTabAreaTop.TabIndex = 5;
            // _MainFormUnpinnedTabAreaBottom
            this._MainFormUnpinnedTabAreaBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._MainFormUnpinnedTabAreaBottom.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this._MainFormUnpinnedTabAreaBottom.Location = new System.Drawing.Point(0, 760);
            this._MainFormUnpinnedTabAreaBottom.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._MainFormUnpinnedTabAreaBottom.Name = "_MainFormUnpinnedTabAreaBottom";
            this._MainFormUnpinnedTabAreaBottom.Owner = this.ultraDockManager1;
            this._MainFormUnpinnedTabAreaBottom.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._MainFormUnpinnedTabAreaBottom.Size = new System.Drawing.Size(1049, 0);
            this._MainFormUnpinnedTabAreaBottom.TabIndex = 6;
            // _MainFormAutoHideControl
            this._MainFormAutoHideControl.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this._MainFormAutoHideControl.Location = new System.Drawing.Point(0, 32);
            this._MainFormAutoHideControl.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this._MainFormAutoHideControl.Name = "_MainFormAutoHideControl";
            this._MainFormAutoHideControl.Owner = this.ultraDockManager1;
            this._MainFormAutoHideControl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._MainFormAutoHideControl.Size = new System.Drawing.Size(18, 841);
            this._MainFormAutoHideControl.TabIndex = 7;
            // dockableWindow1
            this.dockableWindow1.Controls.Add(this._contentGridControl);
            this.dockableWindow1.Location = new System.Drawing.Point(0, 36);
            this.dockableWindow1.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow1.Name = "dockableWindow1";
            this.dockableWindow1.Owner = this.ultraDockManager1;
            this.dockableWindow1.Size = new System.Drawing.Size(262, 700);
            this.dockableWindow1.TabIndex = 11;
            // dockableWindow6
            this.dockableWindow6.Controls.Add(this._templateGridControl);
            this.dockableWindow6.Location = new System.Drawing.Point(-10000, 36);
            this.dockableWindow6.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow6.Name = "dockableWindow6";
            this.dockableWindow6.Owner = this.ultraDockManager1;
            this.dockableWindow6.Size = new System.Drawing.Size(232, 700);
            this.dockableWindow6.TabIndex = 12;
            // windowDockingArea6
            this.windowDockingArea6.Controls.Add(this.dockableWindow5);
            this.windowDockingArea6.Controls.Add(this.dockableWindow8);
            this.windowDockingArea6.Controls.Add(this.dockableWindow9);
            this.windowDockingArea6.Controls.Add(this.dockableWindow7);
            this.windowDockingArea6.Controls.Add(this.dockableWindow6);
            this.windowDockingArea6.Controls.Add(this.dockableWindow1);
            this.windowDockingArea6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.windowDockingArea6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.windowDockingArea6.Location = new System.Drawing.Point(0, 24);
            this.windowDockingArea6.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.windowDockingArea6.Name = "windowDockingArea6";
            this.windowDockingArea6.Owner = this.ultraDockManager1;
            this.windowDockingArea6.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.windowDockingArea6.Size = new System.Drawing.Size(1049, 736);
            this.windowDockingArea6.TabIndex = 0;
            // dockableWindow5
            this.dockableWindow5.Controls.Add(this._appsControl);
            this.dockableWindow5.Location = new System.Drawing.Point(-10000, 36);
            this.dockableWindow5.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow5.Name = "dockableWindow5";
            this.dockableWindow5.Owner = this.ultraDockManager1;
            this.dockableWindow5.Size = new System.Drawing.Size(262, 700);
            this.dockableWindow5.TabIndex = 13;
            // dockableWindow8
            this.dockableWindow8.Controls.Add(this._userGridControl);
            this.dockableWindow8.Location = new System.Drawing.Point(-10000, 621);
            this.dockableWindow8.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow8.Name = "dockableWindow8";
            this.dockableWindow8.Owner = this.ultraDockManager1;
            this.dockableWindow8.Size = new System.Drawing.Size(1104, 222);
            this.dockableWindow8.TabIndex = 14;
            // dockableWindow9
            this.dockableWindow9.Controls.Add(this._groupGridControl);
            this.dockableWindow9.Location = new System.Drawing.Point(-10000, 0);
            this.dockableWindow9.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow9.Name = "dockableWindow9";
            this.dockableWindow9.Owner = this.ultraDockManager1;
            this.dockableWindow9.Size = new System.Drawing.Size(1104, 571);
            this.dockableWindow9.TabIndex = 15;
            // dockableWindow7
            this.dockableWindow7.Controls.Add(this.splitContainer1);
            this.dockableWindow7.Location = new System.Drawing.Point(264, 0);
            this.dockableWindow7.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.dockableWindow7.Name = "dockableWindow7";
            this.dockableWindow7.Owner = this.ultraDockManager1;
            this.dockableWindow7.Size = new System.Drawing.Size(785, 736);
            this.dockableWindow7.TabIndex = 16;
            // _statusStrip
            this._statusStrip.BackColor = System.Drawing.Color.White;
            this._statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._mainStatusLabel});
            this._statusStrip.Location = new System.Drawing.Point(0, 760);
            this._statusStrip.Name = "_statusStrip";
            this._statusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this._statusStrip.ShowItemToolTips = true;
            this._statusStrip.Size = new System.Drawing.Size(1049, 22);
            this._statusStrip.SizingGrip = false;
            this._statusStrip.TabIndex = 10;
            this._statusStrip.Text = "_statusStrip";
            // _mainStatusLabel
            this._mainStatusLabel.Name = "_mainStatusLabel";
            this._mainStatusLabel.Size = new System.Drawing.Size(0, 17);
            // MainForm
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(222)))), ((int)(((byte)(227)))));
            this.ClientSize = new System.Drawing.Size(1049, 782);
            this.Controls.Add(this._MainFormAutoHideControl);
            this.Controls.Add(this.windowDockingArea6);
            this.Controls.Add(this._MainFormUnpinnedTabAreaBottom);
            this.Controls.Add(this._MainFormUnpinnedTabAreaTop);
            this.Controls.Add(this._MainFormUnpinnedTabAreaRight);
            this.Controls.Add(this._MainFormUnpinnedTabAreaLeft);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this._statusStrip);
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MinimumSize = new System.Drawing.Size(697, 456);
            this.Name = "MainForm";
            this.Text = "Content Experience Builder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this._networkToolStrip.ResumeLayout(false);
            this._networkToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._treeGrid)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.treeGridDragDropContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).EndInit();
            this.dockableWindow1.ResumeLayout(false);
            this.dockableWindow6.ResumeLayout(false);
            this.windowDockingArea6.ResumeLayout(false);
            this.dockableWindow5.ResumeLayout(false);
            this.dockableWindow8.ResumeLayout(false);
            this.dockableWindow9.ResumeLayout(false);
            this.dockableWindow7.ResumeLayout(false);
            this._statusStrip.ResumeLayout(false);
            this._statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
    } 
  } 
}
