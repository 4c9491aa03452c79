/*
 * Edits a VideoContent's scale mode and preferred video player. The constructor builds
 * _allowedPlayers from the VideoPlayerType values except QuickTime, and the player combo box lists
 * them in the same order, so a combo index maps directly to an array index. Read selects the
 * stored player, or the first allowed one when it is not in the list. Each player change enables
 * or disables the scale combo box and any sibling LoopPropertiesControl; both are disabled for the
 * Direct player.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;

namespace ContentManager.UI.PropertyControls
{
    public class VideoPropertiesControl : EntityPropertiesControl
    {
        /// <summary>
        /// Player choices in the same order as the combo box items; SelectedPreferredPlayer depends
        /// on that alignment.
        /// </summary>
        private readonly VideoPlayerType[] _allowedPlayers;
        private IContainer components;
        private ImageScaleModeComboBox _scaleModeComboBox;
        private Label _scaleModeLabel;
        private ComboBox _videoPlayerComboBox;
        private Label _videoPlayerLabel;

        /// <summary>
        /// Expects an item to be selected, since SelectedIndex -1 cannot index the array.
        /// </summary>
        private VideoPlayerType SelectedPreferredPlayer
        {
            get { return this._allowedPlayers[this._videoPlayerComboBox.SelectedIndex]; }
        }

        public VideoPropertiesControl()
        {
            InitializeComponent();
            this._allowedPlayers = Enum.GetValues(typeof(VideoPlayerType))
                                       .OfType<VideoPlayerType>()
                                       .Where(vpt => vpt != VideoPlayerType.QuickTime)
                                       .ToArray();
            InitializeComboBox();
        }
        private void InitializeComboBox()
        {
            // Batching the adds avoids a redraw per item; each item is wrapped so the list shows
            // Display text while keeping the enum value.
            this._videoPlayerComboBox.BeginUpdate();
            this._videoPlayerComboBox.Items.Clear();
            foreach (var v in _allowedPlayers)
            {
                var item = new VideoPlayerTypeItem(v);
                this._videoPlayerComboBox.Items.Add(item);
            }
            this._videoPlayerComboBox.DisplayMember = "Display";
            _videoPlayerComboBox.ValueMember = "Value";
            this._videoPlayerComboBox.EndUpdate();
        }
        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var content = (VideoContent)value;
            this._scaleModeComboBox.ScaleMode = content.ScaleMode;
            // A stored player that is not allowed, such as QuickTime, gives -1 here and falls back
            // to index 0.
            int preferredPlayerIndex = Array.IndexOf(this._allowedPlayers, content.PreferredPlayer);
            if (preferredPlayerIndex < 0)
            {
                preferredPlayerIndex = 0;
            }
            // Changing the index fires SelectedIndexChanged, but the explicit checks below still
            // run when the index is unchanged.
            this._videoPlayerComboBox.SelectedIndex = preferredPlayerIndex;
            CheckScaleControl();
            CheckLoopControl();
            this.RaiseStateChanged();
        }
        public override void Write(object value)
        {
            var content = (VideoContent)value;
            content.ScaleMode = this._scaleModeComboBox.ScaleMode;
            // Writes the enum from the aligned array, not from the combo box item itself.
            content.PreferredPlayer = SelectedPreferredPlayer;
        }
        private void _videoPlayerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.RaiseStateChanged();
            this.CheckScaleControl();
            this.CheckLoopControl();
        }
        private void CheckScaleControl()
        {
            this._scaleModeComboBox.Enabled = CanScale;
        }
        private bool CanScale
        {
            get { return this.SelectedPreferredPlayer != VideoPlayerType.Direct; }
        }
        private void CheckLoopControl()
        {
            // Without a parent there are no sibling loop controls, so this is skipped until the
            // control has been placed on a form.
            if (this.Parent == null)
            {
                return;
            }
            foreach (LoopPropertiesControl loopControl in this.Parent.Controls.OfType<LoopPropertiesControl>())
            {
                // The chained assignment sets Enabled and AllowFiniteLoopCount to the same value
                // on each sibling loop control.
                loopControl.Enabled = loopControl.AllowFiniteLoopCount = CanLoop;
            }
        }
        private bool CanLoop
        {
            get { return this.SelectedPreferredPlayer != VideoPlayerType.Direct; }
        }
        private void _scaleModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.RaiseStateChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._scaleModeComboBox = new ImageScaleModeComboBox();
            this._scaleModeLabel = new Label();
            this._videoPlayerComboBox = new ComboBox();
            this._videoPlayerLabel = new Label();
            this.SuspendLayout();
            // 
            // _scaleModeComboBox
            // 
            this._scaleModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._scaleModeComboBox.FormattingEnabled = true;
            this._scaleModeComboBox.Location = new Point(139, 0);
            this._scaleModeComboBox.Name = "_scaleModeComboBox";
            this._scaleModeComboBox.Size = new Size(233, 21);
            this._scaleModeComboBox.TabIndex = 1;
            this._scaleModeComboBox.SelectedIndexChanged += this._scaleModeComboBox_SelectedIndexChanged;
            // 
            // _scaleModeLabel
            // 
            this._scaleModeLabel.AutoSize = true;
            this._scaleModeLabel.Location = new Point(3, 3);
            this._scaleModeLabel.Name = "_scaleModeLabel";
            this._scaleModeLabel.Size = new Size(66, 13);
            this._scaleModeLabel.TabIndex = 0;
            this._scaleModeLabel.Text = "&Scale mode:";
            // 
            // _videoPlayerComboBox
            // 
            this._videoPlayerComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._videoPlayerComboBox.FormattingEnabled = true;
            this._videoPlayerComboBox.Location = new Point(139, 27);
            this._videoPlayerComboBox.Name = "_videoPlayerComboBox";
            this._videoPlayerComboBox.Size = new Size(233, 21);
            this._videoPlayerComboBox.TabIndex = 3;
            this._videoPlayerComboBox.SelectedIndexChanged += this._videoPlayerComboBox_SelectedIndexChanged;
            // 
            // _videoPlayerLabel
            // 
            this._videoPlayerLabel.AutoSize = true;
            this._videoPlayerLabel.Location = new Point(3, 30);
            this._videoPlayerLabel.Name = "_videoPlayerLabel";
            this._videoPlayerLabel.Size = new Size(100, 13);
            this._videoPlayerLabel.TabIndex = 2;
            this._videoPlayerLabel.Text = "&Video player to use:";
            // 
            // VideoPropertiesControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._scaleModeComboBox);
            this.Controls.Add(this._scaleModeLabel);
            this.Controls.Add(this._videoPlayerLabel);
            this.Controls.Add(this._videoPlayerComboBox);
            this.Name = "VideoPropertiesControl";
            this.Size = new Size(378, 51);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Combo box item pairing a player value with its display text; ToString returns the same
        /// text for default rendering.
        /// </summary>
        private class VideoPlayerTypeItem
        {
            public VideoPlayerType Value { get; }
            public string Display
            {
                get
                {
                    return VideoContent.VideoPlayerTypeText(Value);
                }
            }

            public VideoPlayerTypeItem(VideoPlayerType value)
            {
                this.Value = value;
            }

            public override string ToString()
            {
                return Display;
            }
        }
    }
}
