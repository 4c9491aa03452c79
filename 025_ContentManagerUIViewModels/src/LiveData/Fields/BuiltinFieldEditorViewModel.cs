/*
 * Edits a free-form field whose content comes from a built-in value instead of typed text. The
 * constructor turns text editing off and built-in selection on, and subscribes to its own
 * PropertyChanged so Text follows the Builtin description. Item data passes both ways through
 * AssignFromItemData and AssignToItemData, each handing over a Clone of the Builtin rather than
 * the instance itself.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.PropertyPanel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData.Fields;
public class BuiltinFieldEditorViewModel : FieldEditorViewModel
{
    private FieldDataBuiltin? _builtin;
    public BuiltinFieldEditorViewModel(LayoutSettings settings) : base(settings)
    {
        Permissions.CanEditText = false;
        Permissions.CanSetBuiltin = true;

        PropertyChanged += This_PropertyChanged;
    }

    public override FreeFormItemData ItemData
    {
        get
        {
            FreeFormBuiltinData result = new();
            AssignToItemData(result);
            return result;
        }
    }

    public FieldDataBuiltin? Builtin
    {
        get => _builtin;
        set => Set(ref _builtin, value);
    }

    /// <summary>
    /// Subclasses return false when Text is produced another way, so a Builtin change must not
    /// overwrite it with the description.
    /// </summary>
    protected virtual bool SetDescription => true;

    protected override void AssignFromItemData(FreeFormItemData value)
    {
        base.AssignFromItemData(value);

        if (value is FreeFormBuiltinData data)
        {
            // Only FreeFormBuiltinData carries a built-in; for any other item type Builtin keeps
            // its previous value.
            Builtin = (FieldDataBuiltin?)data.Builtin?.Clone();
        }
    }

    protected override void AssignToItemData(FreeFormItemData value)
    {
        base.AssignToItemData(value);

        if (value is FreeFormBuiltinData data)
        {
            data.Builtin = (FieldDataBuiltin?)Builtin?.Clone();
        }
    }

    private void This_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (SetDescription && e.PropertyName.Equals(nameof(Builtin)))
        {
            // A null Builtin clears Text.
            Text = Builtin?.Description;
        }
    }
}
