using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Channels
{
    /// <summary>
    /// Lists the resource sets (data sources) of one level for adding, editing and removing; each
    /// set is edited in a <see cref="ChannelResourcesDialog"/>. The sets of the ancestor levels are
    /// shown read-only below. The dialog works on copies: Resources holds the edited list after OK.
    /// </summary>
    public class ChannelResourcesListDialog : Form
    {
        private readonly List<ResourceDataSource> _resources = new List<ResourceDataSource>();
        private readonly ListView _resourcesListView = CreateListView();
        private readonly ListView _ancestorListView = CreateListView();
        private readonly Button _addButton = new Button { Text = "&Add...", Width = 80 };
        private readonly Button _editButton = new Button { Text = "&Edit...", Width = 80 };
        private readonly Button _removeButton = new Button { Text = "&Remove", Width = 80 };
        private IList<Tuple<ILevel, IList<ResourceDataSource>>> _ancestorResources;

        public ChannelResourcesListDialog()
        {
            ClientSize = new Size(560, 420);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            AcceptButton = okButton;
            CancelButton = cancelButton;

            var editButtons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 92 };
            editButtons.Controls.AddRange(new Control[] { _addButton, _editButton, _removeButton });
            var dialogButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            dialogButtons.Controls.AddRange(new Control[] { cancelButton, okButton });

            var resourcesGroup = new GroupBox { Text = "Resource sets", Dock = DockStyle.Fill };
            _resourcesListView.Dock = DockStyle.Fill;
            resourcesGroup.Controls.Add(_resourcesListView);
            resourcesGroup.Controls.Add(editButtons);
            var ancestorGroup = new GroupBox { Text = "Inherited resource sets", Dock = DockStyle.Bottom, Height = 150 };
            _ancestorListView.Dock = DockStyle.Fill;
            ancestorGroup.Controls.Add(_ancestorListView);

            Controls.Add(resourcesGroup);
            Controls.Add(ancestorGroup);
            Controls.Add(dialogButtons);

            _addButton.Click += AddButton_Click;
            _editButton.Click += EditButton_Click;
            _removeButton.Click += RemoveButton_Click;
            _resourcesListView.DoubleClick += EditButton_Click;
            _resourcesListView.SelectedIndexChanged += (s, e) => CheckState();
            CheckState();
        }

        public IPlayerContext Context { get; set; }

        /// <summary>
        /// The sets are copied in, so edits reach the caller only through the getter after OK.
        /// </summary>
        public IEnumerable<ResourceDataSource> Resources
        {
            get => _resources.ToList();
            set
            {
                _resources.Clear();
                if (value != null)
                {
                    _resources.AddRange(value.Select(r => (ResourceDataSource)r.Clone()));
                }
                FillResources();
            }
        }

        /// <summary>
        /// Each item is an ancestor level with the resource sets it holds.
        /// </summary>
        public IList<Tuple<ILevel, IList<ResourceDataSource>>> AncestorResources
        {
            get => _ancestorResources;
            set
            {
                _ancestorResources = value;
                _ancestorListView.Items.Clear();
                if (value != null)
                {
                    foreach (var levelResources in value)
                    {
                        foreach (var resource in levelResources.Item2)
                        {
                            _ancestorListView.Items.Add(CreateItem(resource, levelResources.Item1.Name));
                        }
                    }
                }
            }
        }

        private static ListView CreateListView()
        {
            var listView = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            listView.Columns.Add("Label", 160);
            listView.Columns.Add("URL", 220);
            listView.Columns.Add("Level", 100);
            return listView;
        }

        private static ListViewItem CreateItem(ResourceDataSource resource, string levelName)
        {
            var item = new ListViewItem(resource.Label ?? string.Empty) { Tag = resource };
            item.SubItems.Add(resource.DynamicUrl?.ToString() ?? string.Empty);
            item.SubItems.Add(levelName);
            return item;
        }

        private void FillResources()
        {
            _resourcesListView.Items.Clear();
            foreach (var resource in _resources)
            {
                _resourcesListView.Items.Add(CreateItem(resource, string.Empty));
            }
            CheckState();
        }

        private ResourceDataSource SelectedResource =>
            _resourcesListView.SelectedItems.Count > 0 ? (ResourceDataSource)_resourcesListView.SelectedItems[0].Tag : null;

        private void CheckState()
        {
            _editButton.Enabled = _removeButton.Enabled = SelectedResource != null;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            var resource = new ResourceDataSource();
            if (EditResource(resource))
            {
                _resources.Add(resource);
                FillResources();
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            var resource = SelectedResource;
            if (resource != null && EditResource(resource))
            {
                FillResources();
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            var resource = SelectedResource;
            if (resource != null)
            {
                _resources.Remove(resource);
                FillResources();
            }
        }

        /// <summary>
        /// Returns true when the set was changed (the properties dialog closed with OK).
        /// </summary>
        private bool EditResource(ResourceDataSource resource)
        {
            using (var dialog = new ChannelResourcesDialog())
            {
                dialog.Context = Context;
                dialog.DynamicUrl = resource.DynamicUrl;
                dialog.DataFormat = resource.DataFormat;
                dialog.UpdateInterval = resource.UpdateInterval;
                dialog.Label = resource.Label;
                dialog.JoinedDataSets = resource.Joins.ToList();
                dialog.ContainsVariableValues = resource.ContainsVariableValues;
                dialog.DataRetrieverProperties = resource;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }

                resource.DynamicUrl = dialog.DynamicUrl;
                resource.DataFormat = dialog.DataFormat;
                resource.UpdateInterval = dialog.UpdateInterval;
                resource.Label = dialog.Label;
                resource.Joins = dialog.JoinedDataSets;
                resource.ContainsVariableValues = dialog.ContainsVariableValues;
                resource.Filter = BooleanValue.MigrateFilterRules(dialog.Filters);
                resource.DistinctFields = dialog.DistinctFields;
                return true;
            }
        }
    }
}
