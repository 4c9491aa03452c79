/*
 * Wraps a DynamicUrlPropertiesControl with a title label and passes most settings, Read, Write and
 * Context through to that inner control. The label shows a '*' before its trailing colon, and is
 * bold, only while a value is required. UpdateTitleLabel recomputes both whenever CanBeEmpty or
 * the default-content state changes. Switching to default content turns off the inner validation
 * and allows an empty value, while _canBeEmpty keeps the caller's own setting so it can be
 * restored later. The inner control's ValueChanged is re-raised as a state change, and its
 * UrlSelected as this control's UrlSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Defines EntityPropertiesControl with support for: URL, "Dynamic URL", Browse Content actions.
    /// </summary>
    public class UrlBasedPropertiesControl : EntityPropertiesControl
    {
        private IContainer components;
        private Label _urlLabel;
        private DynamicUrlPropertiesControl _dynamicUrlPropertiesControl;
        private string _propertyName = "DynamicUrl";
        /// <summary>
        /// The caller's own CanBeEmpty choice, kept apart from the inner control's flag because
        /// SetIsDefaultContent can force that flag to true.
        /// </summary>
        private bool _canBeEmpty;
        /// <summary>
        /// Shows the inner control's validation error over the URL label; it stays inactive until
        /// IsValid finds an error message.
        /// </summary>
        private readonly ToolTip _urlErrorToolTip;
        private ToolTip _urlToolTip = new ToolTip();
        public UrlBasedPropertiesControl()
        {
            InitializeComponent();

            _urlLabel.Font = new Font(_urlLabel.Font, FontStyle.Bold);
            _urlErrorToolTip = new ToolTip();
            _urlErrorToolTip.Active = false;
            _dynamicUrlPropertiesControl.ValueChanged += _dynamicUrlPropertiesControl_ValueChanged;
            _dynamicUrlPropertiesControl.UrlSelected += _dynamicUrlPropertiesControl_UrlSelected;
            // Aligns the label with the initial flags: with CanBeEmpty false and no default
            // content, the designer text "&URL*:" keeps its marker and stays bold.
            UpdateTitleLabel();
        }

        /// <summary>
        /// Reads from the inner control but writes to both, so the base state and the inner editor
        /// agree.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return _dynamicUrlPropertiesControl.IsReadOnly;
            }
            set
            {
                base.IsReadOnly = value;
                _dynamicUrlPropertiesControl.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Default content is exempt from validation and may be empty; the label is refreshed to
        /// drop or restore the required marker.
        /// </summary>
        protected override void SetIsDefaultContent(bool isDefaultContent)
        {
            _dynamicUrlPropertiesControl.UseValidation = !isDefaultContent;
            // ORing with _canBeEmpty means leaving default content falls back to the caller's
            // setting instead of leaving the value optional.
            _dynamicUrlPropertiesControl.CanBeEmpty = isDefaultContent || _canBeEmpty;
            UpdateTitleLabel();
        }

        [DefaultValue(true)]
        public virtual bool CanChangeDeploymentBehavior
        {
            get
            {
                return _dynamicUrlPropertiesControl.CanChangeDeploymentBehavior;
            }
            set
            {
                _dynamicUrlPropertiesControl.CanChangeDeploymentBehavior = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl DynamicUrl
        {
            get { return _dynamicUrlPropertiesControl.DynamicUrl; }
            set { _dynamicUrlPropertiesControl.DynamicUrl = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UploadedFilePath
        {
            get { return _dynamicUrlPropertiesControl.UploadedFilePath; }
            set { _dynamicUrlPropertiesControl.UploadedFilePath = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CloudItemName
        {
            get { return _dynamicUrlPropertiesControl.CloudItemName; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<Type> BrowseContentTypes
        {
            get { return _dynamicUrlPropertiesControl.BrowseContentTypes; }
            set { _dynamicUrlPropertiesControl.BrowseContentTypes = value; }
        }

        [DefaultValue(false)]
        public bool CanClear
        {
            get { return _dynamicUrlPropertiesControl.CanClear; }
            set { _dynamicUrlPropertiesControl.CanClear = value; }
        }

        [DefaultValue(false)]
        public bool CanBrowseContent
        {
            get { return _dynamicUrlPropertiesControl.CanBrowseContent; }
            set { _dynamicUrlPropertiesControl.CanBrowseContent = value; }
        }

        [DefaultValue(true)]
        public bool CanBrowse
        {
            get { return _dynamicUrlPropertiesControl.CanBrowse; }
            set { _dynamicUrlPropertiesControl.CanBrowse = value; }
        }

        [DefaultValue(true)]
        public bool CanUseDynamicUrl
        {
            get { return _dynamicUrlPropertiesControl.CanUseDynamicUrl; }
            set { _dynamicUrlPropertiesControl.CanUseDynamicUrl = value; }
        }

        [DefaultValue(true)]
        public bool CanUpload
        {
            get { return _dynamicUrlPropertiesControl.CanUpload; }
            set { _dynamicUrlPropertiesControl.CanUpload = value; }
        }

        [DefaultValue(true)]
        public bool CanEditPath
        {
            get { return _dynamicUrlPropertiesControl.CanEditPath; }
            set { _dynamicUrlPropertiesControl.CanEditPath = value; }
        }

        [DefaultValue("")]
        public string DynamicUrlDialogCaption
        {
            get { return _dynamicUrlPropertiesControl.DynamicUrlDialogCaption; }
            set { _dynamicUrlPropertiesControl.DynamicUrlDialogCaption = value; }
        }

        /// <summary>
        /// Adds or removes the required marker in place, keeping the rest of the caller's title
        /// text intact.
        /// </summary>
        private void UpdateTitleLabel()
        {
            // The marker counts as present only when '*' is the second-to-last character, as in
            // "&URL*:" (length 6, index 4 is '*').
            bool hasMarker = _urlLabel.Text.Length >= 2 && _urlLabel.Text[_urlLabel.Text.Length - 2] == '*';
            if (CanBeEmpty || IsDefaultContent)
            {
                if (hasMarker)
                {
                    // Drops the last two characters and re-adds the colon, so "&URL*:" becomes
                    // "&URL:".
                    _urlLabel.Text = _urlLabel.Text.Substring(0, _urlLabel.Text.Length - 2) + ":";
                }
            }
            else
            {
                if (!hasMarker)
                {
                    // Drops only the trailing colon before appending "*:", so "URL:" becomes
                    // "URL*:".
                    _urlLabel.Text = _urlLabel.Text.Substring(0, _urlLabel.Text.Length + -1) + "*:";
                }
            }
            // The font is rebuilt on every call, so the bold state always follows the same
            // condition as the marker.
            _urlLabel.Font = new Font(_urlLabel.Font, (CanBeEmpty || IsDefaultContent) ? FontStyle.Regular : FontStyle.Bold);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override IPlayerContext Context
        {
            get
            {
                return base.Context;
            }
            set
            {
                base.Context = value;
                _dynamicUrlPropertiesControl.Context = value;
            }
        }

        [DefaultValue("DynamicUrl")]
        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                // Null or empty values are ignored, so the previous name stays in effect on both
                // this control and the inner one.
                if (!String.IsNullOrEmpty(value))
                {
                    _propertyName = value;
                    _dynamicUrlPropertiesControl.PropertyName = value;
                }
            }
        }

        /// <summary>
        /// Setting the text does not call UpdateTitleLabel, so the marker stays as given until the
        /// next CanBeEmpty or default-content change.
        /// </summary>
        [DefaultValue("URL*:")]
        public string TitleText
        {
            get { return _urlLabel.Text; }
            set { _urlLabel.Text = value; }
        }

        [DefaultValue(false)]
        public bool CanBeEmpty
        {
            // Returns the inner flag, which can read true while default content is active even if
            // the setter was given false.
            get { return _dynamicUrlPropertiesControl.CanBeEmpty; }
            set
            {
                _canBeEmpty = value;
                _dynamicUrlPropertiesControl.CanBeEmpty = value;
                UpdateTitleLabel();
            }
        }

        public string FileDialogFilter
        {
            get { return _dynamicUrlPropertiesControl.FileDialogFilter; }
            set { _dynamicUrlPropertiesControl.FileDialogFilter = value; }
        }

        [DefaultValue(null)]
        public IEnumerable<string> ValidExtensions
        {
            get { return _dynamicUrlPropertiesControl.ValidExtensions; }
            set { _dynamicUrlPropertiesControl.ValidExtensions = value; }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            _dynamicUrlPropertiesControl.Read(value, provider);
        }

        public override void Write(object value)
        {
            _dynamicUrlPropertiesControl.Write(value);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            // Has a side effect: each read refreshes the error tooltip on the label to match the
            // current result.
            get
            {
                bool isValid = IsDefaultContent || _dynamicUrlPropertiesControl.IsValid;
                // Default content gets an empty error, so any earlier error tooltip is cleared and
                // the control reports valid.
                string error = IsDefaultContent ? "" : _dynamicUrlPropertiesControl.ErrorMessage;
                if (string.IsNullOrEmpty(error))
                {
                    _urlErrorToolTip.Active = false;
                    // Clearing the text as well as deactivating the tooltip stops a stale message
                    // from reappearing when it is reactivated.
                    _urlErrorToolTip.SetToolTip(_urlLabel, string.Empty);
                }
                else
                {
                    _urlErrorToolTip.Active = true;
                    _urlErrorToolTip.SetToolTip(_urlLabel, error);
                }
                return isValid;
            }
        }

        #region Event handlers

        /// <summary>
        /// Any edit in the inner control is reported as a state change of this control.
        /// </summary>
        void _dynamicUrlPropertiesControl_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        /// <summary>
        /// Re-raises the event with this control as the sender, not the inner control.
        /// </summary>
        private void _dynamicUrlPropertiesControl_UrlSelected(object sender, EventArgs e)
        {
            OnUrlSelected(e);
        }

        #endregion

        #region Events

        #region UrlSelected

        public event EventHandler UrlSelected;

        protected virtual void OnUrlSelected(EventArgs e)
        {
            // Copying to a local first means a handler unsubscribing between the null check and
            // the call cannot cause a null invocation.
            var handler = UrlSelected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #endregion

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
            _urlLabel = new Label();
            _dynamicUrlPropertiesControl = new DynamicUrlPropertiesControl();
            SuspendLayout();
            // 
            // _urlLabel
            // 
            _urlLabel.AutoSize = true;
            _urlLabel.Location = new Point(4, 6);
            _urlLabel.Margin = new Padding(4, 0, 4, 0);
            _urlLabel.Name = "_urlLabel";
            _urlLabel.Size = new Size(36, 15);
            _urlLabel.TabIndex = 0;
            _urlLabel.Text = "&URL*:";
            // 
            // _dynamicUrlPropertiesControl
            // 
            _dynamicUrlPropertiesControl.AutoSize = true;
            _dynamicUrlPropertiesControl.DynamicUrlDialogCaption = null;
            _dynamicUrlPropertiesControl.FileDialogFilter = "";
            _dynamicUrlPropertiesControl.IsReadOnly = false;
            _dynamicUrlPropertiesControl.Location = new Point(162, 0);
            _dynamicUrlPropertiesControl.Margin = new Padding(5, 3, 5, 3);
            _dynamicUrlPropertiesControl.Name = "_dynamicUrlPropertiesControl";
            _dynamicUrlPropertiesControl.Size = new Size(273, 29);
            _dynamicUrlPropertiesControl.TabIndex = 6;
            _dynamicUrlPropertiesControl.UseValidation = true;
            _dynamicUrlPropertiesControl.ValidExtensions = null;
            // 
            // UrlBasedPropertiesControl
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_dynamicUrlPropertiesControl);
            Controls.Add(_urlLabel);
            Margin = new Padding(4, 3, 4, 3);
            Name = "UrlBasedPropertiesControl";
            Size = new Size(439, 29);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
