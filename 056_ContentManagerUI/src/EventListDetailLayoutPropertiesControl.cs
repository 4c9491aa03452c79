using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI
{
    /// <summary>
    /// Whether an event list shows a detail list when one of its items is touched, and that detail list (a
    /// <see cref="DetailEventListContent"/> edited in its own properties form over this form's data settings). The
    /// detail list is added or updated when the event list's properties are written; unchecked, the event list keeps
    /// no detail list.
    /// </summary>
    public class EventListDetailLayoutPropertiesControl : EntityPropertiesControl
    {
        readonly CheckBox _detailCheckBox = new CheckBox { Text = "Show a &detail list for the touched item:", AutoSize = true, Location = new Point(0, 3) };
        readonly Button _editButton = new Button { Text = "&...", Location = new Point(348, 1), Size = new Size(30, 23) };
        DetailEventListContent _detail;
        bool _detailEdited;

        public EventListDetailLayoutPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.Add(_detailCheckBox);
            Controls.Add(_editButton);
            _detailCheckBox.CheckedChanged += (s, e) =>
            {
                _editButton.Enabled = _detailCheckBox.Checked && !IsReadOnly;
                RaiseStateChanged();
            };
            _editButton.Click += EditButton_Click;
        }

        public override string Caption => "Detail list";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _detailCheckBox.Enabled = !value;
                _editButton.Enabled = _detailCheckBox.Checked && !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            Guid detailId = ((EventListContent)value).DetailContentUniqueId;
            _detail = detailId != Guid.Empty ? provider.Find(detailId) as DetailEventListContent : null;
            _detailEdited = false;
            _detailCheckBox.Checked = _detail != null;
            _editButton.Enabled = _detail != null && !IsReadOnly;
        }

        public override void Write(object value)
        {
            base.Write(value);
            var list = (EventListContent)value;
            if (!_detailCheckBox.Checked || _detail == null)
            {
                list.DetailContentUniqueId = Guid.Empty;
                return;
            }
            if (_detailEdited)
            {
                if (list.DetailContentUniqueId == _detail.UniqueId)
                    Provider.UpdateContent(_detail);
                else
                    _detail = (DetailEventListContent)Provider.AddContent(_detail);
            }
            list.DetailContentUniqueId = _detail.UniqueId;
        }

        void EditButton_Click(object sender, EventArgs e)
        {
            var detail = _detail ?? new DetailEventListContent();
            using var form = ContentPropertiesFormFactory.NewDetailEventListPropertiesForm(detail, (EntityPropertiesForm)FindForm(), Context);
            if (ContentPropertiesFormFactory.EditEntity(detail, "Detail List Properties", Provider, form, null))
            {
                _detail = detail;
                _detailEdited = true;
                RaiseStateChanged();
            }
        }
    }
}
