using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A content's name and description (the first panel of its properties form); the name may not be empty. The form
    /// fills an empty name from the content's file name (<see cref="ContentName"/>).
    /// </summary>
    public class ContentPropertiesControl : EntityPropertiesControl
    {
        readonly Label _nameLabel = new Label { Text = "&Name:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _nameTextBox = new TextBox { Location = new Point(110, 2), Width = 268 };
        readonly Label _descriptionLabel = new Label { Text = "&Description:", AutoSize = true, Location = new Point(0, 32) };
        readonly TextBox _descriptionTextBox = new TextBox { Location = new Point(110, 29), Width = 268, Height = 46, Multiline = true, ScrollBars = ScrollBars.Vertical };
        readonly Label _regionLabel = new Label { AutoSize = true, Location = new Point(107, 80), Visible = false };
        ScheduledFormatTemplateRegion _scheduledRegion;

        public ContentPropertiesControl()
        {
            Size = new Size(382, 100);
            Controls.AddRange(new Control[] { _nameLabel, _nameTextBox, _descriptionLabel, _descriptionTextBox, _regionLabel });
            _nameTextBox.TextChanged += (s, e) => RaiseStateChanged();
            _descriptionTextBox.TextChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "General";

        /// <summary>The name being edited.</summary>
        public string ContentName
        {
            get => _nameTextBox.Text;
            set => _nameTextBox.Text = value ?? string.Empty;
        }

        /// <summary>The region the edited content is scheduled in (null for an unscheduled edit): shown under the description.</summary>
        public ScheduledFormatTemplateRegion ScheduledRegion
        {
            get => _scheduledRegion;
            set
            {
                _scheduledRegion = value;
                _regionLabel.Text = value?.Region != null ? "Scheduled in region: " + value.Region.Name : string.Empty;
                _regionLabel.Visible = value?.Region != null;
            }
        }

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _nameTextBox.ReadOnly = value;
                _descriptionTextBox.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || _nameTextBox.Text.Trim().Length > 0;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var content = (Content)value;
            ContentName = content.Name;
            _descriptionTextBox.Text = content.Description ?? string.Empty;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var content = (Content)value;
            content.Name = ContentName.Trim();
            content.Description = _descriptionTextBox.Text;
        }
    }
}
