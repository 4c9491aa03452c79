/*
 * Edits the settings of an animated ring marker and shows a live preview of it in the area to the
 * right of the numeric boxes. Numeric boxes, colour buttons, the default-text box and the animate
 * checkbox all route through UpdateMarker. UpdateMarker either refreshes the preview at once or,
 * while updates are suspended, only marks it dirty. ForceMarkerUpdate reads the current settings
 * back from the controls through the MarkerProperties getter, applies them to the private marker,
 * starts its animation with this control, and repaints. The control implements IPlayerSynchronizer
 * and offers invalidation helpers that move work onto the UI thread when called from elsewhere.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms;
using ContentManager.UI.LiveData;
using ContentManager.UI.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Wayfinding;
using ContentManager.UI.Wpf;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

namespace ContentManager.UI;

public class YouAreHereMarkerPropertiesControl : UserControl, ITransparentControl, IPlayerSynchronizer
{
   public YouAreHereMarkerPropertiesControl()
   {
      InitializeComponent();

      // The preview is drawn in OnPaint, and double buffering keeps the repeated animation
      // repaints from flickering.
      SetStyle(ControlStyles.UserPaint, true);
      DoubleBuffered = true;

      // The marker must exist before UpdateMarkerLocation and the MarkerProperties setter run,
      // since both touch it.
      _marker = new YouAreHereMarker();
      UpdateMarkerLocation();
      SuspendMarkerUpdate();

      // The setter suspends updates, then resumes them, so this leaves updates unsuspended and
      // forces one preview refresh. Before the handle exists, that refresh cannot invalidate
      // anything.
      MarkerProperties = new YouAreHereMarkerProperties();

      // These handlers are attached only after the initial properties are assigned, so those
      // assignments do not call UpdateMarker through them. The text box and checkbox handlers
      // wired in InitializeComponent do fire, but only while updates are suspended.
      innerDiameterUpDown.ValueChanged += innerDiameterUpDown_ValueChanged;
      innerThicknessUpDown.ValueChanged += innerThicknessUpDown_ValueChanged;
      outerThicknessUpDown.ValueChanged += outerThicknessUpDown_ValueChanged;
      outerDiameterUpDown.ValueChanged += outerDiameterUpDown_ValueChanged;
      durationUpDown.ValueChanged += durationUpDown_ValueChanged;
      pauseUpDown.ValueChanged += pauseUpDown_ValueChanged;
      ringSpacingUpDown.ValueChanged += ringSpacingUpDown_ValueChanged;
      ringsPerIntervalUpDown.ValueChanged += ringsPerIntervalUpDown_ValueChanged;
      innerColorButton.Click += innerColorButton_Click;
      outerColorButton.Click += outerColorButton_Click;
      textFormatButton.Click += textFormatButton_Click;
   }

   /// <summary>
   /// Read only when the text-format dialog builds its view model.
   /// </summary>
   private IPlayerContext _context;
   [SuppressMessage("ReSharper", "InheritdocConsiderUsage")]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public virtual IPlayerContext Context
   {
      get
      {
         return _context;
      }
      set
      {
         _context = value;
      }
   }

   private readonly YouAreHereMarker _marker;
   private bool _suspendingMarkerUpdate;
   private bool _markerIsDirty;
   private Color _innerRingColor;
   private Color _outerRingColor;
   /// <summary>
   /// When set, ForceMarkerUpdate evaluates the marker's text against this container.
   /// </summary>
   public LiveDataContainer MarkerContainer { get; set; }

   /// <summary>
   /// Forwards to Control.BeginInvoke, which queues the delegate on the thread that owns the
   /// control's handle.
   /// </summary>
   void IPlayerSynchronizer.BeginInvoke(Delegate method)
   {
      BeginInvoke(method);
   }

   void IPlayerSynchronizer.BeginInvoke(Delegate method, object[] args)
   {
      BeginInvoke(method, args);
   }

   private void SuspendMarkerUpdate()
   {
      _suspendingMarkerUpdate = true;
   }

   /// <summary>
   /// The pending update runs while the flag is still set, so any UpdateMarker calls it triggers
   /// only mark the marker dirty instead of re-entering the update.
   /// </summary>
   private void ResumeMarkerUpdate()
   {
      if (_markerIsDirty)
      {
         ForceMarkerUpdate();
         _markerIsDirty = false;
      }
      _suspendingMarkerUpdate = false;
   }

   /// <summary>
   /// Single entry point for every editor change.
   /// </summary>
   private void UpdateMarker()
   {
      if (_suspendingMarkerUpdate)
      {
         _markerIsDirty = true;
         return;
      }
      ForceMarkerUpdate();
   }

   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   [Browsable(false)]
   public YouAreHereMarkerProperties MarkerProperties
   {
      // Builds a fresh snapshot from the controls on each read. It first writes the variable-name
      // text box into the marker's TextFormat, so that object changes as a side effect. When
      // TextFormat is null, the text box is ignored.
      get
      {
         if (_marker.TextFormat != null)
            _marker.TextFormat.VariableName = _textVariableTextBox.Text;
         return new YouAreHereMarkerProperties
         {
            BeginDiameter = (int)innerDiameterUpDown.Value,
            BeginRingColor = _innerRingColor,
            BeginThickness = (int)innerThicknessUpDown.Value,
            Duration = (int)durationUpDown.Value,
            EndDiameter = (int)outerDiameterUpDown.Value,
            EndRingColor = _outerRingColor,
            EndThickness = (int)outerThicknessUpDown.Value,
            IterationInterval = (int)pauseUpDown.Value,
            RingSpacing = (int)ringSpacingUpDown.Value,
            RingsPerIteration = (int)ringsPerIntervalUpDown.Value,
            TextFormat = _marker.TextFormat,
            DefaultText = DefaultText,
            IsAnimated = _animateCheckBox.Checked,
            Label = _labelTextBox.Text
         };
      }
      set
      {
         // Each assignment below may raise a change event; while suspended, these only set the
         // dirty flag. A NumericUpDown throws if a value falls outside its Minimum–Maximum, for
         // example diameters 1–400 or duration 100–20000.
         SuspendMarkerUpdate();
         innerDiameterUpDown.Value = value.BeginDiameter;
         // Colours go straight into fields and raise no event.
         _innerRingColor = value.BeginRingColor;
         innerThicknessUpDown.Value = value.BeginThickness;
         durationUpDown.Value = value.Duration;
         outerDiameterUpDown.Value = value.EndDiameter;
         _outerRingColor = value.EndRingColor;
         outerThicknessUpDown.Value = value.EndThickness;
         pauseUpDown.Value = value.IterationInterval;
         ringSpacingUpDown.Value = value.RingSpacing;
         ringsPerIntervalUpDown.Value = value.RingsPerIteration;
         _marker.TextFormat = value.TextFormat;
         // With a null TextFormat the variable text box keeps whatever it held before.
         if (value.TextFormat != null)
            _textVariableTextBox.Text = value.TextFormat.VariableName;
         DefaultText = value.DefaultText;
         _animateCheckBox.Checked = value.IsAnimated;
         _labelTextBox.Text = value.Label;
         // Forced dirty so the refresh happens even when no control value changed and only colours
         // or TextFormat differ.
         _markerIsDirty = true;
         ResumeMarkerUpdate();
      }
   }

   /// <summary>
   /// The setter normalises text for a multiline box; the getter returns the box's text as it
   /// stands.
   /// </summary>
   private string DefaultText
   {
      get
      {
         return _textBoxDefaultText.Text;
      }
      set
      {
         _textBoxDefaultText.Text = ContentManager.UI.Forms.UiUtil.TextForMultilineTextBox(value);
      }
   }

   /// <summary>
   /// Skipped in the designer. Text is evaluated after SetProperties so it works on the text the
   /// marker holds once the new properties are applied. The location is recomputed last.
   /// </summary>
   private void ForceMarkerUpdate()
   {
      if (!DesignMode)
      {
         _marker.SetProperties(MarkerProperties);
         _marker.StartAnimation(this);
         if (MarkerContainer != null)
         {
            _marker.Text = new Evaluator().Value(_marker.Text, MarkerContainer);
         }
         InvalidateEx();
         UpdateMarkerLocation();
      }
   }

   /// <summary>
   /// Each numeric box handler only routes the change through UpdateMarker, which respects
   /// suspension.
   /// </summary>
   private void innerDiameterUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void innerThicknessUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void outerDiameterUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void outerThicknessUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void durationUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void pauseUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void ringSpacingUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void ringsPerIntervalUpDown_ValueChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   public bool CanInvoke
   {
      get
      {
         // Lets callers skip marshalling onto a control that has no live handle.
         return !Disposing && !IsDisposed && IsHandleCreated;
      }
   }

   public void InvalidateEx()
   {
      InvalidateEx(ClientRectangle);
   }

   /// <summary>
   /// Off the UI thread the work is queued through BeginInvoke. The state check is repeated in
   /// InvalidateExInvoked because the control may be disposed before the queued call runs.
   /// </summary>
   public void InvalidateEx(Rectangle rc)
   {
      if (!IsDisposed && !Disposing && IsHandleCreated)
      {
         if (InvokeRequired)
            BeginInvoke(new Action<Rectangle>(InvalidateExInvoked), rc);
         else
            InvalidateExInvoked(rc);
      }
   }

   private void InvalidateExInvoked(Rectangle rc)
   {
      if (!IsDisposed && !Disposing && IsHandleCreated)
      {
         // The rectangle is trimmed to Bounds; one lying wholly outside becomes empty.
         rc.Intersect(Bounds);
         Invalidate(rc);
      }
   }

   public void InvalidateEx(Region rgn)
   {
      if (!IsDisposed && !Disposing && IsHandleCreated)
      {
         if (InvokeRequired)
            BeginInvoke(new Action<Region>(InvalidateExInvoked), rgn);
         else
            InvalidateExInvoked(rgn);
      }
   }

   private void InvalidateExInvoked(Region rgn)
   {
      if (!IsDisposed && !Disposing && IsHandleCreated)
      {
         // Region.Intersect changes the caller's Region object in place.
         rgn.Intersect(Bounds);
         Invalidate(rgn);
      }
   }

   public void UpdateEx()
   {
      Update();
   }

   /// <summary>
   /// Clipping limits drawing to the band right of durationUpDown, from the label box's bottom to
   /// the variable box's top. At designer layout with Left 0: Y = 1 + 20 = 21, height = 351 − 21 =
   /// 330, X = 111 + 60 = 171, width = 362 − 171 = 191.
   /// </summary>
   public void DoPaint(PaintEventArgs e)
   {
      if (!DesignMode)
      {
         var clip = new Rectangle();
         clip.Height = _textVariableTextBox.Top - _labelTextBox.Bottom;
         clip.Width = Right - durationUpDown.Right;
         clip.X = durationUpDown.Right;
         clip.Y = _labelTextBox.Bottom;
         e.Graphics.Clip = new Region(clip);

         e.Graphics.SetHighQualityRendering();
         _marker.DoPaint(e.Graphics);
      }
   }

   private void innerColorButton_Click(object sender, EventArgs e)
   {
      // A null result means the dialog was cancelled, and the colour and preview stay unchanged.
      var color = Utilities.UiUtil.ShowColorDialog(this, _innerRingColor, new UserSettings(), "Select Color");
      if (color.HasValue)
      {
         _innerRingColor = color.Value;
         UpdateMarker();
      }
   }

   private void outerColorButton_Click(object sender, EventArgs e)
   {
      var color = Utilities.UiUtil.ShowColorDialog(this, _outerRingColor, new UserSettings(), "Select Color");
      if (color.HasValue)
      {
         _outerRingColor = color.Value;
         UpdateMarker();
      }
   }

   protected override void OnPaint(PaintEventArgs e)
   {
      base.OnPaint(e);
      DoPaint(e);
   }

   protected override void OnLoad(EventArgs e)
   {
      base.OnLoad(e);
      // Applies any update marked dirty before the control loaded, then starts the animation
      // outside the designer.
      ResumeMarkerUpdate();
      if (!DesignMode)
         _marker.StartAnimation(this);
   }

   protected override void OnResize(EventArgs e)
   {
      base.OnResize(e);
      UpdateMarkerLocation();
   }

   /// <summary>
   /// The size and null checks matter because setting Size in InitializeComponent raises OnResize
   /// before _marker is assigned. The marker is centred in the preview band: with client width 362
   /// and durationUpDown.Right 171, x = (362 + 171) / 2 = 266 by integer division; with height 438,
   /// y = 219.
   /// </summary>
   private void UpdateMarkerLocation()
   {
      if (!Size.IsEmpty && _marker != null)
      {
         var x = (ClientRectangle.Right + durationUpDown.Right) / 2;
         var y = ClientRectangle.Bottom / 2;
         var location = new Point(x, y);
         _marker.SetLocation(location);
      }
   }

   private void textFormatButton_Click(object sender, EventArgs e)
   {
      var viewModel = new UISettings(Context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory());
      using (var form = new Forms.TextFormatDialog(viewModel, new DialogFactory()))
      {
         // The dialog edits the marker's current TextFormat. Only an OK result stores the dialog's
         // TextFormat back on the marker.
         form.TextFormat = _marker.TextFormat;
         form.ShowDialog();
         if (form.DialogResult == DialogResult.OK)
         {
            _marker.TextFormat = form.TextFormat;
         }
      }
   }

   private void _textBoxDefaultText_TextChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void _animateCheckBox_CheckedChanged(object sender, EventArgs e)
   {
      UpdateMarker();
   }

   private void _textBoxDefaultText_KeyDown(object sender, KeyEventArgs e)
   {
      // Delegates the select-all key handling for the multiline default-text box to the shared
      // helper.
      ContentManager.UI.Forms.UiUtil.TextBoxSelectAllText(sender as TextBox, e);
   }

   protected override void Dispose(bool disposing)
   {
      // The marker is disposed before the designer components and the base control.
      if (disposing)
         _marker.Dispose();
      if (disposing && components != null!)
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
           this.label1 = new System.Windows.Forms.Label();
           this.innerDiameterUpDown = new System.Windows.Forms.NumericUpDown();
           this.innerThicknessUpDown = new System.Windows.Forms.NumericUpDown();
           this.label2 = new System.Windows.Forms.Label();
           this.innerColorButton = new System.Windows.Forms.Button();
           this.outerColorButton = new System.Windows.Forms.Button();
           this.outerThicknessUpDown = new System.Windows.Forms.NumericUpDown();
           this.label3 = new System.Windows.Forms.Label();
           this.outerDiameterUpDown = new System.Windows.Forms.NumericUpDown();
           this.label4 = new System.Windows.Forms.Label();
           this.label5 = new System.Windows.Forms.Label();
           this.durationUpDown = new System.Windows.Forms.NumericUpDown();
           this.pauseUpDown = new System.Windows.Forms.NumericUpDown();
           this.label6 = new System.Windows.Forms.Label();
           this.ringSpacingUpDown = new System.Windows.Forms.NumericUpDown();
           this.label7 = new System.Windows.Forms.Label();
           this.ringsPerIntervalUpDown = new System.Windows.Forms.NumericUpDown();
           this.label8 = new System.Windows.Forms.Label();
           this.textFormatButton = new System.Windows.Forms.Button();
           this._defaultTextLabel = new System.Windows.Forms.Label();
           this._textBoxDefaultText = new System.Windows.Forms.TextBox();
           this._animateCheckBox = new System.Windows.Forms.CheckBox();
           this._textFormatVariableLabel = new System.Windows.Forms.Label();
           this._textVariableTextBox = new System.Windows.Forms.TextBox();
           this._labelTextBox = new System.Windows.Forms.TextBox();
           this._labelLabel = new System.Windows.Forms.Label();
           ((System.ComponentModel.ISupportInitialize)(this.innerDiameterUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.innerThicknessUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.outerThicknessUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.outerDiameterUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.durationUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.pauseUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.ringSpacingUpDown)).BeginInit();
           ((System.ComponentModel.ISupportInitialize)(this.ringsPerIntervalUpDown)).BeginInit();
           this.SuspendLayout();
           //
           // label1
           //
           this.label1.AutoSize = true;
           this.label1.Location = new System.Drawing.Point(2, 56);
           this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label1.Name = "label1";
           this.label1.Size = new System.Drawing.Size(77, 13);
           this.label1.TabIndex = 3;
           this.label1.Text = "&Inner diameter:";
           //
           // innerDiameterUpDown
           //
           this.innerDiameterUpDown.Location = new System.Drawing.Point(111, 54);
           this.innerDiameterUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.innerDiameterUpDown.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
           this.innerDiameterUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.innerDiameterUpDown.Name = "innerDiameterUpDown";
           this.innerDiameterUpDown.Size = new System.Drawing.Size(38, 20);
           this.innerDiameterUpDown.TabIndex = 4;
           this.innerDiameterUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
           //
           // innerThicknessUpDown
           //
           this.innerThicknessUpDown.Location = new System.Drawing.Point(111, 77);
           this.innerThicknessUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.innerThicknessUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.innerThicknessUpDown.Name = "innerThicknessUpDown";
           this.innerThicknessUpDown.Size = new System.Drawing.Size(38, 20);
           this.innerThicknessUpDown.TabIndex = 6;
           this.innerThicknessUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
           //
           // label2
           //
           this.label2.AutoSize = true;
           this.label2.Location = new System.Drawing.Point(2, 79);
           this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label2.Name = "label2";
           this.label2.Size = new System.Drawing.Size(82, 13);
           this.label2.TabIndex = 5;
           this.label2.Text = "I&nner thickness:";
           //
           // innerColorButton
           //
           this.innerColorButton.Location = new System.Drawing.Point(4, 104);
           this.innerColorButton.Margin = new System.Windows.Forms.Padding(2);
           this.innerColorButton.Name = "innerColorButton";
           this.innerColorButton.Size = new System.Drawing.Size(78, 23);
           this.innerColorButton.TabIndex = 7;
           this.innerColorButton.Text = "Inne&r color...";
           this.innerColorButton.UseVisualStyleBackColor = true;
           //
           // outerColorButton
           //
           this.outerColorButton.Location = new System.Drawing.Point(4, 189);
           this.outerColorButton.Margin = new System.Windows.Forms.Padding(2);
           this.outerColorButton.Name = "outerColorButton";
           this.outerColorButton.Size = new System.Drawing.Size(77, 23);
           this.outerColorButton.TabIndex = 12;
           this.outerColorButton.Text = "Outer &color...";
           this.outerColorButton.UseVisualStyleBackColor = true;
           //
           // outerThicknessUpDown
           //
           this.outerThicknessUpDown.Location = new System.Drawing.Point(111, 161);
           this.outerThicknessUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.outerThicknessUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.outerThicknessUpDown.Name = "outerThicknessUpDown";
           this.outerThicknessUpDown.Size = new System.Drawing.Size(38, 20);
           this.outerThicknessUpDown.TabIndex = 11;
           this.outerThicknessUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
           //
           // label3
           //
           this.label3.AutoSize = true;
           this.label3.Location = new System.Drawing.Point(2, 163);
           this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label3.Name = "label3";
           this.label3.Size = new System.Drawing.Size(84, 13);
           this.label3.TabIndex = 10;
           this.label3.Text = "Ou&ter thickness:";
           //
           // outerDiameterUpDown
           //
           this.outerDiameterUpDown.Location = new System.Drawing.Point(111, 139);
           this.outerDiameterUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.outerDiameterUpDown.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
           this.outerDiameterUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.outerDiameterUpDown.Name = "outerDiameterUpDown";
           this.outerDiameterUpDown.Size = new System.Drawing.Size(38, 20);
           this.outerDiameterUpDown.TabIndex = 9;
           this.outerDiameterUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
           //
           // label4
           //
           this.label4.AutoSize = true;
           this.label4.Location = new System.Drawing.Point(2, 141);
           this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label4.Name = "label4";
           this.label4.Size = new System.Drawing.Size(79, 13);
           this.label4.TabIndex = 8;
           this.label4.Text = "&Outer diameter:";
           //
           // label5
           //
           this.label5.AutoSize = true;
           this.label5.Location = new System.Drawing.Point(2, 229);
           this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label5.Name = "label5";
           this.label5.Size = new System.Drawing.Size(50, 13);
           this.label5.TabIndex = 13;
           this.label5.Text = "&Duration:";
           //
           // durationUpDown
           //
           this.durationUpDown.Location = new System.Drawing.Point(111, 227);
           this.durationUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.durationUpDown.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
           this.durationUpDown.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
           this.durationUpDown.Name = "durationUpDown";
           this.durationUpDown.Size = new System.Drawing.Size(60, 20);
           this.durationUpDown.TabIndex = 14;
           this.durationUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
           //
           // pauseUpDown
           //
           this.pauseUpDown.Location = new System.Drawing.Point(111, 250);
           this.pauseUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.pauseUpDown.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
           this.pauseUpDown.Name = "pauseUpDown";
           this.pauseUpDown.Size = new System.Drawing.Size(60, 20);
           this.pauseUpDown.TabIndex = 16;
           this.pauseUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
           //
           // label6
           //
           this.label6.AutoSize = true;
           this.label6.Location = new System.Drawing.Point(2, 252);
           this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label6.Name = "label6";
           this.label6.Size = new System.Drawing.Size(40, 13);
           this.label6.TabIndex = 15;
           this.label6.Text = "&Pause:";
           //
           // ringSpacingUpDown
           //
           this.ringSpacingUpDown.Location = new System.Drawing.Point(111, 273);
           this.ringSpacingUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.ringSpacingUpDown.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
           this.ringSpacingUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.ringSpacingUpDown.Name = "ringSpacingUpDown";
           this.ringSpacingUpDown.Size = new System.Drawing.Size(38, 20);
           this.ringSpacingUpDown.TabIndex = 18;
           this.ringSpacingUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
           //
           // label7
           //
           this.label7.AutoSize = true;
           this.label7.Location = new System.Drawing.Point(2, 275);
           this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label7.Name = "label7";
           this.label7.Size = new System.Drawing.Size(72, 13);
           this.label7.TabIndex = 17;
           this.label7.Text = "Rin&g spacing:";
           //
           // ringsPerIntervalUpDown
           //
           this.ringsPerIntervalUpDown.Location = new System.Drawing.Point(111, 295);
           this.ringsPerIntervalUpDown.Margin = new System.Windows.Forms.Padding(2);
           this.ringsPerIntervalUpDown.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
           this.ringsPerIntervalUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
           this.ringsPerIntervalUpDown.Name = "ringsPerIntervalUpDown";
           this.ringsPerIntervalUpDown.Size = new System.Drawing.Size(38, 20);
           this.ringsPerIntervalUpDown.TabIndex = 20;
           this.ringsPerIntervalUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
           //
           // label8
           //
           this.label8.AutoSize = true;
           this.label8.Location = new System.Drawing.Point(2, 297);
           this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
           this.label8.Name = "label8";
           this.label8.Size = new System.Drawing.Size(92, 13);
           this.label8.TabIndex = 19;
           this.label8.Text = "Rings per inter&val:";
           //
           // textFormatButton
           //
           this.textFormatButton.Location = new System.Drawing.Point(4, 322);
           this.textFormatButton.Margin = new System.Windows.Forms.Padding(2);
           this.textFormatButton.Name = "textFormatButton";
           this.textFormatButton.Size = new System.Drawing.Size(90, 23);
           this.textFormatButton.TabIndex = 21;
           this.textFormatButton.Text = "Te&xt format...";
           this.textFormatButton.UseVisualStyleBackColor = true;
           //
           // _defaultTextLabel
           //
           this._defaultTextLabel.AutoSize = true;
           this._defaultTextLabel.Location = new System.Drawing.Point(2, 384);
           this._defaultTextLabel.Name = "_defaultTextLabel";
           this._defaultTextLabel.Size = new System.Drawing.Size(64, 13);
           this._defaultTextLabel.TabIndex = 24;
           this._defaultTextLabel.Text = "De&fault text:";
           //
           // _textBoxDefaultText
           //
           this._textBoxDefaultText.AcceptsReturn = true;
           this._textBoxDefaultText.Location = new System.Drawing.Point(111, 384);
           this._textBoxDefaultText.MaxLength = 40;
           this._textBoxDefaultText.Multiline = true;
           this._textBoxDefaultText.Name = "_textBoxDefaultText";
           this._textBoxDefaultText.Size = new System.Drawing.Size(135, 46);
           this._textBoxDefaultText.TabIndex = 25;
           this._textBoxDefaultText.TextChanged += new System.EventHandler(this._textBoxDefaultText_TextChanged);
           this._textBoxDefaultText.KeyDown += new System.Windows.Forms.KeyEventHandler(this._textBoxDefaultText_KeyDown);
           //
           // _animateCheckBox
           //
           this._animateCheckBox.AutoSize = true;
           this._animateCheckBox.Location = new System.Drawing.Point(5, 29);
           this._animateCheckBox.Name = "_animateCheckBox";
           this._animateCheckBox.Size = new System.Drawing.Size(64, 17);
           this._animateCheckBox.TabIndex = 2;
           this._animateCheckBox.Text = "&Animate";
           this._animateCheckBox.UseVisualStyleBackColor = true;
           this._animateCheckBox.CheckedChanged += new System.EventHandler(this._animateCheckBox_CheckedChanged);
           //
           // _textFormatVariableLabel
           //
           this._textFormatVariableLabel.AutoSize = true;
           this._textFormatVariableLabel.Location = new System.Drawing.Point(2, 354);
           this._textFormatVariableLabel.Name = "_textFormatVariableLabel";
           this._textFormatVariableLabel.Size = new System.Drawing.Size(103, 13);
           this._textFormatVariableLabel.TabIndex = 22;
           this._textFormatVariableLabel.Text = "Text format &variable:";
           //
           // _textVariableTextBox
           //
           this._textVariableTextBox.Location = new System.Drawing.Point(111, 351);
           this._textVariableTextBox.MaxLength = 50;
           this._textVariableTextBox.Name = "_textVariableTextBox";
           this._textVariableTextBox.Size = new System.Drawing.Size(240, 20);
           this._textVariableTextBox.TabIndex = 23;
           //
           // _labelTextBox
           //
           this._labelTextBox.Location = new System.Drawing.Point(111, 1);
           this._labelTextBox.MaxLength = 50;
           this._labelTextBox.Name = "_labelTextBox";
           this._labelTextBox.Size = new System.Drawing.Size(240, 20);
           this._labelTextBox.TabIndex = 1;
           //
           // _labelLabel
           //
           this._labelLabel.AutoSize = true;
           this._labelLabel.Location = new System.Drawing.Point(2, 4);
           this._labelLabel.Name = "_labelLabel";
           this._labelLabel.Size = new System.Drawing.Size(36, 13);
           this._labelLabel.TabIndex = 0;
           this._labelLabel.Text = "&Label:";
           //
           // YouAreHereMarkerPropertiesControl
           //
           this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
           this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
           this.Controls.Add(this._labelTextBox);
           this.Controls.Add(this._labelLabel);
           this.Controls.Add(this._textVariableTextBox);
           this.Controls.Add(this._textFormatVariableLabel);
           this.Controls.Add(this._animateCheckBox);
           this.Controls.Add(this._textBoxDefaultText);
           this.Controls.Add(this._defaultTextLabel);
           this.Controls.Add(this.textFormatButton);
           this.Controls.Add(this.ringsPerIntervalUpDown);
           this.Controls.Add(this.label8);
           this.Controls.Add(this.ringSpacingUpDown);
           this.Controls.Add(this.label7);
           this.Controls.Add(this.pauseUpDown);
           this.Controls.Add(this.label6);
           this.Controls.Add(this.durationUpDown);
           this.Controls.Add(this.label5);
           this.Controls.Add(this.outerColorButton);
           this.Controls.Add(this.outerThicknessUpDown);
           this.Controls.Add(this.label3);
           this.Controls.Add(this.outerDiameterUpDown);
           this.Controls.Add(this.label4);
           this.Controls.Add(this.innerColorButton);
           this.Controls.Add(this.innerThicknessUpDown);
           this.Controls.Add(this.label2);
           this.Controls.Add(this.innerDiameterUpDown);
           this.Controls.Add(this.label1);
           this.Margin = new System.Windows.Forms.Padding(2);
           this.Name = "YouAreHereMarkerPropertiesControl";
           this.Size = new System.Drawing.Size(362, 438);
           ((System.ComponentModel.ISupportInitialize)(this.innerDiameterUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.innerThicknessUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.outerThicknessUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.outerDiameterUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.durationUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.pauseUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.ringSpacingUpDown)).EndInit();
           ((System.ComponentModel.ISupportInitialize)(this.ringsPerIntervalUpDown)).EndInit();
           this.ResumeLayout(false);
           this.PerformLayout();

   }

   private Label label1;
   private NumericUpDown innerDiameterUpDown;
   private NumericUpDown innerThicknessUpDown;
   private Label label2;
   private Button innerColorButton;
   private Button outerColorButton;

   private NumericUpDown outerThicknessUpDown;
   private Label label3;
   private NumericUpDown outerDiameterUpDown;
   private Label label4;
   private Label label5;
   private NumericUpDown durationUpDown;
   private NumericUpDown pauseUpDown;
   private Label label6;

   private NumericUpDown ringSpacingUpDown;
   private Label label7;
   private NumericUpDown ringsPerIntervalUpDown;
   private Label label8;
   private Button textFormatButton;
   private Label _defaultTextLabel;
   private TextBox _textBoxDefaultText;

   /// <summary>
   /// Required designer variable.
   /// </summary>
#pragma warning disable IDE1006 // Naming Styles
   private System.ComponentModel.IContainer? components = null;
   private CheckBox _animateCheckBox;
   private Label _textFormatVariableLabel;
   /// <summary>
   /// The bottom of _labelTextBox and the top of this box bound the preview clip in DoPaint, so
   /// moving either resizes the preview area.
   /// </summary>
   private TextBox _textVariableTextBox;
   private TextBox _labelTextBox;
   private Label _labelLabel;
#pragma warning restore IDE1006 // Naming Styles

   #endregion
}
