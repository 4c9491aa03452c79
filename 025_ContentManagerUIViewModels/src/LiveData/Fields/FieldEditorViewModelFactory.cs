using System;
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public static class FieldEditorViewModelFactory
    {
        /// <summary>
        /// Create a field editor to edit the specified item.
        /// </summary>
        /// <param name="item">The item data to edit.</param>
        /// <param name="settings">
        /// The settings for the editor.
        /// </param>
        /// <returns>The new editor.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="item"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// No editor exists for type <paramref name="item"/>.
        /// </exception>
        public static FieldEditorViewModel Create(FreeFormItemData item, LayoutSettings settings)
        {
            // A null item is rejected before any type checks.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            FieldEditorViewModel answer;

            // More specific types must be tested before the types they derive from, because the
            // first match wins. Reordering the checks could give a derived type the wrong editor.
            if (item is FreeFormMarkupData)
            {
                answer = new MarkupFieldEditorViewModel(settings);
            }
            else if (item is PaginationData)
            {
                answer = new PaginationFieldEditorViewModel(settings);
            }
            else if (item is QuickIndexData)
            {
                answer = new QuickIndexFieldEditorViewModel(settings);
            }
            else if (item is ClockFieldData)
            {
                answer = new ClockFieldEditorViewModel(settings);
            }
            else if (item is FreeFormBuiltinData)
            {
                answer = new BuiltinFieldEditorViewModel(settings);
            }
            else if (item is WeatherFieldData)
            {
                answer = new WeatherFieldEditorViewModel(settings);
            }
            else if (item is FreeFormFieldData)
            {
                answer = new FieldFieldEditorViewModel(settings);
            }
            else if (item is FreeFormTextData)
            {
                answer = new TextFieldEditorViewModel(settings);
            }
            else
            {
                throw new InvalidOperationException($"Unsupported item type: {item.GetType()}");
            }

            // Assigning ItemData loads the item into the new editor. The settings are passed on
            // unchecked.
            answer.ItemData = item;
            return answer;
        }
    }
}
