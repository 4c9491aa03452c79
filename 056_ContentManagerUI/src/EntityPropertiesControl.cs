using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using Signage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI
{
    /// <summary>
    /// Base class for controls that manage the properties of a Company or Player.
    /// </summary>
    public class EntityPropertiesControl : UserControl, IValidatable
    {
        private bool _isDefaultContent;
        private bool _lastIsValid;
        private IPlayerContext _context;

        // Props.
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// Sets or gets whether this item represents a Blank Screen/White Screen channel or subchannel properties.
        /// </summary>
        /// <remarks>
        /// For now this is only used if a subclass of <see cref="ChannelPropertiesPage"/>,
        /// but could be useful for other channel propery pages as well.
        /// </remarks>
        [DefaultValue(false)]
        public virtual bool IsDefaultContent
        {
            get => _isDefaultContent;
            set
            {
                _isDefaultContent = value;
                // The field is set first so overrides that read IsDefaultContent see the new
                // value.
                SetIsDefaultContent(value);
            }
        }

        // We are not interested in the vast majority of these.
        // Just define a no-op method, for the subclasses that care about this setting.
        protected virtual void SetIsDefaultContent(bool newValue)
        {
        }

        /// <summary>
        /// Called by the owning form to tell us that the owner has accepted.
        /// </summary>
        public virtual void OwnerAccepted()
        {
        }

        /// <summary>
        /// Called by the owning form to tell us that the owner has cancelled.
        /// </summary>
        public virtual void OwnerCanceled()
        {
        }

        /// <summary>
        /// Checks to see if any controls need to be disabled or enabled based
        /// on the current data.
        /// </summary>
        protected internal virtual void CheckControlState()
        {
        }

        /// <summary>
        /// Starts from false, so the first check of a valid control raises IsValidChanged once.
        /// </summary>
        protected virtual void CheckIsValid()
        {
            // Fire the event on change of validity, not if it has been valid all along - otherwise things
            // like setting URL coordinates will cause big unnecessary updates.
            var newIsValid = IsValid;
            // Raises only on a change of validity; repeated valid states stay silent.
            if (_lastIsValid != newIsValid)
            {
                OnIsValidChanged(EventArgs.Empty);
                _lastIsValid = newIsValid;
            }

            _lastIsValid = newIsValid;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string Caption => "Properties";

        public event EventHandler? StateChanged;

        protected virtual void OnStateChanged(EventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Listeners get StateChanged before validity is checked again.
        /// </summary>
        protected void RaiseStateChanged()
        {
            OnStateChanged(EventArgs.Empty);
            CheckIsValid();
        }

        public virtual void Read(object value, IDataProviderHelper provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// Gets the channel providing data, or null if we have no provider.
        /// </summary>
        protected IDataProviderHelper? Provider { get; private set; }

        /// <summary>
        /// Gets the player context.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IPlayerContext? Context
        {
            get => _context;
            // The null-forgiving operator lets null through to the field unchanged.
            set => _context = value!;
        }

        public virtual void Write(object value)
        {
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool NextButtonState
        {
            get => true;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool FinishButtonState
        {
            get => true;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsValid => true;

        public event EventHandler IsValidChanged;

        protected virtual void OnIsValidChanged(EventArgs e)
        {
            IsValidChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Focuses the first child that is not a Label, in Controls order; nothing gets focus when
        /// only labels exist.
        /// </summary>
        public virtual void FocusFirstControl()
        {
            foreach (Control control in Controls)
            {
                if (control is not Label)
                {
                    control.Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the given path in the same way the entity would look it up,
        /// that is, if the file does not exist, we look in the shared directories for a match.
        /// If we cannot find such a match in the shared directories either, we return null.
        /// </summary>
        protected string? FindPath(string? path)
        {
            // Empty or whitespace paths give null, as does a file that is missing from the shared
            // directories.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            if (Util.IO.IsUrlAFile(path))
            {
                // enforce case-insensitive search
                path = Path.GetFullPath(path);
                if (File.Exists(path) || Directory.Exists(path))
                    return path;

                // The lookup uses only the file name, so a file in another folder with the same
                // name can match.
                return DynamicUrlUtil.FindFileOrDirectory(Path.GetFileName(path), Context, logOnMissingShare: true);
            }

            // Else: the parse is certain to fail, and we can't check it anyway, because we don't know where the URL may live.
            // So just show the dialog.
            return path;
        }

        protected async Task<(bool result, List<FontFamilyExtended>)> DownloadCustomFonts(Form mainForm)
        {
            bool result = true;
            List<FontFamilyExtended> customFonts = new();
            try
            {
                await Forms.DialogHelper.DownloadCustomFontsUsingSimpleTaskDialog(customFonts, Context!, Signage.Settings.DownloadService, mainForm);
            }
            catch (OperationCanceledException)
            {
                result = false;
            }
            return (result, customFonts);
        }

        public virtual void UrlChanged(DynamicUrl url)
        {
            // Empty default for override by subclasses.
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValidityEnforced { get; set; } = true;

        /// <summary>
        /// A two-column table (labels, then the fields) at the top of this control: the layout of the
        /// property pages built in code. <see cref="FitHeight"/> sizes the control to it once its rows are in.
        /// </summary>
        protected TableLayoutPanel AddTable()
        {
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(table);
            return table;
        }

        /// <summary>Adds a labelled row to a table made by <see cref="AddTable"/>.</summary>
        protected static T AddRow<T>(TableLayoutPanel table, string label, T control) where T : Control
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            table.Controls.Add(control, 1, table.RowCount++);
            return control;
        }

        protected void FitHeight(TableLayoutPanel table)
        {
            Height = table.GetPreferredSize(new System.Drawing.Size(Width, 0)).Height + 6;
        }
    }
}
