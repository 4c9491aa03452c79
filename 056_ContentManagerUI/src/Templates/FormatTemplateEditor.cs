/*
 * Hosts a scaled, interactive canvas for editing a copy of a FormatTemplate: Read clones the
 * template, builds one FormatTemplateRegionEditor per region and sizes everything by
 * TemplateScale, and Write copies the edited clone back into a target template. Region editors are
 * kept in _regionEditors sorted by ascending ZIndex, and that order drives both painting and click
 * hit-testing. One RectTracker, created on the first selection, marks the selected editor; its
 * drag and resize results are divided by TemplateScale back into region coordinates, while arrow
 * keys nudge the region itself. Snapping mode, grid size and scale are pushed into the tracker by
 * CheckRegionTracker whenever one of them changes. A background colour and an asynchronously
 * downloaded background image are painted beneath the regions, and list and selection changes are
 * raised through RegionListChanged and SelectedRegionChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Forms.Controls;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ContentManager.Services;
using ContentManager.UI.Utilities;
using Signage;

namespace ContentManager.UI.Templates
{
	public partial class FormatTemplateEditor : Control
	{
		/// <summary>
		/// The template passed to Read, kept only for reference; edits go to _workingTemplate and
		/// reach a target only through Write.
		/// </summary>
		private FormatTemplate _origTemplate;
		/// <summary>
		/// Clone of the template being edited; every region change made by this control lands here,
		/// and it is null after Read(null).
		/// </summary>
		protected FormatTemplate _workingTemplate;
		protected Control _lastParent;
		/// <summary>
		/// Selection frame, created lazily by SelectRegionEditor and null until then, so callers
		/// check it before use.
		/// </summary>
		protected RectTracker _regionTracker;

		/// <summary>
		/// Exposes the live list, not a copy, so callers see the current ZIndex order.
		/// </summary>
		public List<FormatTemplateRegionEditor> RegionEditors { get { return _regionEditors; } }
		protected readonly List<FormatTemplateRegionEditor> _regionEditors = new List<FormatTemplateRegionEditor>();

		private Size _gridSize = Size.Empty;
		/// <summary>
		/// Factor from template pixels to control pixels; 0.5 shows a 1920x1080 template at
		/// 960x540.
		/// </summary>
		private decimal _templateScale = 1.0M;
		/// <summary>
		/// Unscaled template size; set at the end of Read, which triggers UpdateScale.
		/// </summary>
		private Size _originalTemplateSize = Size.Empty;

		public decimal TemplateScale
		{
			get { return _templateScale; }
			set
			{
				// The field is set before UpdateScale so the new factor is used for both the
				// control size and the tracker grid that CheckRegionTracker rescales next.
				_templateScale = value;

				UpdateScale();

				CheckRegionTracker();
			}
		}

		public Size OriginalTemplateSize
		{
			get { return _originalTemplateSize; }
			set
			{
				_originalTemplateSize = value;
				UpdateScale();
			}
		}

		/// <summary>
		/// Resizes the control and positions every region editor by multiplying template
		/// coordinates by TemplateScale and truncating; with scale 0.5 a region at (100, 200, 300,
		/// 150) gets bounds (50, 100, 150, 75).
		/// </summary>
		private void UpdateScale()
		{
			Size = new Size((int)(_originalTemplateSize.Width * _templateScale), (int)(_originalTemplateSize.Height * _templateScale));

			foreach (FormatTemplateRegionEditor regionEditor in RegionEditors)
			{
				regionEditor.Bounds = new System.Drawing.Rectangle((int)(TemplateScale * regionEditor.Region.X), (int)(TemplateScale * regionEditor.Region.Y),
					(int)(TemplateScale * regionEditor.Region.Width), (int)(TemplateScale * regionEditor.Region.Height));

				regionEditor.Invalidate();
			}

			if (SelectedRegionEditor != null)
			{
				// LastBounds must match the rescaled bounds, or the next RegionTracker_Tracked
				// would see a change and rewrite the region from the scaled rectangle.
				LastBounds = SelectedRegionEditor.Bounds;
				_regionTracker.CalculateBounds();
				_regionTracker.Refresh();
			}

			Invalidate();
		}

		public IDataProviderServiceContainer DataProviderContainer { get; }

		private OperationChecker OpChecker { get; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IPlayerContext Context { get { return _context; } }
		readonly IPlayerContext _context;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AlignRegionsToGrid
		{
			get { return _alignRegionsToGrid; }
			set
			{
				// Grid snapping and peer snapping are exclusive: turning one on clears the other,
				// while turning one off leaves the other as it was.
				_alignRegionsToGrid = value;
				if (_alignRegionsToGrid)
				{
					_alignRegionsToEachOther = false;
				}
				CheckRegionTracker();
			}
		}
		private bool _alignRegionsToGrid;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size GridSize
		{
			get { return _gridSize; }
			set
			{
				_gridSize = value;
				CheckRegionTracker();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AlignRegionsToEachOther
		{
			get { return _alignRegionsToEachOther; }
			set
			{
				_alignRegionsToEachOther = value;
				if (_alignRegionsToEachOther)
				{
					_alignRegionsToGrid = false;
				}
				CheckRegionTracker();
			}
		}
		bool _alignRegionsToEachOther;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Form Owner { get { return _owner; } }
		private readonly Form _owner;

		/// <summary>
		/// Pushes the snapping settings into the tracker, if it exists; peer snapping wins over
		/// grid snapping, and with neither the grid is cleared to Size.Empty. The grid is scaled
		/// and rounded up, so a 10x10 grid at scale 0.75 becomes 8x8 control pixels.
		/// </summary>
		private void CheckRegionTracker()
		{
			if (_regionTracker != null)
			{
				if (AlignRegionsToEachOther)
				{
					_regionTracker.SnapToPeers = true;
				}
				else if (AlignRegionsToGrid)
				{
					_regionTracker.SnapToPeers = false;
					var gridSize = new System.Drawing.Size(
						(int)Math.Ceiling(_gridSize.Width * _templateScale),
						(int)Math.Ceiling(_gridSize.Height * _templateScale));
					_regionTracker.GridSize = gridSize;
				}
				else
				{
					_regionTracker.SnapToPeers = false;
					_regionTracker.GridSize = System.Drawing.Size.Empty;
				}
			}
		}

		/// <summary>
		/// Runs the designer setup that builds the region context menu; the public constructor
		/// chains to it.
		/// </summary>
		private FormatTemplateEditor()
		{
			InitializeComponent();
		}

		// The owner form can be passed to any forms that are
		// shown modal from this control.
		public FormatTemplateEditor(Form owner, IDataProviderServiceContainer dataProviderContainer, IPlayerContext context, OperationChecker opChecker) : this()
		{
			_owner = owner;

			DataProviderContainer = dataProviderContainer;
			OpChecker = opChecker;

			// Double buffering combines with painting every region in OnPaint to redraw the canvas
			// in one pass.
			DoubleBuffered = true;
			Dock = DockStyle.None;
			_context = context;

			// If set size of control`s size grip will be correctly drawn.
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		protected internal FormatTemplate OriginalFormatTemplate { get { return _origTemplate; } }

		protected internal FormatTemplate FormatTemplate { get { return _workingTemplate; } }

		/// <summary>
		/// Rebuilds the background brush and starts a fresh background image download from the
		/// working template. A transparent template colour is painted as black. The old image is
		/// disposed first, so until the download completes only the colour shows. Requires
		/// _workingTemplate to be set.
		/// </summary>
		protected internal virtual void CheckBackgroundImage()
		{
			if (FormatTemplate != null)
			{
				BackColor = FormatTemplate.BackColor == Color.Transparent ? Color.Black : FormatTemplate.BackColor;

				if (_backBrush != null)
				{
					_backBrush.Dispose();
				}
				_backBrush = new SolidBrush(BackColor);
			}

			if (BackgroundImage != null)
			{
				Image oldImage = BackgroundImage;
				BackgroundImage = null;
				oldImage.Dispose();
			}

			DynamicUrl backgroundUrl = _workingTemplate.BackgroundUrl;
			// Empty URLs and Flash files get no download, leaving the background image null.
			if (!DynamicUrl.IsNullOrEmpty(backgroundUrl) && !Util.IO.IsFlashFile(backgroundUrl.Path))
			{
				// Create new image on the fly
				var downloader = new DynamicUrlDownloader(
					DynamicUrlUtil.GetResolved(backgroundUrl, _context), _context, Signage.Settings.DownloadService);

				// Both handlers dispose the downloader, so it lives only until one of them runs.
				downloader.Completed += BackgroundImageDownloder_Completed;
				downloader.FatalError += BackgroundImageDownloder_FatalError;

				// start downloader without blocking current thread
				downloader.PerformAsyncExecution();
			}
		}

		private void BackgroundImageDownloder_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
		{
			var downloader = (DynamicUrlDownloader)sender;
			MessageBox.Show("Failed to load background image: " + downloader.DynamicUrl);
			downloader.Dispose();
		}

		/// <summary>
		/// The download may complete off the UI thread; the call is re-posted with BeginInvoke so
		/// image creation and assignment run on the control's thread.
		/// </summary>
		private void BackgroundImageDownloder_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke(new Action<object, FieldEventArgs<DynamicUrlDownloadResult>>(BackgroundImageDownloder_Completed), sender, e);
				return;
			}

			var downloader = (DynamicUrlDownloader)sender;
			// If the control was disposed while downloading, no image is built, but the downloader
			// is still disposed below.
			if (!IsDisposed && !Disposing)
			{
				Image img = UiUtil.ImageFromStream(e.Value.Stream);
				InvokedFetchedBackgroundImage(img);
			}
			// dispose of the downloader
			downloader.Dispose();
		}

		/// <summary>
		/// Assigns the background image by using the best size from the supplied image.
		/// </summary>
		/// <param name="img">The img.</param>
		private void InvokedFetchedBackgroundImage(Image img)
		{
			// The full-size download is kept in _originalImage, owned by this control and disposed
			// on replacement here or in Dispose; only a resized copy becomes BackgroundImage.
			if (_originalImage != null)
			{
				_originalImage.Dispose();
			}
			_originalImage = img;

			ResizeBackgroundImage();
		}

		/// <summary>
		/// Resizes the background image.
		/// </summary>
		private void ResizeBackgroundImage()
		{
			// Draws the original image into a bitmap of the unscaled template size so it covers
			// the bitmap fully, keeping its aspect ratio and cropping the overflow on the right or
			// bottom. For a 1920x1080 template and a 1000x500 image the wider image is drawn
			// 2160x1080; an 800x800 image is drawn 1920x1920. Any zero dimension leaves
			// BackgroundImage null.
			Image resizedImage = null;

			if (_originalImage != null)
			{
				BackgroundImageLayout = ImageLayout.None;

				int templW = _workingTemplate.Width;
				int templH = _workingTemplate.Height;
				float imageW = _originalImage.Width;
				float imageH = _originalImage.Height;

				if (imageW > 0 && imageH > 0 && templW > 0 && templH > 0)
				{
					resizedImage = new Bitmap(templW, templH);

					// Get scale factors
					float origAspectRatio = imageW / imageH;
					float templateAspectRatio = (float)templW / (float)templH;
					float resultWidth = origAspectRatio > templateAspectRatio
						? templH / imageH * imageW
						: templW;
					float resultHeight = origAspectRatio > templateAspectRatio
						? templH
						: templW / imageW * imageH;
					// Scale and draw
					using (var graphics = Graphics.FromImage(resizedImage))
					{
						graphics.DrawImage(_originalImage, 0, 0, resultWidth, resultHeight);
					}
				}
			}

			// OnPaintBackground later stretches this template-sized bitmap to the scaled control
			// bounds.
			BackgroundImage = resizedImage;
		}


		/// <summary>
		/// Replaces the whole edit state: old region editors are disposed, the template is cloned,
		/// and editors are created, refreshed, given background images and sorted by ZIndex.
		/// Setting OriginalTemplateSize last runs UpdateScale, which places the new editors at the
		/// current scale.
		/// </summary>
		public virtual void Read(FormatTemplate template)
		{
			// Editors from a previous template must be disposed and removed before the new ones
			// are added, since the list is shared by painting, hit-testing and ordering.
			foreach (FormatTemplateRegionEditor regionEditor in _regionEditors)
			{
				regionEditor.Dispose();
			}
			_regionEditors.Clear();

			_origTemplate = template;
			if (template == null)
			{
				_workingTemplate = null;
			}
			else
			{
				_workingTemplate = (FormatTemplate)template.Clone();
				CheckBounds();
				CheckBackgroundImage();
				foreach (FormatTemplateRegion region in _workingTemplate.FormatTemplateRegions)
				{
					CreateEditorRegion(region);
				}
				UpdateRegionEditors();
				UpdateRegionBackgroundImages();
				SortRegionEditors();
			}

			// Raised even for a null template so listeners can clear their view.
			OnRegionListChanged(EventArgs.Empty);

			if (template != null)
			{
				OriginalTemplateSize = template.Size;
			}
		}

		/// <summary>
		/// Copies the working clone into the given template; a null target is ignored and the
		/// working clone stays in use.
		/// </summary>
		public virtual void Write(FormatTemplate template)
		{
			if (template != null)
			{
				template.Assign(_workingTemplate);
			}
		}

		/// <summary>
		/// Creates and registers an editor for one region; its Move and Resize events drive the
		/// redraw of the area it leaves. The editor is appended unsorted, so callers that need
		/// order sort afterwards.
		/// </summary>
		private FormatTemplateRegionEditor CreateEditorRegion(FormatTemplateRegion region)
		{
			FormatTemplateRegionEditor regionEditor = new FormatTemplateRegionEditor(this, region, _context);
			regionEditor.Move += RegionEditor_Move;
			regionEditor.Resize += RegionEditor_Resize;
			_regionEditors.Add(regionEditor);
			regionEditor.UpdateFromRegionProperties();
			OnRegionListChanged(EventArgs.Empty);
			return regionEditor;
		}

		/// <summary>
		/// Gives the region a ZIndex one above the highest in the working template, so with no
		/// regions it gets 0.
		/// </summary>
		protected virtual void InitializeRegion(FormatTemplateRegion region)
		{
			int zIndex = -1;
			foreach (FormatTemplateRegion existingRegion in _workingTemplate.FormatTemplateRegions)
			{
				if (existingRegion.ZIndex > zIndex)
				{
					zIndex = existingRegion.ZIndex;
				}
			}
			region.ZIndex = zIndex + 1;
		}

		/// <summary>
		/// Adds a copy of the region to the working template, offset by one grid step so it doesn't
		/// cover the original; with no grid the step is 8x8, so a region at (100, 50) with a 10x10
		/// grid is copied to (110, 60). The copy is then brought to front and selected.
		/// </summary>
		public void DuplicateRegion(FormatTemplateRegion region)
		{
			FormatTemplateRegion newRegion = BaseLevel.CopyLevel<FormatTemplateRegion>(region);
			newRegion.Name = region.Name + " - Copy";
			InitializeRegion(newRegion);
			Size gridSize = this.GridSize == Size.Empty ? new Size(8, 8) : this.GridSize;
			newRegion.X += gridSize.Width;
			newRegion.Y += gridSize.Height;

			_workingTemplate.AddRegion(newRegion);
			FormatTemplateRegionEditor regionEditor = CreateEditorRegion(newRegion);
			BringRegionToFront(regionEditor);
			SelectRegionEditor(regionEditor);
		}

		/// <summary>
		/// Adds a new region with a uniform corner radius, then creates its editor, brings it to
		/// front and selects it.
		/// </summary>
		public void NewRegion(double cornerRadius)
		{
			FormatTemplateRegion newRegion = new FormatTemplateRegion();
			newRegion.Initialize(_workingTemplate, "Region {0}");
			newRegion.SetUniformBorderCornerRadius(cornerRadius);
			_workingTemplate.AddRegion(newRegion);

			// When the template's Contents holds exactly one entry after the add, the new region's
			// id becomes the SequenceRegionId.
			if (_workingTemplate.Contents.Count == 1)
			{
				// First content becomes the sequence content
				_workingTemplate.SequenceRegionId = newRegion.UniqueId;
			}

			FormatTemplateRegionEditor regionEditor = CreateEditorRegion(newRegion);
			BringRegionToFront(regionEditor);
			SelectRegionEditor(regionEditor);
		}

		/// <summary>
		/// Only other region editors are offered as snap targets.
		/// </summary>
		private void RegionTracker_CanSnapToPeer(object sender, PeerSnapEventArgs e)
		{
			e.CanSnap = (e.Peer is FormatTemplateRegionEditor);
		}

		/// <summary>
		/// Makes the given editor the tracked selection, creating the tracker and wiring its events
		/// on the first call. The tracker is added as a child control and brought to front so its
		/// frame draws above the canvas. LastBounds is reset so the next tracking pass sees no
		/// change.
		/// </summary>
		public void SelectRegionEditor(FormatTemplateRegionEditor regionEditor)
		{
			if (_regionTracker == null)
			{
				_regionTracker = new RectTracker();
				CheckRegionTracker();
				_regionTracker.Tracked += RegionTracker_Tracked;
				_regionTracker.CanSnapToPeer += RegionTracker_CanSnapToPeer;
				_regionTracker.NeedPeerList += RegionTracker_NeedPeerList;
				_regionTracker.TrackedControlChanged += RegionTracker_TrackedControlChanged;

				Controls.Add(_regionTracker);
			}
			_regionTracker.TrackedControl = regionEditor;
			LastBounds = regionEditor.Bounds;
			_regionTracker.Visible = _regionTracker.TrackedControl != null;
			if (_regionTracker.Visible)
			{
				_regionTracker.BringToFront();
			}
		}

		/// <summary>
		/// Fills the snap candidate list with every region editor each time the tracker asks.
		/// </summary>
		private void RegionTracker_NeedPeerList(object sender, PeerListEventArgs e)
		{
			foreach (FormatTemplateRegionEditor regionEditor in _regionEditors)
			{
				e.Peers.Add(regionEditor);
			}
		}

		/// <summary>
		/// Null before any selection and whenever the tracker follows nothing or a control that
		/// isn't a region editor.
		/// </summary>
		public FormatTemplateRegionEditor SelectedRegionEditor
		{
			get
			{
				if (_regionTracker == null)
				{
					return null;
				}
				else
				{
					return _regionTracker.TrackedControl as FormatTemplateRegionEditor;
				}
			}
		}


		private void RegionTracker_TrackedControlChanged(object sender, TrackedControlEventArgs e)
		{
			if (SelectedRegionEditor != null)
			{
				OnSelectedRegionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Builds one menu item whose Tag holds the target size, keeping one side of the region and
		/// deriving the other with integer division. For a 400x250 region, 16:9 preserving width
		/// gives 400x225, and preserving height gives 444x250.
		/// </summary>
		protected virtual ToolStripMenuItem AspectRatioMenuItem(Size originalSize, int w, int h, FormatTemplateEditor.AspectRatioPreserveType preserve)
		{
			ToolStripMenuItem ratioItem;
			string wOrH = preserve == AspectRatioPreserveType.Width ? "Width" : "Height";
			ratioItem = new ToolStripMenuItem(w.ToString() + " : " + h.ToString() + " Preserve " + wOrH);
			if (preserve == AspectRatioPreserveType.Width)
			{
				ratioItem.Tag = new Size(originalSize.Width, (originalSize.Width * h) / w);
			}
			else
			{
				ratioItem.Tag = new Size((originalSize.Height * w) / h, originalSize.Height);
			}
			ratioItem.Click += new EventHandler(AspectRatioDropDownItem_Click);

			return ratioItem;
		}

		/// <summary>
		/// The four ratio items are rebuilt from the region's current size each time the menu is
		/// shown.
		/// </summary>
		protected virtual void CreateAspectRatioMenuItems(FormatTemplateRegionEditor regionEditor)
		{
			Size originalSize = regionEditor.Region.Size;
			_regionContextMenuSizeToAspectRatio.DropDownItems.Clear();
			ToolStripMenuItem ratioItem = AspectRatioMenuItem(originalSize, 4, 3, FormatTemplateEditor.AspectRatioPreserveType.Width);
			_regionContextMenuSizeToAspectRatio.DropDownItems.Add(ratioItem);
			ratioItem = AspectRatioMenuItem(originalSize, 4, 3, FormatTemplateEditor.AspectRatioPreserveType.Height);
			_regionContextMenuSizeToAspectRatio.DropDownItems.Add(ratioItem);
			ratioItem = AspectRatioMenuItem(originalSize, 16, 9, FormatTemplateEditor.AspectRatioPreserveType.Width);
			_regionContextMenuSizeToAspectRatio.DropDownItems.Add(ratioItem);
			ratioItem = AspectRatioMenuItem(originalSize, 16, 9, FormatTemplateEditor.AspectRatioPreserveType.Height);
			_regionContextMenuSizeToAspectRatio.DropDownItems.Add(ratioItem);
		}

		/// <summary>
		/// Reapplies the region's model values to its editor and, if it is the selected one, moves
		/// the tracker frame with it.
		/// </summary>
		protected virtual void UpdateRegionEditor(FormatTemplateRegionEditor regionEditor)
		{
			regionEditor.UpdateFromRegionProperties();
			if (_regionTracker?.TrackedControl == regionEditor)
			{
				_regionTracker.CalculateBounds();
				_regionTracker.Refresh();
			}
		}

		/// <summary>
		/// The menu's Tag identifies which editor the menu was opened for; the size from the item's
		/// Tag is written to the region in template units.
		/// </summary>
		protected virtual void AspectRatioDropDownItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			Size newSize = (Size)item.Tag;
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			regionEditor.Region.Size = newSize;
			UpdateRegionEditor(regionEditor);
		}

		/// <summary>
		/// Hit-tests from the end of the list because the list is sorted by ascending ZIndex, so
		/// the topmost region under the point wins. Left click selects it; right click opens its
		/// context menu at the screen position. Clicks on empty canvas do nothing beyond taking
		/// focus.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// Focus is taken so the arrow and Delete keys in OnKeyDown reach this control.
			Focus();

			FormatTemplateRegionEditor regionEditor = null;
			for (int i = _regionEditors.Count - 1; i >= 0; i--)
			{
				FormatTemplateRegionEditor regEditor = _regionEditors[i];
				if (regEditor.Bounds.Contains(e.Location))
				{
					regionEditor = regEditor;
					break;
				}
			}
			if (regionEditor == null)
			{
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				SelectRegionEditor(regionEditor);
				return;
			}
			if (e.Button == MouseButtons.Right)
			{
				ShowRegionPropertiesMenu(regionEditor, PointToScreen(e.Location));
			}
		}

		/// <summary>
		/// Editor bounds as last seen, used to tell whether the tracker moved, resized, or did
		/// both.
		/// </summary>
		private System.Drawing.Rectangle LastBounds { get; set; }
		/// <summary>
		/// Converts the tracker's result from control pixels back to template units by dividing by
		/// TemplateScale; at scale 0.5, bounds X 150 gives region X 300. Location and size are only
		/// rewritten when they changed, because the truncating round trip is lossy: a region at X
		/// 301 shows at 150 and would come back as 300.
		/// </summary>
		protected virtual void RegionTracker_Tracked(object sender, EventArgs e)
		{
			if (_regionTracker.TrackedControl != null)
			{
				FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionTracker.TrackedControl;
				if (LastBounds.Location != regionEditor.Location)
				{
					regionEditor.Region.Location = new System.Drawing.Point(
						(int)(regionEditor.Bounds.X / TemplateScale),
						(int)(regionEditor.Bounds.Y / TemplateScale));
				}
				if (LastBounds.Size != regionEditor.Size)
				{
					regionEditor.Region.Size = new System.Drawing.Size(
						(int)(regionEditor.Bounds.Width / TemplateScale),
						(int)(regionEditor.Bounds.Height / TemplateScale));
				}
				LastBounds = regionEditor.Bounds;
				Invalidate();
			}
		}

		/// <summary>
		/// Moves the SizeChanged subscription from the previous parent to the new one so
		/// CheckBounds follows the current parent; nothing happens before the handle exists.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (!Disposing && !IsDisposed && IsHandleCreated)
			{
				if (_lastParent != null)
				{
					_lastParent.SizeChanged -= Parent_SizeChanged;
				}
				if (Parent != null)
				{
					Parent.SizeChanged += Parent_SizeChanged;
					CheckBounds();
				}
				_lastParent = Parent;
			}
		}

		/// <summary>
		/// Arrow keys are marked as input keys so they arrive in OnKeyDown instead of moving focus
		/// to another control.
		/// </summary>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
			{
				e.IsInputKey = true;
			}
			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Arrow keys nudge the selected region by 1 template unit, or 5 with Shift, then refresh
		/// the editor and the tracker frame. Delete removes the selected region through
		/// DeleteRegion, which ignores a null selection.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
			{
				if (_regionTracker != null)
				{
					// Moving a selected region with keyboard
					if (_regionTracker.TrackedControl != null)
					{
						var regionEditor = _regionTracker.TrackedControl as FormatTemplateRegionEditor;
						if (regionEditor != null)
						{
							int nudgeStep = e.Shift ? 5 : 1;
							switch (e.KeyCode)
							{
								case Keys.Up:
									regionEditor.Region.Y -= nudgeStep;
									break;
								case Keys.Down:
									regionEditor.Region.Y += nudgeStep;
									break;
								case Keys.Left:
									regionEditor.Region.X -= nudgeStep;
									break;
								case Keys.Right:
									regionEditor.Region.X += nudgeStep;
									break;
							}
						}
						regionEditor.UpdateFromRegionProperties();
						_regionTracker.CalculateBounds();
					}
				}
			}
			else if (_regionTracker != null)
			{
				if (e.KeyCode == Keys.Delete)
				{
					FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionTracker.TrackedControl;
					DeleteRegion(regionEditor);
				}
			}
			base.OnKeyDown(e);
		}

		protected void Parent_SizeChanged(object sender, EventArgs e)
		{
			if (!Disposing && !IsDisposed && IsHandleCreated)
			{
				CheckBounds();
			}
		}

		/// <summary>
		/// Resizes the control to the scaled template and refreshes every editor; without a parent
		/// or template it does nothing.
		/// </summary>
		public virtual void CheckBounds()
		{
			Control parent = Parent;
			FormatTemplate template = FormatTemplate;
			if (parent != null && template != null)
			{
				// This sets the template size scaled by TemplateScale, matching UpdateScale.
				Size = new Size((int)(template.Width * _templateScale), (int)(template.Height * _templateScale));
				UpdateRegionEditors();
			}
		}

		/// <summary>
		/// Orders editors by ascending ZIndex, which sets paint order and click priority.
		/// </summary>
		private void SortRegionEditors()
		{
			_regionEditors.Sort(delegate (FormatTemplateRegionEditor re1, FormatTemplateRegionEditor re2)
												{
													return re1.Region.ZIndex - re2.Region.ZIndex;
												});
		}

		private void UpdateRegionEditors()
		{
			foreach (FormatTemplateRegionEditor regionEditor in _regionEditors)
			{
				regionEditor.UpdateFromRegionProperties();
			}
		}

		/// <summary>
		/// Each editor loads its own background image with the player context.
		/// </summary>
		protected virtual void UpdateRegionBackgroundImages()
		{
			foreach (FormatTemplateRegionEditor regionEditor in _regionEditors)
			{
				regionEditor.UpdateBackgroundImage(Context);
			}
		}

		/// <summary>
		/// Editor refresh is skipped while the handle doesn't exist or the control is being
		/// disposed.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (!Disposing && !IsDisposed && IsHandleCreated)
			{
				UpdateRegionEditors();
			}
		}

		/// <summary>
		/// Removal only happens when the operation checker allows it. The tracker is hidden and
		/// detached first so it never follows a disposed editor; then the editor is removed from
		/// the list, disposed, and its region deleted from the working template.
		/// </summary>
		protected virtual void DeleteRegion(FormatTemplateRegionEditor regionEditor)
		{
			if (regionEditor != null && OpChecker.CheckRemoveTemplateRegion(FormatTemplate, DataProviderContainer.DataProviderService))
			{
				if (_regionTracker?.TrackedControl == regionEditor)
				{
					_regionTracker.Visible = false;
					_regionTracker.TrackedControl = null;
				}
				FormatTemplate formatTemplate = FormatTemplate;
				FormatTemplateRegion region = regionEditor.Region;
				_regionEditors.Remove(regionEditor);
				regionEditor.Dispose();
				formatTemplate.DeleteRegion(region);
				OnRegionListChanged(EventArgs.Empty);
				Refresh();
			}
		}

		private void RegionContextMenuProperties_Click(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			EditRegionProperties(regionEditor);
		}

		/// <summary>
		/// Opens the region properties dialog modally and, on OK, writes the changes to the region,
		/// refreshes the editor and its background, selects it and repaints children. The control's
		/// Location is recorded before the dialog and put back after it closes, whatever the
		/// result.
		/// </summary>
		internal void EditRegionProperties(FormatTemplateRegionEditor regionEditor)
		{
			if (OpChecker.CheckEditTemplateRegion(regionEditor.Region, DataProviderContainer.DataProviderService))
			{
				Point saveLoc = Location;
				using (FormatTemplateRegionPropertiesDialog dialog = new FormatTemplateRegionPropertiesDialog(Context, DataProviderContainer.DataProviderService))
				{
					dialog.Read(regionEditor.Region);
					dialog.ShowDialog(this);
					if (dialog.DialogResult == DialogResult.OK)
					{
						dialog.Write(regionEditor.Region, DataProviderContainer.DataProviderService);
						UpdateRegionEditor(regionEditor);
						regionEditor.UpdateBackgroundImage(Context);
						if (_regionTracker != null && _regionTracker.TrackedControl != regionEditor)
						{
							_regionTracker.TrackedControl = regionEditor;
						}
						OnSelectedRegionChanged(EventArgs.Empty);
						Invalidate(true);
					}
				}
				Location = saveLoc;
			}
		}

		private void RegionContextMenuDelete_Click(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			DeleteRegion(regionEditor);
		}

		/// <summary>
		/// Renumbers ZIndex to 0..n-1 in list order, so it must follow a sort.
		/// </summary>
		private void CompressZIndeces()
		{
			for (int i = 0; i < _regionEditors.Count; i++)
			{
				_regionEditors[i].Region.ZIndex = i;
			}
		}

		/// <summary>
		/// Places the region above all others; with ZIndex 0, 1, 2 and region 0 chosen, it gets 3,
		/// sorting puts it last, and compressing gives 1, 2, 3 → 0, 1, 2 with the chosen one at 2.
		/// </summary>
		protected virtual void BringRegionToFront(FormatTemplateRegionEditor regionEditor)
		{
			int zIndex = -1;
			foreach (FormatTemplateRegionEditor existingRegion in _regionEditors)
			{
				if (existingRegion.Region.ZIndex > zIndex)
				{
					zIndex = existingRegion.Region.ZIndex;
				}
			}
			regionEditor.Region.ZIndex = zIndex + 1;
			if (_regionTracker?.TrackedControl == regionEditor)
			{
				_regionTracker.BringToFront();
			}
			SortRegionEditors();
			CompressZIndeces();
			Invalidate();
			OnRegionListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Places the region below all others. The search only finds negative ZIndex values, so
		/// with compressed values 0..n-1 it stays -1 and the region gets -2; sorting puts it first
		/// and compressing renumbers it to 0.
		/// </summary>
		protected virtual void SendRegionToBack(FormatTemplateRegionEditor regionEditor)
		{
			int zIndex = -1;
			foreach (FormatTemplateRegionEditor existingRegion in _regionEditors)
			{
				if (existingRegion.Region.ZIndex < zIndex)
				{
					zIndex = existingRegion.Region.ZIndex;
				}
			}
			regionEditor.Region.ZIndex = zIndex - 1;
			if (_regionTracker?.TrackedControl == regionEditor)
			{
				_regionTracker.SendToBack();
			}
			SortRegionEditors();
			CompressZIndeces();
			Invalidate();
			OnRegionListChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Raised after regions are added, removed, reordered or a new template is read.
		/// </summary>
		public event EventHandler RegionListChanged;
		protected virtual void OnRegionListChanged(EventArgs e)
		{
			RegionListChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Raised when the tracker switches to a region editor and after region properties are
		/// edited.
		/// </summary>
		public event EventHandler SelectedRegionChanged;
		protected virtual void OnSelectedRegionChanged(EventArgs e)
		{
			SelectedRegionChanged?.Invoke(this, e);
		}

		private void RegionContextMenuBringToFront_Click(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			BringRegionToFront(regionEditor);
		}

		private void RegionContextMenuSendToBack_Click(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			SendRegionToBack(regionEditor);
		}

		private void RegionContextMenuDuplicate_Click(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)_regionContextMenu.Tag;
			DuplicateRegion(regionEditor.Region);
		}


		/// <summary>
		/// Region editors are drawn by this control, not by themselves, in list order, so higher
		/// ZIndex values paint over lower ones.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (FormatTemplateRegionEditor regionEditor in _regionEditors)
			{
				regionEditor.DoPaintBackground(e);
				regionEditor.DoPaint(e);
			}
		}

		/// <summary>
		/// Fills the scaled control area with the background brush, then stretches the
		/// template-sized background bitmap over the full control bounds.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_backBrush != null)
			{
				e.Graphics.FillRectangle(_backBrush, 0, 0, Size.Width, Size.Height);
			}

			if (BackgroundImage != null)
			{
				System.Drawing.Rectangle source = new System.Drawing.Rectangle(0, 0,
					 BackgroundImage.Width,
					 BackgroundImage.Height);
				System.Drawing.Rectangle dest = new System.Drawing.Rectangle(0, 0,
					 Bounds.Width, Bounds.Height);
				e.Graphics.DrawImage(BackgroundImage, dest, source, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Area invalidated for the editor last moved or resized, so its old position gets
		/// repainted next time.
		/// </summary>
		private Rectangle _lastTrackerBounds;

		private void RegionEditor_Move(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)sender;
			InvalidateTrackedRegionEditor(regionEditor);
		}

		private void RegionEditor_Resize(object sender, EventArgs e)
		{
			FormatTemplateRegionEditor regionEditor = (FormatTemplateRegionEditor)sender;
			InvalidateTrackedRegionEditor(regionEditor);
		}

		private void InvalidateTrackedRegionEditor(FormatTemplateRegionEditor regionEditor)
		{
			Invalidate(_lastTrackerBounds);
			// Add a little more to undraw the selected border for when moving the mouse faster than
			// the region can follow, which would otherwise leave a border not completely undrawn.
			_lastTrackerBounds = regionEditor.Invalidate();
		}

		/// <summary>
		/// Swaps ZIndex with the next editor in list order, one step toward the top; the topmost
		/// editor is left unchanged.
		/// </summary>
		public void MoveRegionUp(FormatTemplateRegionEditor regionEditor)
		{
			if (regionEditor == null)
			{
				return;
			}

			int ix = _regionEditors.IndexOf(regionEditor);
			if (ix < _regionEditors.Count - 1)
			{
				FormatTemplateRegionEditor above = _regionEditors[ix + 1];
				int z = regionEditor.Region.ZIndex;
				regionEditor.Region.ZIndex = above.Region.ZIndex;
				above.Region.ZIndex = z;
				SortRegionEditors();
				Invalidate();
				OnRegionListChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Swaps ZIndex with the previous editor in list order, one step toward the bottom; the
		/// bottom editor is left unchanged.
		/// </summary>
		public void MoveRegionDown(FormatTemplateRegionEditor regionEditor)
		{
			if (regionEditor == null)
			{
				return;
			}

			int ix = _regionEditors.IndexOf(regionEditor);
			if (ix > 0)
			{
				FormatTemplateRegionEditor below = _regionEditors[ix - 1];
				int z = regionEditor.Region.ZIndex;
				regionEditor.Region.ZIndex = below.Region.ZIndex;
				below.Region.ZIndex = z;
				SortRegionEditors();
				Invalidate();
				OnRegionListChanged(EventArgs.Empty);
			}
		}

		protected enum AspectRatioPreserveType
		{
			Width,
			Height
		}

		/// <summary>
		/// Stores the editor in the menu's Tag, where every menu click handler reads it, and puts
		/// the region name into the Properties item before showing the menu.
		/// </summary>
		public void ShowRegionPropertiesMenu(FormatTemplateRegionEditor regionEditor, Point location)
		{
			if (regionEditor == null)
			{
				return;
			}

			_regionContextMenu.Tag = regionEditor;
			_regionContextMenuProperties.Text = regionEditor.Region.Name + " &Properties";
			CreateAspectRatioMenuItems(regionEditor);
			_regionContextMenu.Show(location);
		}

		/// <summary>
		/// Full-size downloaded background; the resized copy built from it is what gets painted.
		/// Both it and _backBrush are disposed in Dispose.
		/// </summary>
		private Image _originalImage;
		private Brush _backBrush = null;
	}
}
