/*
 * Provides a zoom bar with zoom-out and zoom-in buttons and a drop-down of preset levels. It keeps
 * an index into ZoomButtonsViewModel.ZoomLevels, the Zoom value read from that array, and a fit
 * flag. The buttons, the combo box and the public methods all go through the ZoomLevel setter,
 * which checks the index, updates Zoom, syncs the combo selection and raises ZoomChanged. A flag
 * suppresses the combo's selection event while code changes the selection, so the setter is not
 * re-entered.
 */
using System;
using System.ComponentModel;
using DesignerSerializationVisibility = System.ComponentModel.DesignerSerializationVisibility;
using Browsable = System.ComponentModel.BrowsableAttribute;
using DesignerSerializationVisibilityAttribute = System.ComponentModel.DesignerSerializationVisibilityAttribute;
using System.Windows.Forms;
using ZoomButtonsViewModel = ContentManager.UI.ViewModels.Controls.ZoomButtonsViewModel;

namespace ContentManager.UI.Forms.Controls
{
    public class ZoomControl : UserControl
    {
        #region Private Properties
        /// <summary>
        /// Index into ZoomButtonsViewModel.ZoomLevels. The starting value 4 is the level the
        /// constructor selects, shown as "100%" in the combo box.
        /// </summary>
        private int _currentZoomLevel = 4;

        /// <summary>
        /// While true, ZoomComboBox_SelectedIndexChanged returns at once, so selections made by
        /// code do not call back into the ZoomLevel setter.
        /// </summary>
        private bool _ignoreSelectionChanged;

        private IContainer components;
        private Button zoomInButton;
        private Label zoomTextLabel;
        private Button zoomOutButton;
        private ComboBox zoomComboBox;
        #endregion

