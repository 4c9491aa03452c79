/*
 * Lets the user pick a data format type from a drop-down and edit that format's settings in a
 * dialog specific to its type. A static list of all format types with display labels is filtered
 * per instance into a BindingList bound to the combo box. The filter hides obsolete types unless
 * one is the current format, and on chart controls it also hides types not usable in charts. Read
 * clones a parser's format into the control, the DataFormat setter rebuilds the list and selects
 * the matching entry, and Write hands the current format back. The _updating flag stops list
 * rebuilds and programmatic selection from opening dialogs.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Channels;
using ContentManager.UI.DataFormats;
using ContentManager.UI.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI
{
    /// <summary>
    /// User control for specifying the format of dynamic content.
    /// </summary>
    public class DataFormatControl : EntityPropertiesControl
    {
        /// <summary>
        /// Built once by the static constructor, in the order DataFormat.GetTypesInPriorityOrder
        /// returns, and shared by all instances; each instance filters it into _dataFormatItems.
        /// </summary>
        private static readonly List<DataFormatItem> AllDataFormatItems;

        private DataFormat _dataFormat;
        /// <summary>
        /// True while code changes the list or the selection, so
        /// DataFormatComboBox_SelectedIndexChanged ignores those changes instead of treating them
        /// as a user pick.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Data source of the combo box; it is cleared and refilled in place, so the binding stays
        /// on the same list.
        /// </summary>
        private readonly BindingList<DataFormatItem> _dataFormatItems = new();

        private IContainer components = null;
        private Label label1;
        private Button detailsButton;
        private ComboBox dataFormatComboBox;
        private TableLayoutPanel tableLayoutPanel1;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl DynamicUrl { get; set; } = new();

        public DataFormatControl()
        {
            InitializeComponent();
            // Starts with an instance of the first type in the static list, so IsValid holds
            // before any Read or DataFormat assignment.
            _dataFormat = (DataFormat)Activator.CreateInstance(AllDataFormatItems[0].DataFormatType);
            // IsChart is still false here, because init properties set in an object initializer
            // are assigned only after the constructor returns; the chart filter first applies at
            // the next DataFormat assignment.
            InitializeComboBox();
            // Subscribed only after the combo box is filled and index 0 is selected, so that
            // initial selection opens no details dialog.
            dataFormatComboBox.SelectedIndexChanged += DataFormatComboBox_SelectedIndexChanged;
            CheckDetailsButton();
        }

        public bool IsChart { get; init; }

        /// <summary>
        /// Gets or sets the <see cref="DataFormat"/>.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataFormat DataFormat
        {
            get => _dataFormat;
            set
            {
                // Keeps the result of Clone rather than the caller's instance.
                _dataFormat = (DataFormat)value.Clone();
                // The list is rebuilt first, so an obsolete current type gets its entry before
                // UpdateControls tries to select it.
                UpdateDataFormatItems(_dataFormat);
                UpdateControls();
                CheckDetailsButton();
                OnSelectedDataFormatChanged(EventArgs.Empty);
                RaiseStateChanged();
            }
        }

        private void CheckDetailsButton()
        {
            // Enabled only for the types HasDetailsDialog names.
            detailsButton.Enabled = _dataFormat != null && HasDetailsDialog(_dataFormat);
        }

        private void DetailsButton_Click(object sender, EventArgs e)
        {
            ShowDetailsDialog(_dataFormat);
        }

        /// <summary>
        /// Creates the data format items and sorts them by description. Static !
        /// </summary>
        static DataFormatControl()
        {
            AllDataFormatItems = new List<DataFormatItem>();
            foreach (Type type in DataFormat.GetTypesInPriorityOrder())
            {
                // Types with no case below show their bare type name.
                string description = type.Name;
                if (type == typeof(XmlDataFormat))
                    description = "XML...";
                else if (type == typeof(ExcelDataFormat))
                    description = "Excel spreadsheet...";
                else if (type == typeof(ExchangeCalendarDataFormat))
                    description = "Exchange calendar (unsupported)";
                else if (type == typeof(MapDataFormat))
                    description = "Map data...";
                else if (type == typeof(RssDataFormat))
                    description = "Syndicated feed";
                else if (type == typeof(CsvDataFormat))
                    description = "Separated text...";
                else if (type == typeof(SqlDataFormat))
                    description = "SQL";
                else if (type == typeof(DaylightDataFormat))
                    description = "Daylight (unsupported)";
                else if (type == typeof(DelphiDataFormat))
                    description = "Delphi";
                else if (type == typeof(EmsDataFormat))
                    description = "EMS (unsupported)";
                else if (type == typeof(EspDataFormat))
                    description = "ESP (unsupported)";
                else if (type == typeof(OperaDataFormat))
                    description = "Opera";
                else if (type == typeof(JsonDataFormat))
                    description = "JSON...";

                AllDataFormatItems.Add(new DataFormatItem(type, description));
            }
        }

        private void UpdateDataFormatItems(DataFormat? selectedItem)
        {
            _updating = true;
            _dataFormatItems.Clear();
            // Example: on a chart control, the obsolete, Opera, Delphi and Map entries are dropped
            // here because their IsChart is false. On other controls, an obsolete type such as ESP
            // is kept only when the selected format is of that exact type.
            foreach (DataFormatItem item in AllDataFormatItems.Where(x => (!IsChart) || x.IsChart))
            {
                if (!item.IsObsolete || (selectedItem != null && selectedItem.GetType() == item.DataFormatType))
                    _dataFormatItems.Add(item);
            }
            _updating = false;
        }

        private void InitializeComboBox()
        {
            _dataFormatItems.Clear();
            dataFormatComboBox.Items.Clear();
            foreach (DataFormatItem item in AllDataFormatItems.Where(x => !x.IsObsolete && ((!IsChart) || x.IsChart)))
            {
                _dataFormatItems.Add(item);
            }
            dataFormatComboBox.DataSource = _dataFormatItems;
            dataFormatComboBox.DisplayMember = nameof(DataFormatItem.Description);
            dataFormatComboBox.SelectedIndex = 0;
        }

        private void UpdateControls()
        {
            _updating = true;

            // Possibly set type in combo box.
            if (_dataFormat != null)
            {
                // If no entry matches the format's type, the selection is left as it was.
                foreach (DataFormatItem item in _dataFormatItems)
                {
                    if (item.DataFormatType == _dataFormat.GetType())
                    {
                        dataFormatComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            _updating = false;
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);

            if (value != null)
            {
                IDataParser? channel = (IDataParser)value;
                // Clones the parser's format; the DataFormat setter clones it once more and
                // refreshes the list, the selection and the button.
                DataFormat = (DataFormat)channel.DataFormat.Clone();
            }
        }

        /// <summary>
        /// Assigns the control's own instance, the same one DataFormat returns, to the target.
        /// </summary>
        public override void Write(object value)
        {
            ((IDataParser)value).DataFormat = DataFormat;
        }

        /// <summary>
        /// Adds an event handler for the <see cref="DataFormat"/> property.
        /// </summary>
        public event EventHandler? SelectedDataFormatChanged;

        protected virtual void OnSelectedDataFormatChanged(EventArgs e)
        {
            SelectedDataFormatChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Retrieves the dynamic URL for the context we appear in, or null if there is none.
        /// This function is not guaranteed to produce a sensible result. Deal with it.
        /// </summary>
        private DynamicUrl? ContextualUrl()
        {
            Form? f = FindForm();

            // We're used in the DataFormat page of the channel properties, so return its URL.
            if (f is JoinedDataSetListDialog jsd)
            {
                // A negative Current means no data set is selected in that dialog, so there is no
                // URL.
                if (jsd.Current < 0)
                    return null;

                return jsd.JoinedDataSets[jsd.Current].DynamicUrl;
            }
            else
            {
                // Tries the properties form's mediator URL first, then a resources dialog's URL;
                // any other form, or no form, gives null.
                return (f as EntityPropertiesForm)?.Mediator.DialogUrl
                    ?? (f as ChannelResourcesDialog)?.DynamicUrl;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the given data format has a details dialog.
        /// </summary>
        private static bool HasDetailsDialog(DataFormat df)
        {
            // Must name the same types as the branches of ShowDetailsDialog, or the details button
            // would be enabled for a type with no dialog, or disabled for one that has a dialog.
            return (df is XmlDataFormat && df is not EmsDataFormat && df is not RssDataFormat)
                || df is ExcelDataFormat
                || df is CsvDataFormat
                || df is MapDataFormat
                || df is JsonDataFormat;
        }

        /// <summary>
        /// Each branch gives its dialog the contextual URL and loads df into it. It writes the
        /// dialog's values back into df only on OK, so Cancel leaves df unchanged. The result
        /// decides whether a combo selection is kept.
        /// </summary>
        private DialogResult ShowDetailsDialog(DataFormat df)
        {
            if (df is XmlDataFormat xdf && xdf is not EmsDataFormat && xdf is not RssDataFormat)
            {
                using XmlDataFormatPropertiesDialog dialog = new(Context);
                dialog.DynamicUrl = ContextualUrl();
                dialog.Read(xdf);
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.Write(xdf);
                }

                return result;
            }
            else if (df is ExcelDataFormat edf)
            {
                using var dialog = new ExcelDataFormatPropertiesDialog(Context);
                dialog.DynamicUrl = ContextualUrl();
                dialog.Read(edf);
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.Write(edf);
                }

                return result;
            }
            else if (df is CsvDataFormat cdf)
            {
                using CsvDataFormatPropertiesDialog dialog = new();
                // The CSV dialog is the only one built without the player context.
                dialog.DynamicUrl = ContextualUrl();
                dialog.Read(cdf);
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.Write(cdf);
                }

                return result;
            }
            else if (df is MapDataFormat mapDf)
            {
                using MapDataFormatPropertiesDialog dialog = new(Context);
                dialog.DynamicUrl = ContextualUrl();
                dialog.Read(mapDf);
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.Write(mapDf);
                }

                return result;
            }
            else if (df is JsonDataFormat jdf)
            {
                using JsonDataFormatPropertiesDialog dialog = new(Context);
                dialog.DynamicUrl = ContextualUrl();
                dialog.Read(jdf);
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.Write(jdf);
                }

                return result;
            }
            else
            {
                // Types without a dialog report OK, so picking them in the combo box is accepted
                // at once.
                return DialogResult.OK;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid => _dataFormat != null;

        private void DataFormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_updating)
            {
                DataFormat oldFormat = _dataFormat;
                // A fresh instance of the picked type, with its default settings.
                DataFormat newFormat = (DataFormat)Activator.CreateInstance(((DataFormatItem)dataFormatComboBox.SelectedItem!).DataFormatType)!;
                // Picking the type already held reuses the current instance, so the dialog opens
                // on its existing settings instead of defaults.
                if (oldFormat.GetType() == newFormat?.GetType())
                    newFormat = oldFormat;

                if (ShowDetailsDialog(newFormat) == DialogResult.OK)
                {
                    _dataFormat = newFormat;
                    CheckDetailsButton();
                    OnSelectedDataFormatChanged(EventArgs.Empty);
                    RaiseStateChanged();
                }
                else
                {
                    // On Cancel the combo box is set back to the entry for the unchanged format.
                    // For example, with a CSV format held, picking JSON and cancelling reselects
                    // "Separated text...".
                    UpdateControls();
                }
            }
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
            label1 = new Label();
            detailsButton = new Button();
            dataFormatComboBox = new ComboBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            label1.AutoSize = true;
            label1.Location = new Point(4, 3);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(73, 15);
            label1.TabIndex = 0;
            label1.Text = "Data &format:";

            detailsButton.Anchor = AnchorStyles.Left;
            detailsButton.Location = new Point(244, 0);
            detailsButton.Margin = new Padding(0);
            detailsButton.Name = "detailsButton";
            detailsButton.Size = new Size(30, 23);
            detailsButton.TabIndex = 2;
            detailsButton.Text = "...";
            detailsButton.TextAlign = ContentAlignment.TopCenter;
            detailsButton.UseVisualStyleBackColor = true;
            detailsButton.Click += DetailsButton_Click;

            dataFormatComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            dataFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            dataFormatComboBox.FormattingEnabled = true;
            dataFormatComboBox.Location = new Point(0, 0);
            dataFormatComboBox.Margin = new Padding(0, 0, 2, 0);
            dataFormatComboBox.Name = "dataFormatComboBox";
            dataFormatComboBox.Size = new Size(242, 23);
            dataFormatComboBox.TabIndex = 1;

            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 244F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.Controls.Add(detailsButton, 1, 0);
            tableLayoutPanel1.Controls.Add(dataFormatComboBox, 0, 0);
            tableLayoutPanel1.Location = new Point(162, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new Size(274, 23);
            tableLayoutPanel1.TabIndex = 3;

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            Controls.Add(label1);
            Controls.Add(tableLayoutPanel1);
            Margin = new Padding(4, 3, 4, 3);
            Name = "DataFormatControl";
            Size = new Size(441, 32);
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private class DataFormatItem
        {
            public DataFormatItem(Type dataFormatType, string description)
            {
                DataFormatType = dataFormatType;
                Description = description;
            }

            public Type DataFormatType { get; }

            public string Description { get; }

            /// <summary>
            /// Obsolete types are left out of the list unless one is the current format.
            /// </summary>
            public bool IsObsolete
            {
                get
                {
                    return DataFormatType == typeof(ExchangeCalendarDataFormat)
                        || DataFormatType == typeof(EmsDataFormat)
                        || DataFormatType == typeof(EspDataFormat)
                        || DataFormatType == typeof(DaylightDataFormat);
                }
            }

            public bool IsChart
            {
                // Obsolete types are never chart types.
                get { return !IsObsolete && DataFormatType != typeof(OperaDataFormat) && DataFormatType != typeof(DelphiDataFormat) && DataFormatType != typeof(MapDataFormat); }
            }
        }
    }
}
