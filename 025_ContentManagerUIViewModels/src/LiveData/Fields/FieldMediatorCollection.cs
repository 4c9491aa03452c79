/*
 * List of field mediators that also implements INotifyPropertyChanged. List operations such as Add
 * or Clear do not raise PropertyChanged; it fires only through OnPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldMediatorCollection : List<FieldMediator>, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
