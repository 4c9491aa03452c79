/*
 * Shows zoom-out and zoom-in buttons around a drop-down of preset levels and exposes the result as
 * Zoom, IsFit and ZoomLevel. Buttons, drop-down and the public methods all go through the
 * ZoomLevel setter, which checks the level against ZoomButtonsViewModel.ZoomLevels, updates Zoom
 * and the drop-down, and raises ZoomChanged. The level int.MinValue means fit to screen: it sets
 * IsFit and raises ZoomChanged but leaves Zoom untouched.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.UI.ViewModels.Controls;
using ZalvaTro.Base;

namespace ContentManager.UI.Controls
{
    public class ZoomControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Button zoomInButton;
        private System.Windows.Forms.Label zoomTextLabel;
        private System.Windows.Forms.Button zoomOutButton;
        private System.Windows.Forms.ComboBox zoomComboBox;

        private IContainer components;

        /// <summary>
        /// Index into ZoomButtonsViewModel.ZoomLevels; 4 is both the starting level and the one Fit
        /// to Screen resets to.
        /// </summary>
        private int _currentZoomLevel = 4;
        /// <summary>
        /// True while code changes the drop-down selection, so ZoomComboBox_SelectedIndexChanged
        /// does not call the ZoomLevel setter again.
        /// </summary>
        private bool _ignoreSelectionChanged;
        
        /// <summary>
        /// Drop-down entry pairing a ZoomLevel value with its text; ToString supplies the text the
        /// combo box shows.
        /// </summary>
        class ZoomItem
        {
            public int Level { get; set; }
            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        public ZoomControl()
        {
            InitializeComponent();
            // The flag keeps the initial selection from raising ZoomChanged; Zoom is assigned
            // directly afterwards instead.
            this._ignoreSelectionChanged = true;
            zoomComboBox.Items.Add(new ZoomItem() { Level = 0, Name = "16%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 1, Name = "32%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 2, Name = "50%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 3, Name = "64%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 4, Name = "100%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 5, Name = "200%" });
            zoomComboBox.Items.Add(new ZoomItem() { Level = 6, Name = "300%" });
            // Fit to Screen uses int.MinValue so the setter can tell it apart from any index; it
            // must stay last for DisableFit.
            zoomComboBox.Items.Add(new ZoomItem() { Level = int.MinValue, Name = "Fit to Screen" });            
            zoomComboBox.SelectedIndex = 4;
            this._ignoreSelectionChanged = false;
            Zoom = ZoomButtonsViewModel.ZoomLevels[4];
        }

        public decimal Zoom { get; private set; }
        public bool IsFit { get; private set; }

        public event EventHandler ZoomChanged;

        protected virtual void OnZoomChanged(EventArgs e)
        {
            if (this.ZoomChanged != null)
                this.ZoomChanged(this, e);
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ZoomLevel
        {
            get { return this._currentZoomLevel; }
            // Out-of-range values other than int.MinValue are ignored with no event, so ZoomIn at
            // the top level or ZoomOut at level 0 does nothing.
            set
            {
                if (value >= 0 && value <= ZoomButtonsViewModel.ZoomLevels.Length - 1)
                {                    
                    this._currentZoomLevel = value;
                    this.Zoom = ZoomButtonsViewModel.ZoomLevels[this._currentZoomLevel];
                    this._ignoreSelectionChanged = true;

                    // If no drop-down item has this level, the selection is left as it was.
                    foreach (ZoomItem item  in zoomComboBox.Items)
                    {
                        if (this._currentZoomLevel == item.Level)
                        {
                            zoomComboBox.SelectedItem = item;
                            break;
                        }
                    }                   
                    this._ignoreSelectionChanged = false;
                    this.UpdateZoomLabel();
                    this.IsFit = false;
                    this.OnZoomChanged(EventArgs.Empty);
                }
                else if (value == int.MinValue)
                {
                    // Fit keeps Zoom and the drop-down as they were and resets the stored level to
                    // 4, so a following ZoomIn moves to level 5 and ZoomOut to level 3.
                    this._currentZoomLevel = 4;
                    this.IsFit = true;
                    zoomInButton.Focus();
                    this.OnZoomChanged(EventArgs.Empty);
                }
            }
        }

        public void ZoomIn()
        {
            this.ZoomLevel++;
        }

        public void ZoomOut()
        {
            this.ZoomLevel--;
        }

        public void ZoomActual()
        {
            this.ZoomLevel = 4;
        }

        public void HideLabel()
        {
            zoomTextLabel.Visible = false;
            this.zoomInButton.Left -= zoomTextLabel.Width;
            this.zoomComboBox.Left -= zoomTextLabel.Width;
            this.zoomOutButton.Left -= zoomTextLabel.Width;
            this.Width -= zoomTextLabel.Width;
        }
        
        /// <summary>
        /// Removes the last item, which after construction is Fit to Screen, and narrows the
        /// drop-down list to the box's own width.
        /// </summary>
        public void DisableFit()
        {
            zoomComboBox.Items.RemoveAt(zoomComboBox.Items.Count - 1);
            zoomComboBox.DropDownWidth = zoomComboBox.Width;
        }

        private void UpdateZoomLabel()
        {
            // Truncates to whole percent: a Zoom of 0.333 shows 33%.
            zoomComboBox.Text = string.Format("{0}%", (int)(Zoom * 100));
        }

        private void ZoomInButton_Click(object sender, System.EventArgs e)
        {
            this.ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, System.EventArgs e)
        {
            this.ZoomOut();
        }

        private void ZoomComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this._ignoreSelectionChanged)
                this.ZoomLevel = (zoomComboBox.SelectedItem as ZoomItem).Level;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Lays the parts out left to right in a 150-pixel-wide control: label at 0, zoom-out
        /// button at 37, drop-down at 67, zoom-in button at 122.
        /// </summary>
        private void InitializeComponent()
        {
        	this.zoomInButton = new System.Windows.Forms.Button();
        	this.zoomTextLabel = new System.Windows.Forms.Label();
        	this.zoomOutButton = new System.Windows.Forms.Button();
        	this.zoomComboBox = new System.Windows.Forms.ComboBox();
        	this.SuspendLayout();
        	// 
        	// zoomInButton
        	// 
        	this.zoomInButton.Image = global::ContentManager.UI.Properties.Resources.cm_ico_16x16_zoomin;
        	this.zoomInButton.Location = new System.Drawing.Point(122, 0);
        	this.zoomInButton.Name = "zoomInButton";
        	this.zoomInButton.Size = new System.Drawing.Size(25, 25);
        	this.zoomInButton.TabIndex = 1;
        	this.zoomInButton.UseVisualStyleBackColor = true;
        	this.zoomInButton.Click += new System.EventHandler(this.ZoomInButton_Click);
        	// 
        	// zoomTextLabel
        	// 
        	this.zoomTextLabel.Location = new System.Drawing.Point(0, 0);
        	this.zoomTextLabel.Name = "zoomTextLabel";
        	this.zoomTextLabel.Size = new System.Drawing.Size(38, 22);
        	this.zoomTextLabel.TabIndex = 0;
        	this.zoomTextLabel.Text = "Zoom:";
        	this.zoomTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        	// 
        	// zoomOutButton
        	// 
        	this.zoomOutButton.BackColor = System.Drawing.Color.Transparent;
        	this.zoomOutButton.Image = global::ContentManager.UI.Properties.Resources.cm_ico_16x16_zoomout;
        	this.zoomOutButton.Location = new System.Drawing.Point(37, 0);
        	this.zoomOutButton.Name = "zoomOutButton";
        	this.zoomOutButton.Size = new System.Drawing.Size(25, 25);
        	this.zoomOutButton.TabIndex = 3;
        	this.zoomOutButton.UseVisualStyleBackColor = false;
        	this.zoomOutButton.Click += new System.EventHandler(this.ZoomOutButton_Click);
        	// 
        	// zoomComboBox
        	// 
        	this.zoomComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.zoomComboBox.DropDownWidth = 75;
        	this.zoomComboBox.Location = new System.Drawing.Point(67, 2);
        	this.zoomComboBox.Name = "zoomComboBox";
        	this.zoomComboBox.Size = new System.Drawing.Size(50, 21);
        	this.zoomComboBox.TabIndex = 2;
        	this.zoomComboBox.SelectedIndexChanged += new System.EventHandler(this.ZoomComboBox_SelectedIndexChanged);
        	// 
        	// ZoomControl
        	// 
        	this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.Controls.Add(this.zoomComboBox);
        	this.Controls.Add(this.zoomInButton);
        	this.Controls.Add(this.zoomTextLabel);
        	this.Controls.Add(this.zoomOutButton);
        	this.Name = "ZoomControl";
        	this.Size = new System.Drawing.Size(150, 25);
        	this.ResumeLayout(false);
        }
		#endregion
	}
}
