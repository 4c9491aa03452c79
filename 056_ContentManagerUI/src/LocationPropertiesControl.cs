/*
 * Edits one Location through a name box, a platform drop-down and two private collections for
 * variables and resources. Read loads all four and keeps the location for the dialogs; Write
 * copies them back, handing over the held dictionary and list themselves. Each button's dialog
 * replaces its collection only when it returns non-null, so a cancelled dialog keeps earlier
 * edits.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    public partial class LocationPropertiesControl : EntityPropertiesControl
    {
        /// <summary>
        /// Set by the last Read of a Location and passed to both dialogs; reading any other value
        /// leaves it unchanged.
        /// </summary>
        private Location _location;

        public LocationPropertiesControl()
        {
            InitializeComponent();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool IsValid
        {
            get
            {
                // The name is trimmed first, so a name of three spaces counts as empty and the
                // control is invalid.
                return nameTextBox.Text.Trim().Length > 0;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);

            if (value is Location location)
            {
                nameTextBox.Text = location.Name;
                _location = location;
                platformComboBox.Initialize(location);
                platformComboBox.SelectedPlatform = location.PlayerPlatform;
                SetVariables(location.Variables);
                // The copy is taken before _resources is cleared, so if the location's list is the
                // same list handed over by an earlier Write, its items survive the Clear.
                List<ResourceDataSource> resources = new List<ResourceDataSource>(location.Resources);
                _resources.Clear();
                _resources.AddRange(resources);
            }

            RaiseStateChanged();
        }

        public override string Caption
        {
            get
            {
                string caption = "Properties";

                TextBox txt = nameTextBox;
                if (txt != null)
                {
                    string name = txt.Text;
                    if (!string.IsNullOrEmpty(name))
                    {
                        // A name of Lobby gives "Lobby Properties"; an empty name leaves just
                        // "Properties".
                        caption = name + " " + caption;
                    }
                }
                return caption;
            }
        }

        public override void Write(object value)
        {
            base.Write(value);

            Location location = (Location)value;

            location.Name = nameTextBox.Text;
            location.PlayerPlatform = platformComboBox.SelectedPlatform;

            location.Variables = _variables;
            location.Resources = _resources;
        }

        /// <summary>
        /// Keys are matched with Event.Comparer, so a key that comparer treats as equal to an
        /// earlier one overwrites it.
        /// </summary>
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>(Event.Comparer);
        private readonly List<ResourceDataSource> _resources = new List<ResourceDataSource>();

        private void SetVariables(IDictionary<string, string> dict)
        {
            // Clearing a dictionary that is _variables itself would empty the source before the
            // copy loop runs, so it is left as it is.
            if (ReferenceEquals(dict, _variables))
            {
                return;
            }
            _variables.Clear();
            // A null dictionary leaves the variables empty.
            if (dict != null)
            {
                foreach (string key in dict.Keys)
                {
                    _variables[key] = dict[key];
                }
            }
        }

        private void VariablesButton_Click(object sender, EventArgs e)
        {
            IDictionary<string, string>
                dict = DialogHelper.ShowVariablesDialog(
                _location, nameTextBox.Text, Context, Provider.Settings, _variables, this);

            if (dict != null)
            {
                SetVariables(dict);
            }
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Notify state change
            RaiseStateChanged();
        }

        public override void FocusFirstControl()
        {
            nameTextBox.Focus();
        }

        private void ResourcesButton_Click(object sender, EventArgs e)
        {
            IEnumerable<ResourceDataSource>
                res = DialogHelper.ShowChannelResourcesListDialog(
                _location, nameTextBox.Text, Provider.Settings, Context, _resources, this);

            if (res != null)
            {
                _resources.Clear();
                _resources.AddRange(res);
            }
        }
    }
}
