/*
 * Editor for a markup-expression field: the text editor with CanChangeExpression enabled, whose
 * ItemData is a FreeFormMarkupData. Both overrides call the base first. They then copy Text only
 * when the data is a FreeFormMarkupData.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.DataModel;
using Infragistics.Undo;
using ZalvaTro.Base;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class MarkupFieldEditorViewModel : TextFieldEditorViewModel
    {
        #region Constructors

        public MarkupFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Permissions.CanChangeExpression = true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds a new FreeFormMarkupData on each read.
        /// </summary>
        public override FreeFormItemData ItemData
        {
            get
            {
                var data = new FreeFormMarkupData();

                AssignToItemData(data);
                return data;
            }
        }

        protected override void AssignFromItemData(FreeFormItemData value)
        {
            base.AssignFromItemData(value);

            if (value is FreeFormMarkupData data)
            {
                Text = data.Text;
            }
        }
        protected override void AssignToItemData(FreeFormItemData value)
        {
            base.AssignToItemData(value);

            if (value is FreeFormMarkupData data)
            {
                data.Text = Text;
            }
        }
        #endregion
    }
}