        #region Overrides
        public ZoomControl()
        {
            InitializeComponent();

            // The flag is raised before the items are filled and selected, so setting
            // SelectedIndex does not run the ZoomLevel setter during construction.
            _ignoreSelectionChanged = true;
            zoomComboBox.Items.Add(new ZoomItem { Level = 0, Name = "16%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 1, Name = "32%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 2, Name = "50%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 3, Name = "64%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 4, Name = "100%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 5, Name = "200%" });
            zoomComboBox.Items.Add(new ZoomItem { Level = 6, Name = "300%" });
            // Int32.MinValue marks the fit item. It has to stay last because DisableFit removes
            // the last item.
            zoomComboBox.Items.Add(new ZoomItem { Level = Int32.MinValue, Name = "Fit to Screen" });
            zoomComboBox.SelectedIndex = 4;

            _ignoreSelectionChanged = false;
            // Zoom is set directly rather than through ZoomLevel, so no ZoomChanged event is
            // raised during construction.
            Zoom = ZoomButtonsViewModel.ZoomLevels[4];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the current Zoom percentage.
        /// </summary>
        public decimal Zoom { get; private set; }

        /// <summary>
        /// Gets whether the zoom on this control is set to "Fit" mode.
        /// </summary>
        public bool IsFit { get; private set; }

        /// <summary>
        /// Occurs when the zoom has changed.
        /// </summary>
        public event EventHandler ZoomChanged;

        /// <summary>
        /// Raises the <see cref="ZoomChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnZoomChanged(EventArgs e)
        {
            EventHandler handler = ZoomChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sets and gets the zoom level. The zoom level must be a valid index into the available zoom levels, or <see cref="Int32.MinValue"/> to fit to the screen.
        /// </summary>
        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ZoomLevel
        {
            get
            {
                return _currentZoomLevel;
            }
            set
            {
                // Out-of-range values other than Int32.MinValue are ignored with no event. For
                // example, ZoomOut at level 0 sets -1, which leaves every value unchanged.
                if (value >= 0 && value <= ZoomButtonsViewModel.ZoomLevels.Length - 1)
                {
                    _currentZoomLevel = value;
                    Zoom = ZoomButtonsViewModel.ZoomLevels[_currentZoomLevel];

                    // The combo selection is synced under the flag so the selection event does not
                    // set ZoomLevel a second time.
                    _ignoreSelectionChanged = true;
                    foreach (ZoomItem item in zoomComboBox.Items)
                    {
                        if (_currentZoomLevel == item.Level)
                        {
                            zoomComboBox.SelectedItem = item;
                            break;
                        }
                    }
                    _ignoreSelectionChanged = false;

                    UpdateZoomLabel();

                    IsFit = false;

                    OnZoomChanged(EventArgs.Empty);
                }
                else if (value == Int32.MinValue)
                {
                    // Fit mode resets the index to 4 but leaves Zoom at its previous value, so a
                    // later ZoomIn steps from level 4 to 5.
                    _currentZoomLevel = 4;
                    IsFit = true;
                    zoomInButton.Focus();

                    OnZoomChanged(EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Methods
        ///<summary>
        /// Zooms the scrapbook in a single zoom level.
        /// </summary>
        public void ZoomIn()
        {
            // Reads the current level and sets one higher; past the last level the setter ignores
            // the value.
            ZoomLevel++;
        }

        /// <summary>
        /// Zooms the scrapbook out a single zoom level.
        /// </summary>
        public void ZoomOut()
        {
            ZoomLevel--;
        }

        /// <summary>
        /// Zooms the scrapbook to an actual size.
        /// </summary>
        public void ZoomActual()
        {
            ZoomLevel = 4;
        }

        /// <summary>
        /// Hides the Zoom: label for single tile scrapbooking
        /// </summary>
        public void HideLabel()
        {
            this.zoomTextLabel.Visible = false;

            // Each remaining control shifts left by the hidden label's width, and the whole
            // control shrinks by the same amount.
            zoomInButton.Left -= zoomTextLabel.Width;
            zoomComboBox.Left -= zoomTextLabel.Width;
            zoomOutButton.Left -= zoomTextLabel.Width;

            this.Width -= zoomTextLabel.Width;
        }

        /// <summary>
        /// Removes the "Fit to Screen" option.
        /// </summary>
        public void DisableFit()
        {
            // Removes the last item, which is "Fit to Screen" as long as the constructor's order
            // of adding items holds.
            zoomComboBox.Items.RemoveAt(zoomComboBox.Items.Count - 1);
            zoomComboBox.DropDownWidth = zoomComboBox.Width;
        }

        /// <summary>
        /// Updates the zoom label to the current percentage.
        /// </summary>
        private void UpdateZoomLabel()
        {
            // Truncates Zoom times 100 to an int, so 0.5 gives "50%" and 0.333 gives "33%".
            zoomComboBox.Text = String.Format("{0}%", (int)(Zoom * 100));
        }
        #endregion

        #region Events
        private void ZoomInButton_Click(object sender, EventArgs e)
        {
            ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, EventArgs e)
        {
            ZoomOut();
        }

        private void ZoomComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ignoreSelectionChanged)
                return;

            // The selected item's Level goes to the setter, which treats Int32.MinValue as fit
            // mode.
            ZoomLevel = ((ZoomItem)zoomComboBox.SelectedItem).Level;
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.zoomInButton = new Button();
            this.zoomTextLabel = new Label();
            this.zoomOutButton = new Button();
            this.zoomComboBox = new ComboBox();
            this.SuspendLayout();
            // 
            // zoomInButton
            // 
            this.zoomInButton.Image = ContentManager.UI.Forms.Properties.Resources.cm_ico_16x16_zoomin;
            this.zoomInButton.Location = new System.Drawing.Point(122, 0);
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size(25, 25);
            this.zoomInButton.TabIndex = 1;
            this.zoomInButton.UseVisualStyleBackColor = true;
            this.zoomInButton.Click += new EventHandler(this.ZoomInButton_Click);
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
            this.zoomOutButton.Image = ContentManager.UI.Forms.Properties.Resources.cm_ico_16x16_zoomout;
            this.zoomOutButton.Location = new System.Drawing.Point(37, 0);
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size(25, 25);
            this.zoomOutButton.TabIndex = 3;
            this.zoomOutButton.UseVisualStyleBackColor = false;
            this.zoomOutButton.Click += new EventHandler(this.ZoomOutButton_Click);
            // 
            // zoomComboBox
            // 
            this.zoomComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.zoomComboBox.DropDownWidth = 75;
            this.zoomComboBox.Location = new System.Drawing.Point(67, 2);
            this.zoomComboBox.Name = "zoomComboBox";
            this.zoomComboBox.Size = new System.Drawing.Size(50, 21);
            this.zoomComboBox.TabIndex = 2;
            this.zoomComboBox.SelectedIndexChanged += new EventHandler(this.ZoomComboBox_SelectedIndexChanged);
            // 
            // ZoomControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.zoomComboBox);
            this.Controls.Add(this.zoomInButton);
            this.Controls.Add(this.zoomTextLabel);
            this.Controls.Add(this.zoomOutButton);
            this.Name = "ZoomControl";
            this.Size = new System.Drawing.Size(150, 25);
            this.ResumeLayout(false);
        }
        #endregion

        #region ZoomItem
        /// <summary>
        /// Combo-box entry pairing a level index, or Int32.MinValue for fit, with its display text;
        /// ToString returns that text for the list.
        /// </summary>
        private class ZoomItem
        {
            public int Level { get; set; }
            public string Name { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }
        #endregion
    }
}
