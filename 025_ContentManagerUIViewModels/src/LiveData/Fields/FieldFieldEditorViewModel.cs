/*
 * Editor for a data-bound field, whose Text holds the field name wrapped in braces. It adds
 * FieldName and UseMasterRecord to the base editor's state and copies them to and from
 * FreeFormFieldData after the base fields. Its constructor turns off text editing, which also
 * blocks IsEditingText, and keeps delete and conversion enabled.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldFieldEditorViewModel : FieldEditorViewModel
    {
        protected static readonly char LEFT_BRACE = '{';
        protected static readonly char RIGHT_BRACE = '}';

        public FieldFieldEditorViewModel(LayoutSettings settings) : base(settings)
        {
            Permissions.CanDelete = true;
            Permissions.CanConvertText = true;
            Permissions.CanEditText = false;
        }

        /// <summary>
        /// Each read builds a new FreeFormFieldData and fills it through AssignToItemData. The
        /// setter is inherited from the base class.
        /// </summary>
        public override FreeFormItemData ItemData
        {
            get
            {
                var answer = new FreeFormFieldData();
                AssignToItemData(answer);
                return answer;
            }
        }

        public virtual string FieldName
        {
            get
            {
                // Strips one pair of outer braces only when both are present. "{Title}" gives
                // "Title", "{}" gives an empty string, and both "Title" and null come back
                // unchanged.
                string text = Text;
                if (text?.Length >= 2 && text[0] == LEFT_BRACE && text[text.Length - 1] == RIGHT_BRACE)
                {
                    text = text.Substring(1, text.Length - 2);
                }

                return text;
            }
            set
            {
                // A non-empty name is wrapped, so "Title" becomes "{Title}"; null or empty becomes
                // string.Empty before going to Text.
                if (!string.IsNullOrEmpty(value))
                {
                    value = $"{LEFT_BRACE}{value}{RIGHT_BRACE}";
                }
                else
                {
                    value = string.Empty;
                }

                Text = value;
            }
        }

        public bool UseMasterRecord
        {
            get => _useMasterRecord;
            set => Set(ref _useMasterRecord, value);
        }

        protected override void AssignFromItemData(FreeFormItemData value)
        {
            // The base copy runs first, and FieldName then overwrites Text. The extra fields are
            // read only from FreeFormFieldData.
            base.AssignFromItemData(value);
            if (value is FreeFormFieldData v)
            {
                FieldName = v.FieldName;
                UseMasterRecord = v.UseMasterRecord;
            }
        }

        protected override void AssignToItemData(FreeFormItemData value)
        {
            base.AssignToItemData(value);
            if (value is FreeFormFieldData v)
            {
                v.FieldName = FieldName;
                v.UseMasterRecord = UseMasterRecord;
            }
        }

        private bool _useMasterRecord;
    }
}
