using System.ComponentModel;

namespace ContentManager.UI.ViewModels.LiveData;

public interface ILayoutViewModel : INotifyPropertyChanged
{
   #region Properties

   /// <summary>
   /// Settings holds the layout definition; IsDirty reports unsaved changes.
   /// </summary>
   LayoutSettings Settings { get; }

   bool IsDirty { get; }

   #endregion
   #region Methods

   /// <summary>
   /// Initializes the <see cref="ILayoutViewModel"/> and performs any applicable tasks to monitor input, property
   /// and/or message changes.
   /// </summary>
   void Init();

   /// <summary>
   /// Cleans up the <see cref="ILayoutViewModel"/> in preparation for being removed or destroyed, sets all
   /// references to null and unregisters from any event handlers or listeners.
   /// </summary>
   void Cleanup();

   #endregion
}
