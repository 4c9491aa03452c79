/*
 * Edits a JSON data format's query text and query type, copying them to and from a JsonDataFormat
 * through the Query and QueryType properties. The Test button opens a TestDynamicUrlDialog for the
 * inherited DynamicUrl. When that dialog reports a response, the handler runs the query over the
 * received JSON and replaces the response text with the parsed events.
 */
using ContentManager.UI.DynamicUrls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.DynamicUrls;
using ZalvaTro.Download.Parsers;

namespace ContentManager.UI.DataFormats
{
    public class JsonDataFormatPropertiesDialog : DataFormatPropertiesPopulator
    {
        private readonly ZalvaTro.Download.Context.IPlayerContext _context;

        private IContainer components;
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private TextBox queryTextBox;
        private Button testButton;
        private ComboBox queryTypeComboBox;

        public JsonDataFormatPropertiesDialog()
            : this(null)
        {
        }

        public JsonDataFormatPropertiesDialog(ZalvaTro.Download.Context.IPlayerContext context)
        {
            InitializeComponent();
            _context = context;

            // Item order matters: QueryType casts SelectedIndex straight to
            // JsonDataFormatQueryType, so item 0 maps to enum value 0 and item 1 to value 1.
            queryTypeComboBox.BeginUpdate();
            queryTypeComboBox.Items.Clear();
            queryTypeComboBox.Items.Add("SelectToken");
            queryTypeComboBox.Items.Add("XPath");
            queryTypeComboBox.EndUpdate();

            // The first type stays selected until Read assigns one.
            queryTypeComboBox.SelectedIndex = 0;
        }

        public override void Read(DataFormat df)
        {
            var jsonDataFormat = (JsonDataFormat) df;
            Query = jsonDataFormat.Query;
            QueryType = jsonDataFormat.QueryType;
        }

        public override void Write(DataFormat df)
        {
            var jsonDataFormat = (JsonDataFormat) df;
            jsonDataFormat.Query = Query;
            jsonDataFormat.QueryType = QueryType;
        }

        public string Query
        {
            get { return queryTextBox.Text; }
            set { queryTextBox.Text = value; }
        }

        public JsonDataFormatQueryType QueryType
        {
            get { return (JsonDataFormatQueryType) queryTypeComboBox.SelectedIndex; }
            set { queryTypeComboBox.SelectedIndex = (int) value; }
        }

        void TestButton_Click(object sender, EventArgs e)
        {
            var dialog = new TestDynamicUrlDialog(this._context);
            dialog.Text = "Test JSON";
            dialog.DynamicUrl = DynamicUrl;
            // Query and type are captured now as a tuple, so the test uses these values even if
            // the fields are edited while the test dialog is open.
            dialog.UserData = new Tuple<string, JsonDataFormatQueryType>(Query, QueryType);

            using (dialog)
            {
                dialog.ResponseReceived += new EventHandler<ContentManager.Util.FieldEventArgs<System.Text.StringBuilder>>(TestDynamicUrlDialog_ResponseReceived);
                dialog.ShowDialog();
            }
        }

        void TestDynamicUrlDialog_ResponseReceived(object sender, ContentManager.Util.FieldEventArgs<System.Text.StringBuilder> e)
        {
            // Parsing is skipped if this form is being disposed or has no handle when the response
            // arrives.
            if (!IsDisposed && !Disposing && IsHandleCreated)
            {
                var tag = (Tuple<string, JsonDataFormatQueryType>) ((TestDynamicUrlDialog) sender).UserData;
                string json = e.Value.ToString();
                string queryText = tag.Item1;
                JsonDataFormatQueryType queryType = tag.Item2;
                // Blocks on the asynchronous parser's Result, passing the download service's file
                // retriever and a new live data container for this context.
                List<ContentManager.DataModel.Event> parsedData =
                    JsonDataParser.ParsedDataAsync(
                        json,
                        queryText, queryType, this._context,
                        Signage.Settings.DownloadService.FileRetriever,
                        new ZalvaTro.Download.LiveData.LiveDataContainer(this._context)).Result;
                // The same builder carries the output: the raw JSON is cleared and replaced with
                // one line per parsed event, or with a message when the query found nothing.
                e.Value.Clear();
                if (parsedData.Count == 0)
                {
                    e.Value.AppendLine("Retrieval was successful, but yielded no data.");
                }
                else
                {
                    foreach (ContentManager.DataModel.Event p in parsedData)
                        e.Value.AppendLine(p.ToString());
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(JsonDataFormatPropertiesDialog));
            groupBox1 = new GroupBox();
            queryTypeComboBox = new ComboBox();
            queryTextBox = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            testButton = new Button();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(queryTypeComboBox);
            groupBox1.Controls.Add(queryTextBox);
            groupBox1.Location = new System.Drawing.Point(12, 13);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(399, 54);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Query";
            // 
            // queryTypeComboBox
            // 
            queryTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            queryTypeComboBox.FormattingEnabled = true;
            queryTypeComboBox.Location = new System.Drawing.Point(6, 19);
            queryTypeComboBox.Name = "queryTypeComboBox";
            queryTypeComboBox.Size = new System.Drawing.Size(121, 21);
            queryTypeComboBox.TabIndex = 0;
            // 
            // queryTextBox
            // 
            queryTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            queryTextBox.Location = new System.Drawing.Point(133, 20);
            queryTextBox.Name = "queryTextBox";
            queryTextBox.Size = new System.Drawing.Size(260, 20);
            queryTextBox.TabIndex = 1;
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(255, 73);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(336, 73);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // testButton
            // 
            testButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            testButton.Location = new System.Drawing.Point(12, 73);
            testButton.Margin = new Padding(2);
            testButton.Name = "testButton";
            testButton.Size = new System.Drawing.Size(84, 23);
            testButton.TabIndex = 1;
            testButton.Text = "&Test";
            testButton.UseVisualStyleBackColor = true;
            testButton.Click += new EventHandler(TestButton_Click);
            // 
            // JsonDataFormatPropertiesDialog
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(423, 108);
            Controls.Add(testButton);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Properties.Resources.ContentManagerClient;
            Name = "JsonDataFormatPropertiesDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "JSON Properties";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
