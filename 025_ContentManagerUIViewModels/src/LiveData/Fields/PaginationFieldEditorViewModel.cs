/*
 * Editor for a pagination field: the text editor with the interactivity, pagination image and
 * pagination kind permissions turned on, plus a Kind property. ItemData builds a new
 * PaginationData and fills it through AssignToItemData. Both overrides call the base first, then
 * copy Text and Kind only when the data is PaginationData.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using Infragistics.Undo;
using ZalvaTro.Base;
using Signage;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class PaginationFieldEditorViewModel : TextFieldEditorViewModel
    {
        #region Fields

        private PaginationKind _kind;

        #endregion

        #region Constructors

        public PaginationFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Permissions.CanSetInteractivity = true;
            Permissions.CanSetPaginationImage = true;
            Permissions.CanSetPaginationKind = true;
        }

        #endregion

        #region Properties

        public override FreeFormItemData ItemData
        {
            get
            {
                var data = new PaginationData();

                AssignToItemData(data);
                return data;
            }
        }

        /// <summary>
        /// Kind round-trips with PaginationData.Kind.
        /// </summary>
        public PaginationKind Kind
        {
            get { return _kind; }
            set { Set(ref _kind, value); }
        }

        #endregion

        #region Methods
        protected override void AssignFromItemData(FreeFormItemData value)
        {
            base.AssignFromItemData(value);

            if (value is PaginationData data)
            {
                Text = data.Text;
                Kind = data.Kind;
            }
        }
        protected override void AssignToItemData(FreeFormItemData value)
        {
            base.AssignToItemData(value);

            if (value is PaginationData data)
            {
                data.Text = Text;
                data.Kind = Kind;
            }
        }
        #endregion
    }
}
