/*
 * Editor for a quick-index field: the text editor with field-name editing and orientation enabled
 * and interactivity disabled, plus FieldName and Orientation. ItemData builds a new QuickIndexData
 * and fills it through AssignToItemData. Loading and saving call the base first, then copy Text,
 * Orientation and FieldName only when the data is QuickIndexData.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using Infragistics.Undo;
using ZalvaTro.Base;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class QuickIndexFieldEditorViewModel : TextFieldEditorViewModel
    {
        #region Fields

        private string _fieldName;
        private ScrollOrientation _orientation;

        #endregion

        #region Constructors

        public QuickIndexFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Permissions.CanEditFieldName = true;
            Permissions.CanSetInteractivity = false;
            Permissions.CanSetOrientation = true;
        }

        #endregion

        #region Properties

        public override FreeFormItemData ItemData
        {
            get
            {
                var data = new QuickIndexData();

                AssignToItemData(data);
                return data;
            }
        }

        public string FieldName
        {
            get { return _fieldName; }
            // Stores the AsNullIfWhiteSpace result, so a name loaded from QuickIndexData is saved
            // back in that normalized form.
            set { Set(ref _fieldName, value.AsNullIfWhiteSpace()); }
        }

        public ScrollOrientation Orientation
        {
            get { return _orientation; }
            set { Set(ref _orientation, value); }
        }

        #endregion

        #region Methods
        protected override void AssignFromItemData(FreeFormItemData value)
        {
            base.AssignFromItemData(value);

            if (value is QuickIndexData data)
            {
                Text = data.Text;
                Orientation = data.Orientation;
                FieldName = data.FieldName;
            }
        }
        protected override void AssignToItemData(FreeFormItemData value)
        {
            base.AssignToItemData(value);

            if (value is QuickIndexData data)
            {
                data.Text = Text;
                data.Orientation = Orientation;
                data.FieldName = FieldName;
            }
        }
        #endregion
    }
}
