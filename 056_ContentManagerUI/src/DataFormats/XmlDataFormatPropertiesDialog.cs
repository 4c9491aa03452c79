/*
 * A dialog that edits an XmlDataFormat: the XPath, an optional stylesheet DynamicUrl, and the
 * use-child-nodes and use-attributes flags. Read and Write copy these fields between the format
 * and the controls. The Test button opens a TestDynamicUrlDialog carrying a snapshot of the
 * current settings. When that dialog reports a response, the handler parses it as XML, runs
 * XmlDataParser with the snapshot, and rewrites the response text with the parsed items.
 */
using ContentManager.UI.DynamicUrls;
using System;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;
using ContentManager.Util;
using ContentManager.DataModel;
using ContentManager.UI.Forms.DynamicUrls;
using ContentManager.UI.PropertyControls;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;
using ZalvaTro.Download.LiveData;
using Signage;

namespace ContentManager.UI.DataFormats
{
    public class XmlDataFormatPropertiesDialog : DataFormatPropertiesPopulator
    {
        /// <summary>
        /// May be null when built through the parameterless constructor. It is passed on to the
        /// stylesheet control, the test dialog, the parser and the LiveDataContainer.
        /// </summary>
        private readonly IPlayerContext _context;

        private IContainer components;
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private CheckBox useAttributesCheckBox;
        private CheckBox useChildNodesCheckBox;
        private TextBox xpathTextBox;
        private Label xpathLabel;
        private UrlBasedPropertiesControl stylesheetUrlPropertiesControl;
        private Button testButton;

        public XmlDataFormatPropertiesDialog() : this(null)
        {
        }

        public XmlDataFormatPropertiesDialog(IPlayerContext context)
        {
            InitializeComponent();

            // These settings must come after InitializeComponent, which sets its own TitleText and
            // would otherwise be kept.
            stylesheetUrlPropertiesControl.Context = context;
            stylesheetUrlPropertiesControl.PropertyName = "Stylesheet";
            stylesheetUrlPropertiesControl.CanBeEmpty = true;
            stylesheetUrlPropertiesControl.TitleText = "&Stylesheet URL:";
            stylesheetUrlPropertiesControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(EventListContent));

            _context = context;
        }

        public override void Read(DataFormat df)
        {
            var xdf = (XmlDataFormat)df;
            xpathTextBox.Text = xdf.XPath;
            // A null stylesheet is replaced with a new DynamicUrl using
            // DeploymentBehavior.DynamicBasedOnHost, so the control always holds an object. Write
            // later stores whatever the control then holds.
            stylesheetUrlPropertiesControl.DynamicUrl = xdf.Stylesheet ?? new DynamicUrl(DeploymentBehavior.DynamicBasedOnHost);
            useAttributesCheckBox.Checked = xdf.UseAttributes;
            useChildNodesCheckBox.Checked = xdf.UseChildNodes;
        }

        public override void Write(DataFormat df)
        {
            var xdf = (XmlDataFormat)df;
            xdf.XPath = xpathTextBox.Text;
            xdf.Stylesheet = stylesheetUrlPropertiesControl.DynamicUrl;
            xdf.UseAttributes = useAttributesCheckBox.Checked;
            xdf.UseChildNodes = useChildNodesCheckBox.Checked;
        }

        #region Test

        private void TestButton_Click(object sender, EventArgs e)
        {
            // The using block disposes the test dialog once ShowDialog returns. The handler is
            // attached before showing so no response is missed.
            using (TestDynamicUrlDialog dlg =
                new TestDynamicUrlDialog(_context)
                {
                    Text = "Test XML",
                    DynamicUrl = DynamicUrl,
                
                    UserData = new Tuple<DynamicUrl, string, bool, bool>(
                        stylesheetUrlPropertiesControl.DynamicUrl,
                        xpathTextBox.Text,
                        useChildNodesCheckBox.Checked,
                        useAttributesCheckBox.Checked)})
            {
                dlg.ResponseReceived += TestDynamicUrlDialog_ResponseReceived;
                dlg.ShowDialog();
            }
        }

        private void TestDynamicUrlDialog_ResponseReceived(object sender, FieldEventArgs<System.Text.StringBuilder> e)
        {
            // Ignores responses that arrive after this form has been disposed or before its handle
            // exists.
            if (!IsDisposed && !Disposing && IsHandleCreated)
            {
                var tuple = (Tuple<DynamicUrl, string, bool, bool>)((TestDynamicUrlDialog)sender).UserData;

                var dynamicUrl = tuple.Item1;
                var xpath = tuple.Item2;
                var useChildNodes = tuple.Item3;
                var useAttributes = tuple.Item4;

                // When both the stylesheet and the XPath are empty, the response is left as the
                // raw text received.
                if (!DynamicUrl.IsNullOrEmpty(dynamicUrl) || !string.IsNullOrEmpty(xpath))
                {
                    // A null XmlResolver stops the document from resolving external resources such
                    // as DTDs or entities. Malformed text makes LoadXml throw an XmlException,
                    // which is not caught in this handler.
                    var xmlDocument = new XmlDocument {XmlResolver = null};
                    xmlDocument.LoadXml(e.Value.ToString());

                    // Result blocks this thread until the parse finishes. Any exception from the
                    // parse surfaces wrapped in an AggregateException.
                    var result = XmlDataParser.ParsedDataAsync(xmlDocument, dynamicUrl, xpath, useChildNodes, useAttributes, _context, Signage.Settings.DownloadService.FileRetriever, new LiveDataContainer(_context), null, null).Result;

                    // The StringBuilder belongs to the event arguments, so it is rewritten in
                    // place. The sender then holds the parsed items instead of the raw XML.
                    e.Value.Clear();

                    // An empty result gets an explanatory line instead of blank text.
                    if (result.Count == 0)
                        e.Value.AppendLine("Retrieval was successful, but yielded no data.");
                    else
                        foreach (var d in result)
                            e.Value.AppendLine(d.ToString());
                }
            }
        }

