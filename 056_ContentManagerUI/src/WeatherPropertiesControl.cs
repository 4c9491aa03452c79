/*
 * Edits the item count, start index, temperature unit and layout of a YahooWeatherContent. Read
 * copies the content's values into private fields and pushes them to the controls. User edits
 * update those fields and raise a state change. Write copies the fields back to a content object.
 * Layout editing runs in the async EditLayout, which is reached either from the "..." button or
 * through EditPropertiesAsync; it awaits a font download that must succeed before the layout
 * dialog is built.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ZalvaTro.UtilWpf;
using System.Windows.Threading;
using System.Windows;
using ContentManager.UI.LiveData;
using System.Windows.Forms;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Properties;
using ContentManager.UI.Settings;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.Wpf.LiveData;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData.Descriptors;
using ContentManager.UI.Wpf.Preview;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// Control used to edit properties of a weather content.
    /// </summary>
    public class WeatherPropertiesControl : EntityPropertiesControl, IWormholableAsync
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox layoutTextBox;
        private System.Windows.Forms.Button layoutButton;
        private System.Windows.Forms.NumericUpDown _numericUpDownItems;
        private System.Windows.Forms.Label _labelNumberOfItemsTitle;
        private System.Windows.Forms.Label _itemIndexLabel;
        private System.Windows.Forms.NumericUpDown _numericUpDownItemIndex;
        private System.Windows.Forms.Label _unitLabel;
        private System.Windows.Forms.RadioButton _rbFahrenheit;
        private System.Windows.Forms.RadioButton _rbCelsius;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Set once the layout dialog returns a changed layout. Write checks it to decide whether
        /// to overwrite the content's existing layout.
        /// </summary>
        private bool _layoutUpdated;
        /// <summary>
        /// These starting values match the designer's initial spinner values of 3 and 1.
        /// </summary>
        private int _items = 3;
        private int _itemIndex = 1;
        private YahooWeatherContent.TemperatureUnits _temperatureUnit;
        /// <summary>
        /// Used as the layout whenever the content read has none.
        /// </summary>
        private WeatherConditionsLayout _layout = WeatherConditionsLayout.CreateDefaultLayout();

        /// <summary>
        /// Creates a new instance of the <see cref="WeatherPropertiesControl"/> class.
        /// </summary>
        public WeatherPropertiesControl()
        {
            InitializeComponent();

            // Both spinners accept 1 to 6, with the minimum of 1 set in the designer. A content
            // Items or ItemIndex outside that range makes UpdateControls throw, because
            // NumericUpDown.Value rejects out-of-range values.
            _numericUpDownItems.Maximum = 6;
            _numericUpDownItemIndex.Maximum = 6;
        }

        /// <summary>
        /// Setting a spinner value or a radio button fires its change handler, which calls this
        /// method again. The nesting stops because assigning an unchanged value raises no further
        /// event.
        /// </summary>
        protected virtual void UpdateControls()
        {
            layoutTextBox.Text = _layout.ToString();
            _numericUpDownItems.Value = _items;
            _numericUpDownItemIndex.Value = _itemIndex;

            if (_temperatureUnit == YahooWeatherContent.TemperatureUnits.Fahrenheit)
                _rbFahrenheit.Checked = true;
            else
                _rbCelsius.Checked = true;
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);

            // Any object other than a YahooWeatherContent throws InvalidCastException here.
            var weatherContent = (YahooWeatherContent)value;
            _items = weatherContent.Items;
            _itemIndex = weatherContent.ItemIndex;
            _temperatureUnit = weatherContent.TemperatureUnit;

            // The layout is cloned so that dialog edits stay local until Write. A null layout
            // keeps the current _layout.
            if (weatherContent.Layout != null)
                _layout = (WeatherConditionsLayout)weatherContent.Layout.Clone();

            // All fields are assigned before this call, so the nested handler calls it triggers
            // push only the new values.
            UpdateControls();
        }

        public override void Write(object value)
        {
            base.Write(value);

            YahooWeatherContent newContent = (YahooWeatherContent)value;

            newContent.Items = _items;
            newContent.ItemIndex = _itemIndex;

            // The content keeps its own layout unless the dialog changed it. A content with no
            // layout receives _layout, which after Write is the same instance the control holds.
            if (_layoutUpdated || newContent.Layout == null)
                newContent.Layout = _layout;

            newContent.TemperatureUnit = _temperatureUnit;
        }
        
        public event EventHandler<EntityPropertiesDialogEventArgs> LayoutDialogShow;
        /// <summary>
        /// Raised just before the layout dialog opens, carrying its view model.
        /// </summary>
        protected virtual void OnLayoutDialogShow(EntityPropertiesDialogEventArgs e)
        {
            LayoutDialogShow?.Invoke(this, e);
        }

        /// <summary>
        /// Only the Layout property type is handled. Any other type returns false without showing
        /// UI.
        /// </summary>
        public async Task<bool> EditPropertiesAsync(WormholePropertyType type)
        {
            if (type == WormholePropertyType.Layout)
                return await EditLayout(true);

            return false;
        }

        private async Task<bool> EditLayout(bool wormhole)
        {
            var settings = new ViewModels.LiveData.LayoutSettings(Context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory());

            WeatherLayoutDialogViewModel viewModel = new WeatherLayoutDialogViewModel(settings);
            if (_layout != null)
                viewModel.Layout = _layout;

            // Download any missing fonts only once for the dialog.
            MainForm mainForm = MainForm.Instance;
            // If the fonts can't be downloaded, no dialog is shown and the edit reports false.
            var (success, resources) = await DownloadCustomFonts(mainForm);
            if (success == false)
                return false;

            // Create dialog after all the fonts are downloaded.
            LayoutDialog editForm = new LayoutDialog(viewModel, new WeatherLayoutDescriptor(settings), mainForm, resources);

            OnLayoutDialogShow(new EntityPropertiesDialogEventArgs(viewModel));

            // The preview data is created from the dialog itself, so this step must follow its
            // construction.
            settings.PreviewInitData = PreviewUtil.CreatePreviewInitDataWpf(editForm);

            // When reached through EditPropertiesAsync, the main form owns the dialog; from the
            // button, this control does.
            Control owner = wormhole ? mainForm : this;
            // A change is adopted only when the dialog returns true and the view model is dirty.
            // Otherwise _layout stays as it was and the method returns false.
            if (editForm.ShowDialogFromWinForms(owner) == true && viewModel.IsDirty)
            {
                _layout = viewModel.Layout;
                _layoutUpdated = true;
                UpdateControls();
                return true;
            }

            return false;
        }
        private async void LayoutButton_Click(object sender, EventArgs e)
        {
            // Exceptions are caught and logged so none escapes this async void handler.
            try
            {
                await EditLayout(false);
            }
            catch (System.Exception ex)
            {
                Logging.Logger.Error("Unexpected error editing layout.", ex);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            // Always valid, because the spinners and radio buttons limit every value the user can
            // enter.
            get { return true; }
        }

        private void LayoutTextBox_TextChanged(object sender, EventArgs e)
        {
            // The read-only layout text changes only through UpdateControls, so each new layout
            // raises a state change here.
            RaiseStateChanged();
        }

        private void NumericUpDownItems_ValueChanged(object sender, EventArgs e)
        {
            _items = (int)((NumericUpDown)sender).Value;
            UpdateControls();
            RaiseStateChanged();
        }

        private void NumericUpDownItemIndex_ValueChanged(object sender, EventArgs e)
        {
            _itemIndex = (int)((NumericUpDown)sender).Value;
            UpdateControls();
            RaiseStateChanged();
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler. It fires for the one being unchecked as well
            // as the one being checked, and both calls compute the same unit.
            _temperatureUnit = _rbFahrenheit.Checked
                                ? YahooWeatherContent.TemperatureUnits.Fahrenheit
                                : YahooWeatherContent.TemperatureUnits.Celsius;
            UpdateControls();
            RaiseStateChanged();
        }

        /// Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; base.Dispose disposes the child
            // controls.
            if (disposing && (components != null))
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
            this.layoutTextBox = new System.Windows.Forms.TextBox();
            this.layoutButton = new System.Windows.Forms.Button();
            this._numericUpDownItems = new System.Windows.Forms.NumericUpDown();
            this._labelNumberOfItemsTitle = new System.Windows.Forms.Label();
            this._itemIndexLabel = new System.Windows.Forms.Label();
            this._numericUpDownItemIndex = new System.Windows.Forms.NumericUpDown();
            this._unitLabel = new System.Windows.Forms.Label();
            this._rbFahrenheit = new System.Windows.Forms.RadioButton();
            this._rbCelsius = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownItemIndex)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "La&yout:";
            // 
            // layoutTextBox
            // 
            this.layoutTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutTextBox.Location = new System.Drawing.Point(0, 0);
            this.layoutTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.layoutTextBox.Name = "layoutTextBox";
            this.layoutTextBox.ReadOnly = true;
            this.layoutTextBox.Size = new System.Drawing.Size(242, 23);
            this.layoutTextBox.TabIndex = 1;
            this.layoutTextBox.TextChanged += new System.EventHandler(this.LayoutTextBox_TextChanged);
            // 
            // layoutButton
            // 
            this.layoutButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.layoutButton.Location = new System.Drawing.Point(244, 0);
            this.layoutButton.Margin = new System.Windows.Forms.Padding(0);
            this.layoutButton.Name = "layoutButton";
            this.layoutButton.Size = new System.Drawing.Size(30, 23);
            this.layoutButton.TabIndex = 2;
            this.layoutButton.Text = "&...";
            this.layoutButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.layoutButton.UseVisualStyleBackColor = true;
            this.layoutButton.Click += new System.EventHandler(this.LayoutButton_Click);
            // 
            // _numericUpDownItems
            // 
            this._numericUpDownItems.Location = new System.Drawing.Point(162, 29);
            this._numericUpDownItems.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._numericUpDownItems.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._numericUpDownItems.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numericUpDownItems.Name = "_numericUpDownItems";
            this._numericUpDownItems.Size = new System.Drawing.Size(41, 23);
            this._numericUpDownItems.TabIndex = 4;
            this._numericUpDownItems.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this._numericUpDownItems.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this._numericUpDownItems.ValueChanged += new System.EventHandler(this.NumericUpDownItems_ValueChanged);
            // 
            // _labelNumberOfItemsTitle
            // 
            this._labelNumberOfItemsTitle.AutoSize = true;
            this._labelNumberOfItemsTitle.Location = new System.Drawing.Point(4, 32);
            this._labelNumberOfItemsTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelNumberOfItemsTitle.Name = "_labelNumberOfItemsTitle";
            this._labelNumberOfItemsTitle.Size = new System.Drawing.Size(100, 15);
            this._labelNumberOfItemsTitle.TabIndex = 3;
            this._labelNumberOfItemsTitle.Text = "Number of &items:";
            // 
            // _itemIndexLabel
            // 
            this._itemIndexLabel.AutoSize = true;
            this._itemIndexLabel.Location = new System.Drawing.Point(293, 32);
            this._itemIndexLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._itemIndexLabel.Name = "_itemIndexLabel";
            this._itemIndexLabel.Size = new System.Drawing.Size(92, 15);
            this._itemIndexLabel.TabIndex = 5;
            this._itemIndexLabel.Text = "Item start inde&x:";
            // 
            // _numericUpDownItemIndex
            // 
            this._numericUpDownItemIndex.Location = new System.Drawing.Point(394, 30);
            this._numericUpDownItemIndex.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._numericUpDownItemIndex.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this._numericUpDownItemIndex.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numericUpDownItemIndex.Name = "_numericUpDownItemIndex";
            this._numericUpDownItemIndex.Size = new System.Drawing.Size(41, 23);
            this._numericUpDownItemIndex.TabIndex = 6;
            this._numericUpDownItemIndex.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this._numericUpDownItemIndex.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numericUpDownItemIndex.ValueChanged += new System.EventHandler(this.NumericUpDownItemIndex_ValueChanged);
            // 
            // _unitLabel
            // 
            this._unitLabel.AutoSize = true;
            this._unitLabel.Location = new System.Drawing.Point(4, 57);
            this._unitLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._unitLabel.Name = "_unitLabel";
            this._unitLabel.Size = new System.Drawing.Size(100, 15);
            this._unitLabel.TabIndex = 7;
            this._unitLabel.Text = "&Temperature unit:";
            // 
            // _rbFahrenheit
            // 
            this._rbFahrenheit.AutoSize = true;
            this._rbFahrenheit.Location = new System.Drawing.Point(162, 57);
            this._rbFahrenheit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._rbFahrenheit.Name = "_rbFahrenheit";
            this._rbFahrenheit.Size = new System.Drawing.Size(81, 19);
            this._rbFahrenheit.TabIndex = 8;
            this._rbFahrenheit.TabStop = true;
            this._rbFahrenheit.Text = "&Fahrenheit";
            this._rbFahrenheit.UseVisualStyleBackColor = true;
            this._rbFahrenheit.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // _rbCelsius
            // 
            this._rbCelsius.AutoSize = true;
            this._rbCelsius.Location = new System.Drawing.Point(258, 57);
            this._rbCelsius.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._rbCelsius.Name = "_rbCelsius";
            this._rbCelsius.Size = new System.Drawing.Size(62, 19);
            this._rbCelsius.TabIndex = 9;
            this._rbCelsius.TabStop = true;
            this._rbCelsius.Text = "&Celsius";
            this._rbCelsius.UseVisualStyleBackColor = true;
            this._rbCelsius.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 244F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Controls.Add(this.layoutButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.layoutTextBox, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(162, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(274, 23);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // WeatherPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._rbCelsius);
            this.Controls.Add(this._rbFahrenheit);
            this.Controls.Add(this._unitLabel);
            this.Controls.Add(this._numericUpDownItemIndex);
            this.Controls.Add(this._itemIndexLabel);
            this.Controls.Add(this._numericUpDownItems);
            this.Controls.Add(this._labelNumberOfItemsTitle);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "WeatherPropertiesControl";
            this.Size = new System.Drawing.Size(439, 82);
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numericUpDownItemIndex)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
