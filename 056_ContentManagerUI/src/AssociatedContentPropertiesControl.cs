using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
    /// <summary>
    /// The event list whose items a map content marks (its associated event list), chosen among the event lists the
    /// user may see.
    /// </summary>
    public class AssociatedContentPropertiesControl : EntityPropertiesControl
    {
        readonly Label _label = new Label { Text = "&Event list:", AutoSize = true, Location = new Point(0, 5) };
        readonly ContentComboBox _eventListComboBox = new ContentComboBox { Location = new Point(110, 2), Width = 268 };
        readonly HashSet<Guid> _visibleContentIds;

        /// <param name="visibleContentIds">The contents the user may see (null: all).</param>
        public AssociatedContentPropertiesControl(IPlayerContext context, IEnumerable<Guid> visibleContentIds)
        {
            Context = context;
            _visibleContentIds = visibleContentIds != null ? new HashSet<Guid>(visibleContentIds) : null;
            Size = new Size(382, 27);
            Controls.Add(_label);
            Controls.Add(_eventListComboBox);
            _eventListComboBox.SelectedIndexChanged += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Associated content";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _eventListComboBox.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _eventListComboBox.SetContents(provider.FindContentItems().Where(c => c is EventListContent && (_visibleContentIds == null || _visibleContentIds.Contains(c.UniqueId))));
            _eventListComboBox.SelectedContentId = ((IAssociatedContentProvider)value).AssociatedEventListUniqueId;
        }

        public override void Write(object value)
        {
            base.Write(value);
            ((IAssociatedContentProvider)value).AssociatedEventListUniqueId = _eventListComboBox.SelectedContentId;
        }
    }
}
