/*
 * Carries a requested field alignment, which is fixed at construction.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangeFieldAlignmentMessage(PropertyPanel.FieldAlignment alignment)
{
    public PropertyPanel.FieldAlignment Alignment => alignment;
}
