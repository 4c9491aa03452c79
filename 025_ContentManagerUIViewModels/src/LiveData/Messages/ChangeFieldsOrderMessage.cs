/*
 * Carries field editors whose order should change, passing them straight to the FieldsMessage
 * base.
 */
using ContentManager.UI.ViewModels.LiveData.Fields;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangeFieldsOrderMessage : FieldsMessage
{
    public ChangeFieldsOrderMessage(IEnumerable<FieldEditorViewModel> fields)
        : base(fields)
    {
    }
}
