using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// A playlist's name (required), whether it is enabled, and how it plays beside the player's own content.
    /// </summary>
    public class PlaylistPropertiesControl : NamedEntityPropertiesControl
    {
        readonly CheckBox _enabledCheckBox = new CheckBox { Text = "&Enabled", AutoSize = true };
        readonly ComboBox _behaviorComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        public PlaylistPropertiesControl()
        {
            AddRow(Table, string.Empty, _enabledCheckBox);
            AddRow(Table, "&Behavior:", _behaviorComboBox);
            foreach (PlaylistBehavior behavior in Enum.GetValues(typeof(PlaylistBehavior)))
            {
                _behaviorComboBox.Items.Add(behavior);
            }
            FitHeight(Table);
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var playlist = (Playlist)value;
            _enabledCheckBox.Checked = playlist.Enabled;
            _behaviorComboBox.SelectedItem = playlist.Behavior;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var playlist = (Playlist)value;
            playlist.Enabled = _enabledCheckBox.Checked;
            playlist.Behavior = (PlaylistBehavior)_behaviorComboBox.SelectedItem;
        }
    }
}
