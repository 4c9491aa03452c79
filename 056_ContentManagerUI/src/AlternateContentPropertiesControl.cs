using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
    /// <summary>
    /// What plays in a content's place: the alternate content (while it has nothing to show) and, for a content whose
    /// data can go stale, the fallback content once its data is older than the stale duration; each may pass the
    /// content's play behaviors on.
    /// </summary>
    public class AlternateContentPropertiesControl : EntityPropertiesControl
    {
        readonly Label _alternateLabel = new Label { Text = "&Alternate content:", AutoSize = true, Location = new Point(0, 5) };
        readonly ContentComboBox _alternateComboBox = new ContentComboBox { Location = new Point(110, 2), Width = 268 };
        readonly CheckBox _forwardCheckBox = new CheckBox { Text = "&Forward play behaviors", AutoSize = true, Location = new Point(110, 29) };
        readonly Label _fallbackLabel = new Label { Text = "Fa&llback content:", AutoSize = true, Location = new Point(0, 59) };
        readonly ContentComboBox _fallbackComboBox = new ContentComboBox { Location = new Point(110, 56), Width = 268 };
        readonly CheckBox _forwardFallbackCheckBox = new CheckBox { Text = "Forward play &behaviors", AutoSize = true, Location = new Point(110, 83) };
        readonly Label _staleLabel = new Label { Text = "&Stale after:", AutoSize = true, Location = new Point(0, 113) };
        readonly TimeSpanControl _staleControl = new TimeSpanControl { Location = new Point(110, 108) };

        public AlternateContentPropertiesControl()
        {
            Size = new Size(382, 136);
            Controls.AddRange(new Control[] { _alternateLabel, _alternateComboBox, _forwardCheckBox, _fallbackLabel, _fallbackComboBox, _forwardFallbackCheckBox, _staleLabel, _staleControl });
            _alternateComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            _fallbackComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
            _forwardCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _forwardFallbackCheckBox.CheckedChanged += (s, e) => RaiseStateChanged();
            _staleControl.ValueChanged += (s, e) => RaiseStateChanged();
        }

        public AlternateContentPropertiesControl(IPlayerContext context) : this()
        {
            Context = context;
        }

        public override string Caption => "Alternate content";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _alternateComboBox.Enabled = _fallbackComboBox.Enabled = _forwardCheckBox.Enabled = _forwardFallbackCheckBox.Enabled = !value;
                _staleControl.ReadOnly = value;
            }
        }

        public override bool IsValid => !IsValidityEnforced || !_staleControl.Visible || _staleControl.IsValid;

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var alternate = (IAlternateContentProvider)value;
            // A content is never its own alternate.
            var contents = provider.FindContentItems().Where(c => !ReferenceEquals(c, value) && !(value is Content self && c.UniqueId == self.UniqueId)).ToList();
            _alternateComboBox.SetContents(contents);
            _fallbackComboBox.SetContents(contents);
            _alternateComboBox.SelectedContentId = alternate.AlternateContentUniqueId;
            _forwardCheckBox.Checked = alternate.ForwardPlayBehaviors;
            _fallbackComboBox.SelectedContentId = alternate.FallbackContentUniqueId;
            _forwardFallbackCheckBox.Checked = alternate.ForwardFallbackPlayBehaviors;

            // Only a content whose data can go stale has a fallback.
            var stale = value as IStaleContentProvider;
            _fallbackLabel.Visible = _fallbackComboBox.Visible = _forwardFallbackCheckBox.Visible = _staleLabel.Visible = _staleControl.Visible = stale != null;
            if (stale != null)
                _staleControl.Value = stale.StaleDuration;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var alternate = (IAlternateContentProvider)value;
            alternate.AlternateContentUniqueId = _alternateComboBox.SelectedContentId;
            alternate.ForwardPlayBehaviors = _forwardCheckBox.Checked;
            if (value is IStaleContentProvider stale)
            {
                alternate.FallbackContentUniqueId = _fallbackComboBox.SelectedContentId;
                alternate.ForwardFallbackPlayBehaviors = _forwardFallbackCheckBox.Checked;
                stale.StaleDuration = _staleControl.Value;
            }
        }
    }
}
