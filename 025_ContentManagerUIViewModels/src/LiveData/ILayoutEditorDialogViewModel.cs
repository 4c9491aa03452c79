/*
 * Adds editing operations to the layout dialog contract: a toolbar, clearing, deleting and moving
 * the selected fields, stepping the selection forward or back, and wiring a property descriptor to
 * a property panel.
 */
using System.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;

namespace ContentManager.UI.ViewModels.LiveData;

public interface ILayoutEditorDialogViewModel : ILayoutDialogViewModel, ILayoutViewModel, INotifyPropertyChanged
{
   ToolbarViewModel ToolbarViewModel { get; }

   bool ClearSelectedFields();

   bool DeleteSelectedFields();

   bool MoveSelectedFields(GestureDirection direction, bool jump);

   bool SelectField(bool previous);

   void SetMediators(CustomDescriptor descriptor, IPropertyPanel propertyPanel);
}
