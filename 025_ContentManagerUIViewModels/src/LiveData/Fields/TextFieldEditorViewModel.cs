/*
 * Plain text field editor and the base for the markup, pagination and quick-index editors.
 * ItemData builds a new FreeFormTextData on each read and fills it through the virtual
 * AssignToItemData. A subclass that overrides both therefore fills its own data type in its own
 * override, after this class's step. Text is copied in either direction only when the data is a
 * FreeFormTextData.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using Infragistics.Undo;
using ZalvaTro.Base;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class TextFieldEditorViewModel : FieldEditorViewModel
    {
        #region Properties

        public TextFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
        }

        public override FreeFormItemData ItemData
        {
            get
            {
                var data = new FreeFormTextData();

                AssignToItemData(data);
                return data;
            }
        }

        #endregion
        #region Methods
        protected override void AssignFromItemData(FreeFormItemData value)
        {
            base.AssignFromItemData(value);

            if (value is FreeFormTextData data)
            {
                Text = data.Text;
            }
        }
        protected override void AssignToItemData(FreeFormItemData value)
        {
            base.AssignToItemData(value);

            if (value is FreeFormTextData data)
            {
                data.Text = Text;
            }
        }
        #endregion
    }
}