        #endregion

        /// <summary>
        /// components may be null because InitializeComponent never creates it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(XmlDataFormatPropertiesDialog));

            groupBox1 = new GroupBox();
            stylesheetUrlPropertiesControl = new UrlBasedPropertiesControl();
            useAttributesCheckBox = new CheckBox();
            useChildNodesCheckBox = new CheckBox();
            xpathTextBox = new TextBox();
            xpathLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            testButton = new Button();

            groupBox1.SuspendLayout();
            SuspendLayout();
            //
            // groupBox1
            //
            groupBox1.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            groupBox1.Controls.Add(stylesheetUrlPropertiesControl);
            groupBox1.Controls.Add(useAttributesCheckBox);
            groupBox1.Controls.Add(useChildNodesCheckBox);
            groupBox1.Controls.Add(xpathTextBox);
            groupBox1.Controls.Add(xpathLabel);
            groupBox1.Location = new System.Drawing.Point(12, 13);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(399, 126);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            //
            // stylesheetUrlPropertiesControl
            //
            stylesheetUrlPropertiesControl.AutoSize = true;
            stylesheetUrlPropertiesControl.CanClear = true;
            stylesheetUrlPropertiesControl.DynamicUrlDialogCaption = null;
            stylesheetUrlPropertiesControl.FileDialogFilter = "";
            stylesheetUrlPropertiesControl.IsReadOnly = false;
            stylesheetUrlPropertiesControl.Location = new System.Drawing.Point(10, 94);
            stylesheetUrlPropertiesControl.Name = "stylesheetUrlPropertiesControl";
            stylesheetUrlPropertiesControl.Size = new System.Drawing.Size(379, 25);
            stylesheetUrlPropertiesControl.TabIndex = 15;
            stylesheetUrlPropertiesControl.TitleText = "&URL*:";
            //
            // useAttributesCheckBox
            //
            useAttributesCheckBox.AutoSize = true;
            useAttributesCheckBox.Location = new System.Drawing.Point(16, 70);
            useAttributesCheckBox.Margin = new Padding(2);
            useAttributesCheckBox.Name = "useAttributesCheckBox";
            useAttributesCheckBox.Size = new System.Drawing.Size(91, 17);
            useAttributesCheckBox.TabIndex = 11;
            useAttributesCheckBox.Text = "U&se attributes";
            useAttributesCheckBox.UseVisualStyleBackColor = true;
            //
            // useChildNodesCheckBox
            //
            useChildNodesCheckBox.AutoSize = true;
            useChildNodesCheckBox.Location = new System.Drawing.Point(16, 49);
            useChildNodesCheckBox.Margin = new Padding(2);
            useChildNodesCheckBox.Name = "useChildNodesCheckBox";
            useChildNodesCheckBox.Size = new System.Drawing.Size(102, 17);
            useChildNodesCheckBox.TabIndex = 10;
            useChildNodesCheckBox.Text = "&Use child nodes";
            useChildNodesCheckBox.UseVisualStyleBackColor = true;
            //
            // xpathTextBox
            //
            xpathTextBox.Location = new System.Drawing.Point(149, 19);
            xpathTextBox.Name = "xpathTextBox";
            xpathTextBox.Size = new System.Drawing.Size(238, 20);
            xpathTextBox.TabIndex = 9;
            //
            // xpathLabel
            //
            xpathLabel.AutoSize = true;
            xpathLabel.Location = new System.Drawing.Point(13, 22);
            xpathLabel.Name = "xpathLabel";
            xpathLabel.Size = new System.Drawing.Size(39, 13);
            xpathLabel.TabIndex = 8;
            xpathLabel.Text = "&XPath:";
            //
            // okButton
            //
            okButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(255, 145);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            //
            // cancelButton
            //
            cancelButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(336, 145);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            //
            // testButton
            //
            testButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
            testButton.Location = new System.Drawing.Point(12, 145);
            testButton.Margin = new Padding(2);
            testButton.Name = "testButton";
            testButton.Size = new System.Drawing.Size(84, 23);
            testButton.TabIndex = 1;
            testButton.Text = "&Test";
            testButton.UseVisualStyleBackColor = true;
            testButton.Click += TestButton_Click;
            //
            // XmlDataFormatPropertiesDialog
            //
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(423, 180);
            Controls.Add(testButton);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            Name = "XmlDataFormatPropertiesDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "XML Properties";

            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
